/*
 * Rescue countdown icon: shows RescueManager's character sprite on enable, and each frame copies
 * the hour, minute and second of the remaining rescue time into their NumberText fields.
 */
using UnityEngine;
using UnityEngine.UI;


namespace app
{
  public class RescueIcon : MonoBehaviour
  {
    [SerializeField]
    private Image chara_image_ = null;
    [SerializeField]
    private NumberText number_hour = null;
    [SerializeField]
    private NumberText number_min = null;
    [SerializeField]
    private NumberText number_sec = null;

    public Image CachedImage
    {
      get
      {
        return chara_image_;
      }
    }

    private void SetupSprite(Sprite sprite)
    {
      // The image is optional; without it the sprite is dropped.
      if (this.CachedImage)
      {
        this.CachedImage.sprite = sprite;
      }
    }


    // Use this for initialization
    void Start()
    {
    }

    private void OnEnable()
    {
      SetupSprite(RescueManager.RescueCharaSprite);
    }

    void Update()
    {
      // Each number field is optional, and a value is written only when it changed, which is what
      // makes NumberText redraw.
      if (number_hour)
      {
        if (number_hour.Value != RescueManager.RestRescueTime.Hour)
        {
          number_hour.Value = RescueManager.RestRescueTime.Hour;
        }
      }
      if (number_min)
      {
        if (number_min.Value != RescueManager.RestRescueTime.Minute)
        {
          number_min.Value = RescueManager.RestRescueTime.Minute;
        }
      }
      if (number_sec)
      {
        if (number_sec.Value != RescueManager.RestRescueTime.Second)
        {
          number_sec.Value = RescueManager.RestRescueTime.Second;
        }
      }
    }

  }
}
