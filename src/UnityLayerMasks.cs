/*
 * Holds Unity layer indices and their matching mask bits; each Bit constant equals 1 shifted left
 * by the same-named index, so the indices suit APIs taking one layer and the bits suit APIs taking
 * a layer mask.
 */
namespace app
{
  public static class UnityLayerMasks
  {
    /// <summary>
    /// Indices 0, 1, 2, 4 and 5 are Unity's built-in layers.
    /// </summary>
    public const int Default = 0;
    public const int TransparentFX = 1;
    public const int IgnoreRaycast = 2;
    public const int Water = 4;
    public const int UI = 5;
    public const int PlayerCritical = 8;
    public const int PlayerPuck = 9;
    public const int Enemy = 10; // 0x0000000A
    public const int Item = 11; // 0x0000000B
    public const int GrowthPlayerPuck = 12; // 0x0000000C
    public const int BlockWall = 17; // 0x00000011
    public const int Field = 18; // 0x00000012
    public const int FieldWall = 19; // 0x00000013
    public const int BackGround = 20; // 0x00000014
    public const int Nearest = 21; // 0x00000015
    public const int Gimmick = 22; // 0x00000016
    public const int CharaAll = 23; // 0x00000017
    /// <summary>
    /// Bits combine with bitwise OR, e.g. EnemyBit | ItemBit = 1024 + 2048 = 3072 selects both
    /// layers.
    /// </summary>
    public const int DefaultBit = 1;
    public const int TransparentFXBit = 2;
    public const int IgnoreRaycastBit = 4;
    public const int WaterBit = 16; // 0x00000010
    public const int UIBit = 32; // 0x00000020
    public const int PlayerCriticalBit = 256; // 0x00000100
    public const int PlayerPuckBit = 512; // 0x00000200
    public const int EnemyBit = 1024; // 0x00000400
    public const int ItemBit = 2048; // 0x00000800
    public const int GrowthPlayerPuckBit = 4096; // 0x00001000
    /// <summary>
    /// BlockWall index 17 gives 1 &lt;&lt; 17 = 131072; changing an index means changing its bit
    /// too.
    /// </summary>
    public const int BlockWallBit = 131072; // 0x00020000
    public const int FieldBit = 262144; // 0x00040000
    public const int FieldWallBit = 524288; // 0x00080000
    public const int BackGroundBit = 1048576; // 0x00100000
    public const int NearestBit = 2097152; // 0x00200000
    public const int GimmickBit = 4194304; // 0x00400000
    public const int CharaAllBit = 8388608; // 0x00800000
  }
}
