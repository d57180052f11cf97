/*
 * Resource categories numbered 0 to 8; Max is 9 and None is -1.
 */
namespace app
{
  public enum ResourceType
  {
    enemy,
    gimmick,
    item,
    puck,
    Effects,
    Field,
    Params,
    Sounds,
    Stage,
    Max,
    None = -1,
  }
}
