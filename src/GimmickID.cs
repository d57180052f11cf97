/*
 * Identifies gimmicks by integer, with block and item kinds numbered from 0.
 */
namespace app
{
  public enum GimmickID
  {
    blockAa,
    blockBa,
    blockCa,
    blockDa,
    bomb,
    bumper,
    feverfruits,
    life,
    mallet,
    pigA,
    sbomb,
    shieldA,
    steroid,
    tileA,
    tileB,
    /// <summary>
    /// Coins start at 1024, fruits at 2048 and jumpramp at 4096; None and Max are both 4097.
    /// </summary>
    coin = 1024,
    ExtendCoin,
    Diamond,
    fruitsA = 2048,
    fruitsB,
    fruitsC,
    jumpramp = 4096,
    None,
    Max = 4097,
  }
}
