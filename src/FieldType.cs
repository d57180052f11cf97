/*
 * Lists nine stage fields, numbered 0 through 8 by declaration order.
 */
namespace app
{
  public enum FieldType
  {
    stageAa,
    stageAb,
    stageAc,
    stageBa,
    stageBb,
    stageBc,
    stageCa,
    stageCb,
    stageCc,
  }
}
