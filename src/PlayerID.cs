namespace app
{
  public enum PlayerID
  {
    /// <summary>
    /// Playable ids run 0 to 13 contiguously, and PlayableMax 14 is their count.
    /// </summary>
    puck_rollie = 0,
    puck_001 = 1,
    puck_002 = 2,
    puck_003 = 3,
    puck_004 = 4,
    puck_005 = 5,
    puck_006 = 6,
    puck_007 = 7,
    puck_008 = 8,
    puck_009 = 9,
    puck_010 = 10, // 0x0000000A
    puck_011 = 11, // 0x0000000B
    puck_012 = 12, // 0x0000000C
    puck_013 = 13, // 0x0000000D
    PlayableMax = 14, // 0x0000000E
    num = PlayableMax, // the playable count, as GameManager names it
    /// <summary>
    /// shellA and puck_create lie outside the playable range.
    /// </summary>
    shellA = 2048, // 0x00000800
    puck_create = 255, // 0x000000FF
    /// <summary>
    /// None and Max share 256, so the two can't be told apart by value.
    /// </summary>
    None = 256, // 0x00000100
    Max = 256, // 0x00000100
  }
}
