/*
 * On Start, enables the ContentSizeFitter on the same object if there is one, and does nothing
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
  /*!
   * アニメーションが動いた時のScrollViewのための措置コンポーネント.
   *
   * 中身潰されて長方形の座標がしくじる.
   */
  public class UIContentSizeFitterSetup : MonoBehaviour
  {
    void Start()
    {
      var fitter = GetComponent<ContentSizeFitter>();
      if (fitter != null)
      {
        fitter.enabled = true;
      }
    }
  }
}
