/*
 * Holds per-field look settings exposed through getters: the character light, shade and rim
 * colours, the start plate colour and the flick effect type. Until set in the inspector they
 * default to magenta and PTC_FLICK. On Awake it gives each grass animation under the grass root a
 * random playback speed.
 */
using UnityEngine;

namespace app.main
{ 
  public class MainFieldParam : MonoBehaviour
  {
    [SerializeField]
    GameObject grass_root_;

    #region プロパティ    
    /// <summary>
    /// 光の当たる部分の色
    /// </summary>
    public Color CharaLightColor
    {
      get { return chara_light_color_; }
    }

    [SerializeField]
    Color chara_light_color_ = Color.magenta;

    /// <summary>
    /// キャラの影になっている色
    /// </summary>
    public Color CharaShadeColor
    {
      get { return chara_shade_color_; }
    }

    [SerializeField]
    Color chara_shade_color_ = Color.magenta;

    /// <summary>
    /// 輪郭の部分の色
    /// </summary>
    public Color CharaRimColor
    {
      get { return chara_rim_color_; }
    }

    [SerializeField]
    Color chara_rim_color_ = Color.magenta;

    /// <summary>
    /// 一番したに出てくるキャラの線の色
    /// </summary>
    public Color StartPlateColor
    {
      get { return start_plate_color_; }
    }

    [SerializeField]
    Color start_plate_color_ = Color.magenta;

    /// <summary>
    /// フィールドにある草っぱの親
    /// </summary>
    public GameObject GrassRoot
    {
      get { return grass_root_; }
    }

    /// <summary>
    /// フリックとして使用するやつ
    /// </summary>
    public EffectDef.Type FlicEfc
    {
      get { return flic_efc_; }
    }
    [SerializeField]
    EffectDef.Type flic_efc_ = EffectDef.Type.PTC_FLICK;

    #endregion

    void Awake()
    {
      // A field prefab without a grass root skips the speed randomising entirely.
      if (!grass_root_)
      {
        return;
      }

      // 子供が全てAnimationを所持しているのが前提
      var animations = grass_root_.GetComponentsInChildren<Animation>();
      for (int i = 0; i < animations.Length; ++i)
      {
        // Each speed is drawn between 0.5 and 1.1, so the grass clips play out of step; each child
        // Animation is expected to have a clip named grass_anim.
        animations[i]["grass_anim"].speed = Random.Range(0.5f, 1.1f);
      }
    }
  }
};
