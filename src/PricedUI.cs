/*
 * Shows one price and settles it against the saved currency. Apply stores a
 * PriceManager.PriceInfo, puts its value in the NumberText, and picks the coin or diamond icon and
 * background. Start does this from the inspector label when one is set. ComputePrice then charges
 * or grants through SaveDataManager according to the stored price.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace app
{
  public class PricedUI : MonoBehaviour
  {
    [SerializeField]
    private Image price_icon_image_ = null;
    [SerializeField]
    private NumberText price_number_ = null;
    [SerializeField]
    private Sprite icon_diamond_ = null;
    [SerializeField]
    private Sprite icon_coin_ = null;

    [SerializeField]
    private Image price_bg_ = null;
    private static readonly Color diamond_bg_color_ = new Color(251f / 255f, 217f / 255f, 76f / 255, 255f / 255);

    [SerializeField]
    private String price_label_ = string.Empty;
    private PriceManager.PriceInfo price_info_ = null;
    public PriceManager.PriceInfo PriceInfo
    {
      get { return this.price_info_; }
    }

    public void Apply(PriceManager.PriceInfo price_info)
    {
      this.price_info_ = price_info;
      this.price_number_.Value = price_info.Value;
      // A price that is neither diamond nor coin leaves the icon and background unchanged.
      if (price_info.IsDiamond)
      {
        if (this.icon_diamond_)
        {
          this.price_icon_image_.sprite = this.icon_diamond_;
        }
        if (this.price_bg_)
        {
          this.price_bg_.color = diamond_bg_color_;
        }
      }
      else if (price_info.IsCoin)
      {
        if (this.icon_coin_)
        {
          this.price_icon_image_.sprite = this.icon_coin_;
        }
        if (this.price_bg_)
        {
          this.price_bg_.color = Color.white;
        }
      }
      
    }

    public bool ComputePrice()
    {
      if (this.price_info_ != null)
      {
        if (this.price_info_.IsDiamond)
        {
          // Diamonds go through a check call before the real call, both keyed by the price label;
          // the result is true only if both pass.
          if (SaveDataManager.instance_.AddDiamondCheck(this.price_info_.GetLabel(), false))
          {
            if (SaveDataManager.instance_.AddDiamond(this.price_info_.GetLabel(), false, string.Empty, string.Empty))
            {
              return true;
            }
          }
        }
        else if (this.price_info_.IsCoin)
        {
          // Calc 1 adds Value and anything else subtracts it; e.g. Value 100 with Calc 0 calls
          // AddCoin(-100). There is no balance check here, so coin prices always return true.
          int result = this.price_info_.Calc == 1 ? this.price_info_.Value : -this.price_info_.Value;
          SaveDataManager.instance_.AddCoin(result);
          return true;
        }
      }
      return false;
    }

    void Start()
    {
      // The label text is parsed to a uint price id; an unknown id leaves the UI as it was set in
      // the scene.
      if (!Extensions.IsNullOrEmpty(this.price_label_))
      {
        PriceManager.PriceInfo l_price_info = PriceManager.GetPriceInfo(Util.StringToUInt32(this.price_label_));
        if (l_price_info != null)
        {
          this.Apply(l_price_info);
        }
      }
    }
  }
}
