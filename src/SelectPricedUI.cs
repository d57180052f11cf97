/*
 * Offers one item for either coins or diamonds. Apply, called from OnEnable with cached or
 * inspector-label prices, fills both price numbers and enables the coin button only when the saved
 * coin balance covers the coin price. ComputePriceCoin and ComputePriceDiamond only decide
 * affordability and raise the matching success or failure event; they change no balance
 * themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace app
{
  public class SelectPricedUI : MonoBehaviour
  {
    [SerializeField]
    private Image icon_ = null;

    [SerializeField]
    private Button price_button_coin_ = null;

    [SerializeField]
    private NumberText price_number_coin_ = null;
    [SerializeField]
    private NumberText price_number_diamond_ = null;
    private static readonly Color diamond_bg_color_ = new Color(251f / 255f, 217f / 255f, 76f / 255, 255f / 255);

    /// <summary>
    /// Events take no arguments; a missing subscriber is skipped, so an unhandled outcome does
    /// nothing.
    /// </summary>
    public delegate void CoinSuccessEvent();
    public event CoinSuccessEvent coin_success_event_;
    public delegate void CoinFailureEvent();
    public event CoinFailureEvent coin_failure_event_;
    public delegate void DiamondSuccessEvent();
    public event DiamondSuccessEvent diamond_success_event_;
    public delegate void DiamondFailureEvent();
    public event DiamondFailureEvent diamond_failure_event_;

    [SerializeField]
    private String price_label_coin_ = string.Empty;
    [SerializeField]
    private String price_label_diamond_ = string.Empty;
    private PriceManager.PriceInfo price_info_coin_ = null;
    private PriceManager.PriceInfo price_info_diamond_ = null;

    public Image Icon
    {
      get
      {
        return this.icon_;
      }
    }
    public PriceManager.PriceInfo PriceInfoCoin
    {
      get { return this.price_info_coin_; }
    }
    public PriceManager.PriceInfo PriceInfoDiamond
    {
      get { return this.price_info_diamond_; }
    }

    void OnEnable()
    {
      // Prices from an earlier Apply take precedence; otherwise both inspector labels must be set
      // and both must resolve, or nothing is applied.
      if (this.price_info_coin_ != null && this.price_info_diamond_ != null)
      {
        this.Apply(this.price_info_coin_, this.price_info_diamond_);
      }
      else if (!Extensions.IsNullOrEmpty(this.price_label_coin_) && !Extensions.IsNullOrEmpty(this.price_label_diamond_))
      {
        PriceManager.PriceInfo price_coin = PriceManager.GetPriceInfo(Util.StringToUInt32(this.price_label_coin_));
        PriceManager.PriceInfo price_diamond = PriceManager.GetPriceInfo(Util.StringToUInt32(this.price_label_diamond_));
        if (price_coin != null && price_diamond != null)
        {
          this.Apply(price_coin, price_diamond);
        }
      }
    }

    void OnDisable()
    {
      // Resets the coin button's image tint to white whenever the object is disabled.
      Image l_image = this.price_button_coin_.GetComponent<Image>();
      if (l_image)
      {
        l_image.color = Color.white;
      }
    }

    public void Apply(PriceManager.PriceInfo price_coin, PriceManager.PriceInfo price_diamond)
    {
      this.price_info_coin_ = price_coin;
      this.price_info_diamond_ = price_diamond;
      // Both prices are kept for the compute methods and the next OnEnable.
      this.price_number_coin_.Value = price_coin.Value;
      this.price_number_diamond_.Value = price_diamond.Value;

      // Affordability is checked against the price_coin argument.
      if (SaveDataManager.instance_.GetCoin() - price_coin.Value < 0)
      {
          // E.g. 80 coins against a price of 100 gives -20, so the coin button is disabled.
          this.price_button_coin_.interactable = false;
      }
      else {
          this.price_button_coin_.interactable = true;
      }
    }

    public void ComputePriceCoin()
    {
      if (this.price_info_coin_.IsCoin)
      {
        // Calc 1 counts as a gain and anything else as a cost; e.g. balance 50, Value 60, Calc 0
        // gives -10, so the failure event fires. A price that is not a coin price also fails.
        int result = this.price_info_coin_.Calc == 1 ? this.price_info_coin_.Value : -this.price_info_coin_.Value;
        if (SaveDataManager.instance_.GetCoin() + result >= 0)
        {
          if (this.coin_success_event_ != null)
          {
            this.coin_success_event_();
          }
          return;
        }
      }
      if (this.coin_failure_event_ != null)
      {
        this.coin_failure_event_();
      }
      return;
    }
    public void ComputePriceDiamond()
    {
      if (this.price_info_diamond_ != null)
      {
        // Success needs a stored diamond price whose AddDiamondCheck passes; a null price, a
        // non-diamond price or a failed check raises the failure event.
        if (this.price_info_diamond_.IsDiamond && SaveDataManager.instance_.AddDiamondCheck(this.price_info_diamond_.GetLabel(), false))
        {
          if (this.diamond_success_event_ != null)
          {
            this.diamond_success_event_();
          }
          return;
        }
      }
      if (this.diamond_failure_event_ != null)
      {
        this.diamond_failure_event_();
      }
      return;
    }
  }
}
