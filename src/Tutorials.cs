/*
 * Indexes fifteen tutorials from 0 to 14, so Max, 15, equals their count and can size per-tutorial
 * arrays, while None, -1, lies outside that range.
 */
namespace app
{
  public enum Tutorials
  {
    None = -1,
    GameClear1 = 0,
    Input1 = 1,
    Input2 = 2,
    Input3 = 3,
    Fever = 4,
    ItemBarricade = 5,
    ItemCatch = 6,
    GameClear2 = 7,
    ChangeCharacter = 8,
    CharaIntroduction = 9,
    GameClear3 = 10, // 0x0000000A
    GameOver = 11, // 0x0000000B
    BonusStage = 12, // 0x0000000C
    Rescue = 13, // 0x0000000D
    CharaCreate = 14, // 0x0000000E
    Max = 15, // 0x0000000F
  }
}
