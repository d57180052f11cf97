/*
 * Exposes the character-creation scene's inspector-assigned UI objects through read-only
 * properties, so other code reaches canvases, roots and sub-UIs through this manager. It holds no
 * logic: each getter returns its serialized field, which is null if it was left unassigned.
 */
using UnityEngine;

namespace app
{
	namespace create
	{
		public class UIManager : MonoBehaviour
		{
			#region SERIALIZE
			[SerializeField]
			private UICharaCreateMain ui_main_;
			[SerializeField]
			private RectTransform canvas_main_;
			[SerializeField]
			private RectTransform canvas_noraycast_;
			[SerializeField]
			private RectTransform canvas_noraycast_move_;
			[SerializeField]
			private RectTransform tutorial_root_;
			[SerializeField]
			private RectTransform parts_tab_root_;
			[SerializeField]
			private UICharaCreatePartsShop parts_shop_;
			[SerializeField]
			private SelectPricedUI buy_color_confirm_ui_;
			[SerializeField]
			private UICharaCreateBuyEvent buy_event_ui_;
			[SerializeField]
			private UnityEngine.UI.Image change_motion_;
			#endregion
			
			#region PROPERTY
			/// <summary>
			/// The parts shop tab reaches the shared cursor image through this main UI.
			/// </summary>
			public UICharaCreateMain UIMain
			{
				get{return this.ui_main_;}
			}
			public RectTransform CanvasMain
			{
				get{return this.canvas_main_;}
			}
			public RectTransform CanvasNoRaycast
			{
				get{return this.canvas_noraycast_;}
			}
			public RectTransform CanvasNoRaycastMove
			{
				get{return this.canvas_noraycast_move_;}
			}
			public RectTransform TutorialRoot
			{
				get{return this.tutorial_root_;}
			}
			public RectTransform PartsTabRoot
			{
				get{return this.parts_tab_root_;}
			}
			/// <summary>
			/// UICharaCreatePartsShopTab subscribes to this shop's buy_parts_event_ and uses its
			/// CAPTURING_ICON flag so that icon captures run one at a time.
			/// </summary>
			public UICharaCreatePartsShop PartsShop
			{
				get{return this.parts_shop_;}
			}
			public SelectPricedUI BuyColorConfirmUI
			{
				get{return this.buy_color_confirm_ui_;}
			}
			public UICharaCreateBuyEvent BuyEventUI
			{
				get{return this.buy_event_ui_;}
			}
			public UnityEngine.UI.Image ChangeMotion
			{
				get{return this.change_motion_;}
			}
			#endregion
		}
	}
}
