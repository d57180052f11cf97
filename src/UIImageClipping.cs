/*
 * Turns off child Images, together with the Animators under them, when they move far off screen
 * horizontally, and turns them back on when they return. UpdateClippingList must be called first
 * to build the image list and the animator map; until then Update returns at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
  public class UIImageClipping : MonoBehaviour
  {
    private Image[] images_;

    /// <summary>
    /// Keyed by the images found by UpdateClippingList. Dictionary.Add throws on a key that is
    /// already present, so the list is built only once.
    /// </summary>
    private Dictionary<Image, Animator[]> image_animators_ = new Dictionary<Image, Animator[]>();

    public void UpdateClippingList()
    {
      images_ = GetComponentsInChildren<Image>();
      for (int index = 0; index < images_.Length; ++index)
      {
        // GetComponentsInChildren includes the image's own object, and an animator under nested
        // images appears in more than one array.
        image_animators_.Add(images_[index], images_[index].GetComponentsInChildren<Animator>());
      }
    }

    void Update()
    {
      if (images_ == null)
      {
        return;
      }


      for (int index = 0; index < images_.Length; ++index)
      {
        if (images_[index].enabled == true)
        {
          //!<  画面のサイズ外にもう一定数移動したら非アクティブ化
          bool is_off_screen = false;

          // An enabled image is turned off when x is beyond twice the screen width or below minus
          // one width. With a width of 1080, that is above 2160 or below -1080.
          if (images_[index].rectTransform.position.x > Screen.width * 2)
          {
            is_off_screen = true;
          }
          else if (images_[index].rectTransform.position.x < -Screen.width)
          {
            is_off_screen = true;
          }

          if (is_off_screen == true)
          {
            images_[index].enabled = false;
            //!<  アニメーターを取る
            Animator[] animators = image_animators_[images_[index]];
            for (int index2 = 0; index2 < animators.Length; ++index2)
            {
              animators[index2].enabled = false;
            }
          }
        }
        else
        {
          bool is_active = false;

          // The comparisons are strict, so at exactly 2 × width or exactly -width an enabled image
          // stays enabled and a disabled one stays disabled.
          if (images_[index].rectTransform.position.x < Screen.width * 2)
          {
            if (images_[index].rectTransform.position.x > -Screen.width)
            {
              is_active = true;
            }
          }

          if (is_active == true)
          {
            images_[index].enabled = true;
            //!<  アニメーターを取る
            Animator[] animators = image_animators_[images_[index]];
            for (int index2 = 0; index2 < animators.Length; ++index2)
            {
              animators[index2].enabled = true;
            }

          }
        }
      }
    }
  }
}
