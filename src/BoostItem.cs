/*
 * Builds the boost item picker in Start by spawning one node per row of the static table, then
 * keeps each node's toggle, price display, unlock animation and explanation text in step with
 * saved unlock flags and with what the coin and diamond UIs allow. A toggle change goes through
 * OnValueCanged, which asks the paying UI to reserve or release the item and forces the toggle to
 * that answer, then ApplyIntaractive recomputes which nodes are open and usable. When
 * ApplyIntaractive finds newly unlocked items, it plays their open animation, saves that fact,
 * blocks stage selection and starts a coroutine that may show tutorials before unblocking it.
 * ApplyIntaractive and ClearBoostItem do nothing until Start has filled boostitems_.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace app
{
    public class BoostItem : MonoBehaviour
    {
        /// <summary>
        /// Text key shown in ExplainText when no item is selected, after a clear, and when a
        /// selection is undone or refused.
        /// </summary>
        private const string EXPLAIN_DEFAULT = "MSG_UI_BOOSTITEM_00";

        /// <summary>
        /// Position of each item in BOOST_ITEM_INFO and in the funcs array built in Start; it is
        /// not the BoostItemID, which is what boostitems_ is indexed by.
        /// </summary>
        enum BOOST_ORDER: int
        {
            Balloon = 0,
            ScoreUp,
            Barricade,
            Chatch,
            SpeedUp,
            SpeedDown,
            FerverPlus,
            Wind,
            /// <summary>
            /// Count of items, eight; sizes boostitems_ and bounds every loop over the table.
            /// </summary>
            Max
        }


        /// <summary>
        /// One static row per item: name_ becomes the spawned node's name, explain_ is the text key
        /// shown while the item is selected, open_flag_ marks the item as unlocked in save data,
        /// and opened_flag_ records that its unlock animation has already been shown.
        /// </summary>
        private class BoostItemNodeInfo
        {
            public string name_;
            public string explain_;
            public BoostItemID id_;
            public PlayDataParam.BoostItemFlags open_flag_;
            public PlayDataParam.BoostItemFlags opened_flag_;
        }

        /// <summary>
        /// Rows are in BOOST_ORDER order, but the code also reads rows as BOOST_ITEM_INFO[(int)id],
        /// so each BoostItemID listed here must lie within 0 to 7.
        /// </summary>
        private static readonly BoostItemNodeInfo[] BOOST_ITEM_INFO = new BoostItemNodeInfo[]
        {
            new BoostItemNodeInfo
            {
                name_ = "Node_Balloon", 
                explain_ = "MSG_UI_BOOSTITEM_02",
                id_ = BoostItemID.LifeUp,
                open_flag_=PlayDataParam.BoostItemFlags.LIFEUP_OPEN ,
                opened_flag_=PlayDataParam.BoostItemFlags.LIFEUP_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_Score", 
                explain_ = "MSG_UI_BOOSTITEM_04",
                id_ = BoostItemID.ScorePlus,
                open_flag_=PlayDataParam.BoostItemFlags.SCOREUP_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.SCOREUP_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_Barricade", 
                explain_ = "MSG_UI_BOOSTITEM_03",
                id_ = BoostItemID.Barricade,
                open_flag_=PlayDataParam.BoostItemFlags.BARRICADE_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.BARRICADE_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_CatchablePack", 
                explain_ = "MSG_UI_BOOSTITEM_05",
                id_ = BoostItemID.CatchablePack,
                open_flag_=PlayDataParam.BoostItemFlags.CATCHABLEPACH_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.CATCHABLEPACH_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_SpeedUp", 
                explain_ = "MSG_UI_BOOSTITEM_06",
                id_ = BoostItemID.SpeedUp,
                open_flag_=PlayDataParam.BoostItemFlags.SPEEDUP_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.SPEEDUP_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_SpeedDown", 
                explain_ = "MSG_UI_BOOSTITEM_07",
                id_ = BoostItemID.SpeedDown,
                open_flag_=PlayDataParam.BoostItemFlags.SPEEDDOWN_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.SPEEDDOWN_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_FerverPlus", 
                explain_ = "MSG_UI_BOOSTITEM_08",
                id_ = BoostItemID.FeverPlus,
                open_flag_=PlayDataParam.BoostItemFlags.FERVERPLUS_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.FERVERPLUS_OPENED,
            },

            new BoostItemNodeInfo
            {
                name_ = "Node_Wind", 
                explain_ = "MSG_UI_BOOSTITEM_09",
                id_ = BoostItemID.Drop,
                open_flag_=PlayDataParam.BoostItemFlags.WIND_OPEN,
                opened_flag_=PlayDataParam.BoostItemFlags.WIND_OPENED,
            },
        };

        [SerializeField] private RectTransform BoostItemNodePrefab = null;
        [SerializeField] private Text ExplainText = null;
        [SerializeField] private Sprite PriceDiamondIcon = null;
        [SerializeField] private DiamondUI diamond_ui_ = null;
        public DiamondUI DiamondUI_{ get { return diamond_ui_; } }
        [SerializeField] private CoinUI coin_ui_ = null;
        public CoinUI CoinUI_{ get { return coin_ui_; } }
        /// <summary>
        /// Set when Barricade or CatchablePack is unlocked in ApplyIntaractive; Coroutine_DoOpen
        /// reads it to decide whether to show the boost tutorials.
        /// </summary>
        private bool	do_tutorial_	= false;

        /// <summary>
        /// Cached components of one spawned node plus its two unlock flags, read from save data in
        /// Start; ApplyIntaractive also sets opened_icon_ once the open animation has started.
        /// </summary>
        private class BoostItemNode
        {
            public Animator animator_ = null;
            public Toggle toggle_ = null;
            public NumberText price_ = null;
            public Image price_icon_ = null;
            public bool	open_icon_ = false;
            public bool opened_icon_ = false;
        }
        
        /// <summary>
        /// Indexed by (int)BoostItemID, not by BOOST_ORDER, and null until Start runs.
        /// </summary>
        private BoostItemNode[] boostitems_ = null;

        /// <summary>
        /// Added as toggle listeners by their position in funcs, so this list, funcs and
        /// BOOST_ITEM_INFO must keep the same order; each handler forwards its table position to
        /// OnValueCanged.
        /// </summary>
        public void OnValueCangedBalloon(bool on){ OnValueCanged(BOOST_ORDER.Balloon, on);}
        public void OnValueCangedScore(bool on){ OnValueCanged(BOOST_ORDER.ScoreUp, on);}
        public void OnValueCangedBarricade(bool on){ OnValueCanged(BOOST_ORDER.Barricade, on);}
        public void OnValueCangedCatchablePack(bool on){ OnValueCanged(BOOST_ORDER.Chatch, on);}
        public void OnValueCangedSpeedUp(bool on){ OnValueCanged(BOOST_ORDER.SpeedUp, on);}
        public void OnValueCangedSpeedDown(bool on){ OnValueCanged(BOOST_ORDER.SpeedDown, on);}
        public void OnValueCangedFerverPlus(bool on){ OnValueCanged(BOOST_ORDER.FerverPlus, on);}
        public void OnValueCangedWind(bool on){ OnValueCanged(BOOST_ORDER.Wind, on);}

        /// <summary>
        /// Expects a Toggle whose first child holds the off-state Image and whose grandchild holds
        /// the checkmark Image for the on state. A null sprite, a missing Toggle or a missing Image
        /// leaves that image unchanged.
        /// </summary>
        private void SetBoostItemImage(Transform node, Sprite off_sprite, Sprite on_sprite)
        {
            // Toggleコンポーネントを探す
            Toggle toggle = node.GetComponentInChildren<Toggle>();
            if (toggle)
            {
                // Backgrountのオブジェクトを取得
                Transform background = toggle.transform.GetChild(0);
                if (background)
                {
                    // offの画像を差し替えます
                    Image img = background.GetComponent<Image>();
                    if (img && off_sprite)
                    {
                        img.sprite = off_sprite;
                    }

                    // checking -> Checkmarkのオブジェクトを取得
                    Transform checkmark = background.transform.GetChild(0);
                    if (checkmark)
                    {
                        // onの画像を差し替え
                        Image ccImg = checkmark.GetComponent<Image>();
                        if (ccImg && on_sprite)
                        {
                            ccImg.sprite = on_sprite;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every toggle change, from the player or from code setting isOn. Unity's Toggle
        /// raises onValueChanged whenever isOn actually changes, so the lines below that untick the
        /// opposite speed item, or revert this toggle, call back into this method before the outer
        /// call finishes.
        /// </summary>
        private void OnValueCanged(BOOST_ORDER order, bool on)
        {
            // Converts the table position to the item id; from here on the id indexes both
            // boostitems_ and BOOST_ITEM_INFO.
            BoostItemID id = BOOST_ITEM_INFO[(int)order].id_;
            // The paying UI decides the real state: if it refuses the reservation, on becomes
            // false and the toggle is switched back off below.
            on = UseBoostItem(id, on);
            

            if(boostitems_[(int)id].toggle_)
            {
                // SpeedUp and SpeedDown exclude each other: ticking one unticks the other, whose
                // own callback then releases its reservation.
                if (id == BoostItemID.SpeedUp && on)
                {
                    boostitems_[(int)BoostItemID.SpeedDown].toggle_.isOn = false;
                }
                if (id == BoostItemID.SpeedDown && on)
                {
                    boostitems_[(int)BoostItemID.SpeedUp].toggle_.isOn = false;
                }

                // Writes back the answer from UseBoostItem, so a refused selection appears
                // unticked.
                boostitems_[(int)id].toggle_.isOn = on;
                ApplyIntaractive();
            }

            // This runs after any nested callbacks above, so the selected item's explanation
            // replaces the default text those callbacks write.
            if (on)
            {
                ExplainText.text = TextManager.GetText(BOOST_ITEM_INFO[(int)id].explain_);
            }
            else
            {

                ExplainText.text = TextManager.GetText(EXPLAIN_DEFAULT);
            }
        }

        /// <summary>
        /// Reserves (on true) or releases (on false) the item through the UI that matches the
        /// currency of its price label, and returns that UI's result. An item priced in neither
        /// currency always gets false, so it can never stay selected.
        /// </summary>
        private bool UseBoostItem(BoostItemID id, bool on)
        {
            PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(GameParameter.BOOST_ITEM_PRICE_LABELS[(int)id]);
            if (price_info.IsDiamond)
            {
                return diamond_ui_.UseBoostItem(id, on);
            }
            else
            if(price_info.IsCoin)
            {
                return coin_ui_.UseBoostItem(id, on);
            }
            return false;
        }

        /// <summary>
        /// Makes two passes over all items. The first shows saved unlocks and animates items that
        /// are unlocked but not yet shown. The second decides which toggles can be used and greys
        /// out the price of the rest.
        /// </summary>
        public void ApplyIntaractive()
        {
            if (boostitems_ == null)
            {
                return;
            }

            bool do_open = false;
            for (BOOST_ORDER i = BOOST_ORDER.Balloon; i < BOOST_ORDER.Max; ++i)
            {
                int item_id = (int)BOOST_ITEM_INFO[(int)i].id_;

                // Already shown as open before: keep it open with its price visible and skip the
                // unlock handling.
                if (boostitems_[item_id].opened_icon_)
                {
                    boostitems_[item_id].animator_.SetBool("isOpen", true);
                    boostitems_[item_id].price_.gameObject.SetActive(true);
                    boostitems_[item_id].price_icon_.gameObject.SetActive(true);
                    continue;
                }

                boostitems_[item_id].animator_.SetBool("isOpen", false);

                // Unlocked but never shown: opened_flag_ is saved at once so the open animation
                // plays only once. With open_icon_ true and opened_icon_ false, the first call
                // fires OpenTrigger and sets opened_icon_, so every later call takes the branch
                // above.
                if (boostitems_[item_id].open_icon_)
                {
                    SaveDataManager.PlayData.AddBoostItemFlag(BOOST_ITEM_INFO[item_id].opened_flag_);
                    boostitems_[item_id].opened_icon_ = true;
                    boostitems_[item_id].animator_.SetTrigger("OpenTrigger");
                    boostitems_[item_id].price_.gameObject.SetActive(true);
                    boostitems_[item_id].price_icon_.gameObject.SetActive(true);
                    do_open = true;

                    // Unlocking either of these two items queues the tutorials that
                    // Coroutine_DoOpen runs.
                    if(item_id == (int)BoostItemID.Barricade || item_id == (int)BoostItemID.CatchablePack)
                    {
                        do_tutorial_ = true;
                    }
                }
                else
                {
                    boostitems_[item_id].price_.gameObject.SetActive(false);
                    boostitems_[item_id].price_icon_.gameObject.SetActive(false);
                }
            }


            // Stage selection stays blocked until Coroutine_DoOpen ends, so the animation and any
            // tutorial finish first.
            if (do_open)
            {
                SoundManager.PlaySE(SEDef.Tag.SE_UI_USEITEM);
                // The coroutine is started by name, so renaming Coroutine_DoOpen breaks this call
                // without a compile error.
                StartCoroutine("Coroutine_DoOpen");

                if(StageSelectScene.instance_ != null)
                {
                    StageSelectScene.instance_.SetSelectable(false);
                }

            }

            for (BOOST_ORDER i = BOOST_ORDER.Balloon; i < BOOST_ORDER.Max; ++i)
            {
                BoostItemID id = BOOST_ITEM_INFO[(int)i].id_;
                if (!boostitems_[(int)id].toggle_)
                {
                    continue;
                }
                    // Barricade stays unusable while the beginner barricade is enabled, even when
                    // it is ticked or affordable.
                    bool is_enable = true;
                if (id == BoostItemID.Barricade && GameManager.GameParam.IsEnableBeginnerBarricade())
                {
                    is_enable = false;

                }

                    // A ticked item stays usable even when the currency no longer covers it, so
                    // the player can still untick it; otherwise either UI must report the item as
                    // usable.
                    if (boostitems_[(int)id].toggle_.isOn || coin_ui_.CanUseBoostItem(id) || diamond_ui_.CanUseBoostItem(id))
                    {
                        if (is_enable)
                        { 
                        boostitems_[(int)id].toggle_.interactable = true;

                        boostitems_[(int)id].price_icon_.color = Color.white;
                        foreach (Image icon in boostitems_[(int)id].price_.GetComponentsInChildren<Image>())
                        {
                            icon.color = Color.white;
                        }

                        continue;
                    }
            }

                // Every item not enabled above reaches this point: it cannot be toggled and its
                // price is drawn grey.
                boostitems_[(int)id].toggle_.interactable = false;

                boostitems_[(int)id].price_icon_.color = Color.gray;
                foreach (Image icon in boostitems_[(int)id].price_.GetComponentsInChildren<Image>())
                {
                    icon.color = Color.gray;
                }
            }

        }

        /// <summary>
        /// Waits 1.5 seconds of unscaled time for the open animation, then shows the barricade
        /// tutorial and then the score tutorial, each only if its save flag is unset, and waits
        /// until each one closes. Stage selection is re-enabled at the end in every case.
        /// </summary>
        IEnumerator Coroutine_DoOpen()
        {
            yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(1.5F));

            // The second if is the body of the first, so the tutorials need both a pending unlock
            // and a stage select scene.
            if(do_tutorial_)
            if (StageSelectScene.instance_ != null)
            {
                if (!SaveDataManager.instance_.IsTutorialFlag((int)TutorialUI.ID.BoostBarricade))
                {
                    StageSelectScene.instance_.OpenTutorial((int)TutorialUI.ID.BoostBarricade);
                    // Polls once per frame until the tutorial UI is closed.
                    while (StageSelectScene.instance_.tutorial_ui_.Enable)
                    {
                        yield return null;
                    }
                    yield return StartCoroutine(Util.WaitForSecondsIgnoreTimeScale(0.5F));
                }
                if (!SaveDataManager.instance_.IsTutorialFlag((int)TutorialUI.ID.BoostScore))
                {
                    StageSelectScene.instance_.OpenTutorial((int)TutorialUI.ID.BoostScore);
                    while (StageSelectScene.instance_.tutorial_ui_.Enable)
                    {
                        yield return null;
                    }
                }
            }  

            if (StageSelectScene.instance_ != null)
            {
                StageSelectScene.instance_.SetSelectable(true);
            }
        }

        /// <summary>
        /// Shows the explanation text only when any boost item flag is set in save data, then
        /// releases every selection and recomputes interactivity. Start calls it once all nodes
        /// exist.
        /// </summary>
        public void ReStart()
        {
            if(SaveDataManager.PlayData.BoostItemFlag != 0)
            {
                ExplainText.gameObject.SetActive(true);
            }
            else
            {
                ExplainText.gameObject.SetActive(false);
            }

            ClearBoostItem();
            ApplyIntaractive();
        }

        /// <summary>
        /// Unticks every toggle and also releases each item in both the diamond UI and the coin UI,
        /// so no reservation is left even when a toggle was already off and raised no event.
        /// </summary>
        public void ClearBoostItem()
        {
            if (boostitems_ == null)
            {
                return;
            }

           ExplainText.text = TextManager.GetText(EXPLAIN_DEFAULT);

		    for (BOOST_ORDER i = BOOST_ORDER.Balloon; i < BOOST_ORDER.Max; ++i)
            {
                BoostItemID id = BOOST_ITEM_INFO[(int)i].id_;
			    if(boostitems_[(int)id].toggle_)
			    {
				    boostitems_[(int)id].toggle_.isOn = false;
			    }
			    diamond_ui_.UseBoostItem( id, false );
                coin_ui_.UseBoostItem( id, false );
            }
        }
        // Start は Update の直前に1度だけ呼び出されます。
        private void Start()
        {
            // Sized by BOOST_ORDER.Max but filled by BoostItemID, so each id in the table must
            // fall in 0 to Max-1.
            boostitems_ = new BoostItemNode[(int)BOOST_ORDER.Max];
            // Listeners in table order; entry i is wired to the node spawned for
            // BOOST_ITEM_INFO[i].
            var funcs = new UnityEngine.Events.UnityAction<bool>[]
            {
                OnValueCangedBalloon,
                OnValueCangedScore,
                OnValueCangedBarricade,
                OnValueCangedCatchablePack,
                OnValueCangedSpeedUp,
                OnValueCangedSpeedDown,
                OnValueCangedFerverPlus,
                OnValueCangedWind
            };


            for (var i = 0; i < BOOST_ITEM_INFO.Length; i++)
            {
                // ブーストアイテムのノードを生成する
                RectTransform node = Instantiate(BoostItemNodePrefab);
                node.name = BOOST_ITEM_INFO[i].name_;
                // Passing false keeps the prefab's local layout under the new parent instead of
                // its world position.
                node.SetParent(transform, false);

                // ブーストアイテム用のアイコンを設定する
                SetBoostItemImage(node, StageInfo.BoostItemSprite(BOOST_ITEM_INFO[i].id_, false),
                                        StageInfo.BoostItemSprite(BOOST_ITEM_INFO[i].id_, true));


                // With eight table rows this holds for every node; a row beyond Max would get a
                // closed node with its price hidden and no entry in boostitems_.
                if(i < (int)BOOST_ORDER.Max)
                {
                    int item_id = (int)BOOST_ITEM_INFO[i].id_;

                    boostitems_[item_id] = new BoostItemNode();
                    boostitems_[item_id].animator_ = node.GetComponent<Animator>();
				    boostitems_[item_id].toggle_ = node.GetComponentInChildren<Toggle>();
                    if(i <  funcs.Length)
                    {
                        boostitems_[item_id].toggle_.onValueChanged.AddListener( funcs[i] );
                    }
				    boostitems_[item_id].price_ = node.GetComponentInChildren<NumberText>();
                    // The currency icon for the price is expected as the node's second child.
                    boostitems_[item_id].price_icon_ = node.transform.GetChild(1).GetComponent<Image>();

                    // ApplyIntaractive turns these two saved flags into either the open state or
                    // the one-time open animation.
                    boostitems_[item_id].open_icon_ = SaveDataManager.PlayData.IsBoostItemFlag(BOOST_ITEM_INFO[item_id].open_flag_);
                    boostitems_[item_id].opened_icon_ = SaveDataManager.PlayData.IsBoostItemFlag(BOOST_ITEM_INFO[item_id].opened_flag_);
                 
                    PriceManager.PriceInfo price_info = PriceManager.GetPriceInfo(GameParameter.BOOST_ITEM_PRICE_LABELS[item_id]);
                    boostitems_[item_id].price_.Value = price_info.Value;
                    // Only diamond prices replace the icon; other items keep the one from the
                    // prefab.
                    if (price_info.IsDiamond)
                    {
                        boostitems_[item_id].price_icon_.sprite = PriceDiamondIcon;
                    }

                }
                else
                {
                    node.GetComponent<Animator>().SetBool("isOpen", false);
                    node.GetComponentInChildren<NumberText>().gameObject.SetActive(false);
                    node.transform.GetChild(1).GetComponent<Image>().gameObject.SetActive(false);
                }
            }

            ReStart();
        }

        // Update は1フレームごとに1度呼び出されます。
        void Update()
        {
        }


    }
}
