/*
 * Builds a two-row grid of color swatches under the character viewer, tints them with the selected
 * part's color variations, and runs the purchase flow for colors not yet bought. Start creates the
 * sixteen swatch buttons and subscribes to the buy-confirmation UI's events, so ChangeParts and
 * CallbackChangeColor rely on it having run. A swatch click either applies a bought color at once
 * or captures a preview icon and pushes the BuyColorConfirm state. The coin or diamond events then
 * open a price dialog and pause the state machine. PriceConfirmDecideEvent pays and records the
 * purchase using the region, part and color fields that CallbackChangeColor stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace app
{
namespace create
{
	// キャラクタ作成

	public class UICharaCreateMain : MonoBehaviour
	{
		[SerializeField]
		RectTransform cursor_image_;
		public RectTransform CursorImage{ get { return cursor_image_; } }
		
		[SerializeField]
		RectTransform chara_viewer;
		public RectTransform CharaViewer{ get { return chara_viewer; } }
		
		[SerializeField]
		RectTransform reverse_button_;
		public RectTransform ReverseButton{ get { return reverse_button_; } }
		
		/// <summary>
		/// The first eight swatches hold the part's variations 0 to 7. For a Body part the second
		/// eight are overwritten with clothes colors; otherwise they show variations 8 to 15.
		/// </summary>
		Image[] color_icons_ = new Image[16];
		Button[] color_buttons_ = new Button[16];
		
		/// <summary>
		/// Region Max and the two -1 indices mean no purchase target has been chosen yet.
		/// </summary>
		CharaCreatePartsRegion selected_buy_region_ = CharaCreatePartsRegion.Max;
		int selected_buy_parts_index_ = -1;
		int selected_buy_color_index_ = -1;
		
		// Use this for initialization
		void Start () 
		{
			// Swatches 0 to 7 form row one at y = -height and swatches 8 to 15 form row two at y =
			// -2 × height, with x = 36 + column × width; for example, with a width of 40, swatch
			// 10 is column 2, giving x = 116.
			int reverseColorOffset = color_icons_.Length / 2;
			for( int i=0; i<color_icons_.Length; ++i )
			{
				GameObject obj = GameObject.Instantiate(CharaCreateScene.UIPrefabs.CharaViewerColorIcon);
				color_icons_[i] = obj.GetComponent<Image>();
				color_icons_[i].transform.SetParent(chara_viewer, false);
				RectTransform rectTransform = obj.GetComponent<RectTransform>();
				Vector3 pos = Vector3.zero;
				if( i >= reverseColorOffset )
				{
					pos.x = 36.0f + (i - reverseColorOffset) * color_icons_[i].rectTransform.rect.width;
					pos.y = -color_icons_[i].rectTransform.rect.height * 2;
				}
				else
				{
					pos.x = 36.0f + i * color_icons_[i].rectTransform.rect.width;
					pos.y = -color_icons_[i].rectTransform.rect.height;
				}
				rectTransform.anchoredPosition = pos;
				color_icons_[i].gameObject.SetActive(false);
				
				color_buttons_[i] = color_icons_[i].GetComponent<Button>();
				if( color_buttons_[i] != null )
				{
					// Copying the loop variable gives each listener its own index, so swatch 5
					// always reports 5.
					int index = i;
					color_buttons_[i].onClick.AddListener(()=>{
						CallbackChangeColor(index);
					});
				}
			}
			
			CharaCreateScene.UIMng.BuyColorConfirmUI.diamond_success_event_ += BuyDiamondSuccessEvent;
			CharaCreateScene.UIMng.BuyColorConfirmUI.diamond_failure_event_ += BuyDiamondFailureEvent;
			CharaCreateScene.UIMng.BuyColorConfirmUI.coin_success_event_ += BuyCoinSuccessEvent;
			CharaCreateScene.UIMng.BuyColorConfirmUI.coin_failure_event_ += BuyCoinFailureEvent;
			
			ConfrimationUI confirmUI = CharaCreateScene.UIMng.BuyColorConfirmUI.GetComponent<ConfrimationUI>();
			if( confirmUI )
			{
				confirmUI.canceled_event_ += BuyColorConfirmCancelEvent;
			}
		}
		
		/// <summary>
		/// Resets every swatch tint to white when the component is disabled.
		/// </summary>
		public void OnDisable()
		{
			if( color_icons_ == null )
				return ;
			
			for( int i=0; i<color_icons_.Length; ++i )
			{
				color_icons_[i].color = Color.white;
			}
		}
		
		public void ChangeParts( CharaCreateParts parts )
		{
			if( parts != null )
			{
				// This only logs an error; variations past the sixteenth stay hidden because the
				// loops run over the swatch count.
				if( color_icons_.Length < parts.Property.color_variation_.Length )
				{
					Util.LogError("カラーバリエーションは指定数以上指定できません：" + color_icons_.Length );
				}
				
				// 全部表示
				for( int i=0; i<color_icons_.Length; ++i )
				{
					ChangeIcon(i,i,parts);
				}
				
				// 上半身は、服のカラーと共通
				if( parts.SharedInfo.region == CharaCreatePartsRegion.Body )
				{
					// Swatch 8 + i gets clothes color i. Once the clothes variations run out, the
					// remaining second-row swatches keep the body colors set above.
					CharaCreateParts clothes = CharaCreateScene.BaseBody.FindParts(CharaCreatePartsTabs.Clothes);
					if( clothes )
					{
						for( int i=0; i<color_icons_.Length/2; ++i )
						{
							if( i >= clothes.Property.color_variation_.Length )
							{
								break;
							}
							
							ChangeIcon(i+color_icons_.Length/2,i,clothes);
						}
					}
				}
				
				if( ReverseButton )
				{
					ReverseButton.gameObject.SetActive( parts.Property.enable_reverse_ );
				}
			}
			else
			{
				// 消す
				for( int i=0; i<color_icons_.Length; ++i )
				{
					color_icons_[i].gameObject.SetActive(false);
				}
				
				if( ReverseButton )
				{
					ReverseButton.gameObject.SetActive(false);
				}
			}
		}
		
		private void ChangeIcon(int icon_index, int color_index, CharaCreateParts parts )
		{
			// A color index past the part's variations hides the swatch.
			if( color_index < parts.Property.color_variation_.Length )
			{
				color_icons_[icon_index].gameObject.SetActive(true);
				// Uses the first color of the variation, with alpha forced to 1 so the swatch is
				// opaque.
				Color color = parts.Property.color_variation_[color_index].colors[0];
				color.a = 1.0f;
				// Bought colors get the opened sprite and others the closed sprite, while the tint
				// is the same either way; comparing first skips reassigning a sprite that is
				// already set.
				if( SaveDataManager.PlayData.IsPartsFlag(PlayDataParam.PartsSaveFlags.Buy,
					parts.SharedInfo.region,
					parts.SharedInfo.parts_index,
					color_index) )
				{
					if( color_icons_[icon_index].sprite != CharaCreateScene.UIPrefabs.ColorViewerOpened )
					{
						color_icons_[icon_index].sprite = CharaCreateScene.UIPrefabs.ColorViewerOpened;
					}
					
					color_icons_[icon_index].color = color;
				}
				else
				{
					if( color_icons_[icon_index].sprite != CharaCreateScene.UIPrefabs.ColorViewerClosed )
					{
						color_icons_[icon_index].sprite = CharaCreateScene.UIPrefabs.ColorViewerClosed;
					}
					
					color_icons_[icon_index].color = color;
				}
			}
			else
			{
				color_icons_[icon_index].gameObject.SetActive(false);
			}
		}
		
		public void CallbackChangeColor( int index )
		{
			if( color_icons_ == null )
				return ;
			
			if( index < 0 || color_icons_.Length <= index )
				return ;
			
			if( CharaCreateScene.SelectedParts == null )
				return ;
			
			// On the Body tab the second row maps back to clothes part 0, so a click on swatch 11
			// becomes clothes color 3, matching the layout ChangeParts builds.
			int reverseColorOffset = color_icons_.Length / 2;
			
			// リバーセスと通常のアイコン散開
			CharaCreatePartsTabs tab = CharaCreateScene.SelectedTab;
			selected_buy_parts_index_ = CharaCreateScene.SelectedParts.SharedInfo.parts_index;
			if( CharaCreateScene.SelectedTab == CharaCreatePartsTabs.Body )
			{
				if( index >= reverseColorOffset )
				{
					index -= reverseColorOffset;
					tab = CharaCreatePartsTabs.Clothes;
					selected_buy_parts_index_ = 0;
				}
			}
			
			selected_buy_region_ = CharaCreatePartsParam.GetTabsToRegion(tab);
			selected_buy_color_index_ = index;
			// These three fields stay set after this call and are what PriceConfirmDecideEvent
			// records as bought.
			if( SaveDataManager.PlayData.IsPartsFlag(
				PlayDataParam.PartsSaveFlags.Buy,
				selected_buy_region_,
				selected_buy_parts_index_,
				selected_buy_color_index_ ) )
			{
				CharaCreateScene.instance_.PartsChangeColor((int)tab, selected_buy_color_index_ );
			}
			else
			{
				// 確認ＵＩ
				int upwear_index = (selected_buy_region_ == CharaCreatePartsRegion.Body && selected_buy_parts_index_ == 0)? 0 : -1;
				Texture2D icon_texture = CharaCreateUtil.CaptureCreateParts(
					selected_buy_region_,
					selected_buy_parts_index_,
					64,
					CharaCreateUtil.CameraClearType.CircleBackGround,
					selected_buy_color_index_,
					upwear_index
				);
				if( icon_texture != null )
				{
					// The 64-pixel capture becomes the confirmation icon and is also copied to
					// BuyEventUI, so the post-purchase screen shows the same picture.
					CharaCreateScene.UIMng.BuyColorConfirmUI.Icon.sprite = Sprite.Create(icon_texture,new Rect(0,0,64,64),new Vector2(0.5f,0.5f));
					CharaCreateScene.UIMng.BuyColorConfirmUI.Icon.color = Color.white;
					CharaCreateScene.UIMng.BuyEventUI.BaseImage.sprite = CharaCreateScene.UIMng.BuyColorConfirmUI.Icon.sprite;
					CharaCreateScene.UIMng.BuyEventUI.BaseImage.color = CharaCreateScene.UIMng.BuyColorConfirmUI.Icon.color;
				}
				
				// The state is pushed rather than replaced, so cancelling or a failed payment can
				// pop back to this screen.
				CharaCreateScene.StateMachine.ChangeState(EnumCharacterCreateStateMachine.BuyColorConfirm,UIStateMachine.RequestType.Stack);
			}
		}
		
		/// <summary>
		/// Shows the coin price in the shared price dialog and pauses the state machine; the pause
		/// lasts until the decide or cancel handler lifts it.
		/// </summary>
		private void BuyCoinSuccessEvent()
		{
			PricedUI priced = GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>();

			priced.Apply( PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM) );
			GameManager.GameCanvas_.ConfirmPriceUI.Open( PriceConfirmDecideEvent, PriceConfirmCancelEvent, "MSG_TXT_CHARA_CREATE_BUY_COLOR_COIN_CONFIRM",
				"MSG_UI_COM_YES", "MSG_UI_COM_NO", true, true );
			
			CharaCreateScene.StateMachine.StateMachine.PauseRequest(true);
		}
		
		private void BuyCoinFailureEvent()
		{
		}
		
		private void BuyDiamondSuccessEvent()
		{
			PricedUI priced = GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>();

			priced.Apply( PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM_DIA) );
			GameManager.GameCanvas_.ConfirmPriceUI.Open( PriceConfirmDecideEvent, PriceConfirmCancelEvent, "MSG_TXT_CHARA_CREATE_BUY_COLOR_DIAMOND_CONFIRM",
				"MSG_UI_COM_YES", "MSG_UI_COM_NO", true, true );
			
			CharaCreateScene.StateMachine.StateMachine.PauseRequest(true);
		}
		
		/// <summary>
		/// On a diamond failure, pushes the DiamondShop state on top of the confirmation.
		/// </summary>
		private void BuyDiamondFailureEvent()
		{
			// ダイヤ購入完了したい
			CharaCreateScene.StateMachine.ChangeState(EnumCharacterCreateStateMachine.DiamondShop,UIStateMachine.RequestType.Stack);
		}
		
		private void BuyColorConfirmCancelEvent(ConfrimationUI ui)
		{
			CharaCreateScene.StateMachine.ChangeStatePop();
		}
		/// <summary>
		/// Lifts the pause first. Only when ComputePrice succeeds is the stored color marked bought
		/// and the BuyEvent state pushed; otherwise the confirmation state is popped.
		/// </summary>
		private void PriceConfirmDecideEvent(ConfrimationUI ui)
		{
			CharaCreateScene.StateMachine.StateMachine.PauseRequest(false);

			PricedUI priced = GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>();
			if( priced && priced.ComputePrice() )
			{
				// 色を開放する
				SaveDataManager.PlayData.SetPartsFlag(
					PlayDataParam.PartsSaveFlags.Buy,
					selected_buy_region_,
					selected_buy_parts_index_,
					selected_buy_color_index_
				);
				
				CharaCreateScene.StateMachine.ChangeState(EnumCharacterCreateStateMachine.BuyEvent,UIStateMachine.RequestType.Stack);
			}
			else
			{
				//これ以外は放置
				CharaCreateScene.StateMachine.ChangeStatePop();
			}
		}
		/// <summary>
		/// Only lifts the pause, leaving the color confirmation state on the stack.
		/// </summary>
		private void PriceConfirmCancelEvent( ConfrimationUI ui )
		{
			CharaCreateScene.StateMachine.StateMachine.PauseRequest(false);
		}
	}
}
}
