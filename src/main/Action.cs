/*
 * Base class for behaviours on an entity. Awake caches the required MainEntityReference before
 * calling the subclass's AwakeAbs, so ent_ref_ is usable there; Initialize and OnDrawGizmo are
 * optional hooks.
 */
using UnityEngine;

namespace app.main
{
  /// <summary>
  /// 動かすやつ
  /// チェックを楽にするために、ついていないとerrorをだすようにしています
  /// </summary>
  [RequireComponent(typeof(MainEntityReference))]
  public abstract class Action : MonoBehaviour
  {
    protected MainEntityReference ent_ref_;

    void Awake()
    {
      ent_ref_ = GetComponent<MainEntityReference>();

      AwakeAbs();
    }

    // (継承先で追記)
    public abstract void AwakeAbs();

    /// <summary>
    /// 初期化されたら呼ばれる
    /// </summary>
    public virtual void Initialize()
    {
    }

    /// <summary>
    /// デバック描画時表示
    /// </summary>
    public virtual void OnDrawGizmo()
    {
    }
  }
}
