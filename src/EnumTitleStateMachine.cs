/*
 * Names the title screen's states with fixed integer values; Max holds the state count, eight.
 */
namespace app
{
  public enum EnumTitleStateMachine
  {
    Default = 35328284,
    PolicyDialog = 167272595,
    ErrorMsg = 226390002,
    SupportMsg = 73873613,
    SupportConnecting = 230466976,
    SupportConnectComp = 88117661,
    GameExit = 202629860,
    SupportConnectFailed = 10052672,
    Max = 8,
  }
}
