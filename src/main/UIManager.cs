/*
 * Holds the main game screen's UI pieces as serialized scene references and hands them out through
 * read-only properties. Other code reaches panels, counters, tutorials, shops and confirmation
 * dialogs from this one component. Nothing here shows, hides or updates them. Each getter returns
 * the assigned reference as is, which is null if it was left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UIManager : MonoBehaviour
	{
		[SerializeField]
		private UIFeverGage fever_gage = null;

		[SerializeField]
		private RectTransform fever_gage_background;

		/// <summary>
		/// UIFeverGage's Update skips its work while its public is_active field is false, so
		/// callers can pause the gage through this reference.
		/// </summary>
		public UIFeverGage FeverGage
		{
			get
			{
				return fever_gage;
			}
		}

		public Vector3 fever_gage_pos
		{
			get;
			private set;
		}

		public RectTransform FeverGageBackGround
		{
			get
			{
				return fever_gage_background;
			}
		}

		[SerializeField]
		private UIScore score;

		public UIScore Score
		{
			get
			{
				return score;
			}
		}

		/// <summary>
		/// blank_panel, input_block_panel and time_count are exposed as bare GameObjects, so
		/// callers toggle them with SetActive.
		/// </summary>
		[SerializeField]
		private GameObject blank_panel;

		[SerializeField]
		private GameObject input_block_panel;

		[SerializeField]
		private GameObject time_count;

		public GameObject BlankPanel
		{
			get
			{
				return blank_panel;
			}
		}

		public GameObject InputBlockPanel
		{
			get
			{
				return input_block_panel;
			}
		}

		/// <summary>
		/// UIContinue reads the same property name on MainGameScene.UIMng to hide the timer while
		/// the continue screen shows the time.
		/// </summary>
		public GameObject TimeCountObj
		{
			get
			{
				return time_count;
			}
		}

		[SerializeField]
		private UIMissionPanelManager mission_panels;

		public UIMissionPanelManager MissionPanels
		{
			get
			{
				return mission_panels;
			}
		}

		[SerializeField]
		private GameObject tutorial_root_;

		public GameObject TutorialRoot
		{
			get
			{
				return tutorial_root_;
			}
		}

		[SerializeField]
		private NumberText stage_no_;
		public NumberText StageNo
		{
			get
			{
				return stage_no_;
			}
		}

		[SerializeField]
		private GameObject stage_text_;

		public GameObject StageText
		{
			get
			{
				return stage_text_;
			}
		}

		[SerializeField]
		private GameObject continue_ui_;

		/// <summary>
		/// This is a plain GameObject reference. Activating it runs the OnEnable of any UIContinue
		/// on it.
		/// </summary>
		public GameObject ContinueUI
		{
			get
			{
				return continue_ui_;
			}
		}

		[SerializeField]
		private GameObject result_win_;

		public GameObject ResultWin
		{
			get
			{
				return result_win_;
			}
		}

		[SerializeField]
		private GameObject result_lose_;

		/// <summary>
		/// Activating this runs OnEnable on its components. On a UILose, that fills the counters
		/// and rolls the life video offer.
		/// </summary>
		public GameObject ResultLose
		{
			get
			{
				return result_lose_;
			}
		}

		[SerializeField]
		private GameObject result_loginshot_;

		public GameObject ResultLoginShot
		{
			get
			{
				return result_loginshot_;
			}
		}

		[SerializeField]
		private MenuBarUI menu_bar_;

		public MenuBarUI MenuBar
		{
			get
			{
				return menu_bar_;
			}
		}

		[SerializeField]
		private UIFlicLimitBase flic_limit_;

		/// <summary>
		/// UIFlicLimitBase needs InitializePosition to run after its Awake has spawned the flowers.
		/// SetFlower takes the number to show, and any value above five shows all five.
		/// </summary>
		public UIFlicLimitBase FlicLimit
		{
			get
			{
				return flic_limit_;
			}
		}

		[SerializeField]
		private GameObject catch_ui_;

		public GameObject CatchUI
		{
			get
			{
				return catch_ui_;
			}
		}

		[SerializeField]
		private GameObject giveup_ui_;

		public GameObject GiveupUI
		{
			get
			{
				return giveup_ui_;
			}
		}

		[SerializeField]
		private GameObject mission_ui_;

		public GameObject MissionUI
		{
			get
			{
				return mission_ui_;
			}
		}

		[SerializeField]
		private GameObject review_ui_;

		public GameObject ReviewUI
		{
			get
			{
				return review_ui_;
			}
		}

		[SerializeField]
		private Text mission_ui_text_;

		public Text MissionUIText
		{
			get
			{
				return mission_ui_text_;
			}
		}

		[SerializeField]
		private UIResultCharaRelease result_chara_release_;

		public UIResultCharaRelease ResultCharaRelease
		{
			get
			{
				return result_chara_release_;
			}
		}

		[SerializeField]
		private DiamondShopUI diamond_shop_;

		/// <summary>
		/// The shop panels are typed references, unlike most entries here, which are bare
		/// GameObjects.
		/// </summary>
		public DiamondShopUI DiamondShop
		{
			get
			{
				return diamond_shop_;
			}
		}

		[SerializeField]
		private LifeShopUI life_shop_;

		public LifeShopUI LifeShop
		{
			get
			{
				return life_shop_;
			}
		}

		/// <summary>
		/// TutorialRoot, TutorialFlic, TutorialDrag and the TutorialMenu component are separate
		/// references.
		/// </summary>
		[SerializeField]
		private GameObject tutorial_flic_;

		public GameObject TutorialFlic
		{
			get
			{
				return tutorial_flic_;
			}
		}

		[SerializeField]
		private GameObject tutorial_drag_;

		public GameObject TutorialDrag
		{
			get
			{
				return tutorial_drag_;
			}
		}

		[SerializeField]
		private GameObject review_end_;

		public GameObject ReviewEnd
		{
			get
			{
				return review_end_;
			}
		}

		[SerializeField]
		private TutorialMenuUI tutorial_menu_;

		public TutorialMenuUI TutorialMenu
		{
			get
			{
				return tutorial_menu_;
			}
		}

		[SerializeField]
		private StageInfo stage_info_;

		public StageInfo StageInfo
		{
			get
			{
				return stage_info_;
			}
		}

		[SerializeField]
		private ConfrimationUI price_confrim_;

		/// <summary>
		/// PriceConfrim, DiamondBuy and DiamondBuySwitchOff are three separate ConfrimationUI
		/// references, and each property returns its own dialog.
		/// </summary>
		public ConfrimationUI PriceConfrim
		{
			get
			{
				return price_confrim_;
			}
		}

		[SerializeField]
		private ConfrimationUI diamond_buy_confrim_;

		public ConfrimationUI DiamondBuy
		{
			get
			{
				return diamond_buy_confrim_;
			}
		}

		[SerializeField]
		private ConfrimationUI diamond_buy_switch_off_;

		public ConfrimationUI DiamondBuySwitchOff
		{
			get
			{
				return diamond_buy_switch_off_;
			}
		}

		/// <summary>
		/// The rescue, speed, fever-plus and wind indicators below are GameObjects only, with no
		/// logic attached here.
		/// </summary>
		[SerializeField]
		private GameObject rescue_icon_;

		public GameObject RescueIcon
		{
			get
			{
				return rescue_icon_;
			}
		}

		[SerializeField]
		private GameObject speedup_ui_;

		public GameObject SpeedupUI
		{
			get
			{
				return speedup_ui_;
			}
		}

		[SerializeField]
		private GameObject speeddown_ui_;

		public GameObject SpeeddownUI
		{
			get
			{
				return speeddown_ui_;
			}
		}

		[SerializeField]
		private GameObject fever_plus_ui_;

		public GameObject FeverPlusUI
		{
			get
			{
				return fever_plus_ui_;
			}
		}

		[SerializeField]
		private GameObject wind_ui_;

		public GameObject WindUI
		{
			get
			{
				return wind_ui_;
			}
		}

	}
}
