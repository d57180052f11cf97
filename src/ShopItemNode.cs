/*
 * Drives one diamond-pack row in the shop. Refresh enables the buy button according to the pack's
 * price label and AddDiamondCheck. Buy opens a confirmation dialog whose form depends on the
 * current scene: in MainGame and CharacterCreate the dialog calls OnDecide or OnCancel, while in
 * StageSelect the dialog is kept in confrim_ui_ and Update polls it until it closes. A confirmed
 * choice repeats AddDiamondCheck and, if that passes, runs BuySetup. BuySetup waits for
 * GameStoreManager.BuyItem and shows a network error on failure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections;

namespace app
{
    public class ShopItemNode : MonoBehaviour
    {
        [SerializeField]
        public NumberText item_num_;
        [SerializeField]
        public Text price_;
        [SerializeField]
        private Button button_buy_;
        [SerializeField]
        public Text bonus_text_;
        [SerializeField]
        public NumberText bonus_number_;

        //Object別に保持する必要がある(GameScene,CreateSceneなど) 個別リフレッシュがあるため シーン参照のマネージャは作成不可
        private ConfrimationUI confrim_ui_;
        /// <summary>
        /// Update clears this once its dialog is no longer enabled.
        /// </summary>
        private ConfrimationUI cannot_buy_ui_;
        /// <summary>
        /// Key into CurrencypackPriceLabels. Refresh handles a missing key, but OnDecide and Update
        /// index the table directly, so a purchase needs the id to be present.
        /// </summary>
        public string item_id_ = string.Empty;

        public void Buy()
        {
            // StageSelect passes no callbacks; the returned dialog is stored so Update can read
            // its result after it closes.
            if (GameManager.NowScene == SceneTags.StageSelect)
            {
                confrim_ui_ = StageSelectScene.instance_.OpenConfrimation("MSG_UI_CONFRIM_DIAMOND_PURCHASE"
                    ,"MSG_UI_CONFRIM_BTN_YES","MSG_UI_CONFRIM_BTN_NO"
        );
            }
            else if (GameManager.NowScene == SceneTags.MainGame)
            {
                // MainGame sets up the DiamondBuy dialog with both callbacks and then pushes its
                // state with Stack, which OnDecide and OnCancel later undo with ChangeStatePop.
                app.main.MainGameScene.UIMng.DiamondBuy.Setup(
                        new ConfrimationUI.DecidedEvent(OnDecide)
                        ,new ConfrimationUI.CanceledEvent(OnCancel)
                        ,"MSG_UI_CONFRIM_DIAMOND_PURCHASE"
                        ,"MSG_UI_CONFRIM_BTN_YES"
                        ,"MSG_UI_CONFRIM_BTN_NO"
                        ,false
                        );
                //残高確認メニューに移動
                app.main.MainGameScene.UIStateMachine_.ChangeState(EnumMainGameStateMachine.DiamondBuyConfrim, UIStateMachine.RequestType.Stack);
            }
            else if (GameManager.NowScene == SceneTags.CharacterCreate)
            {
                // The character-create state machine is paused while the dialog is open; OnDecide
                // and OnCancel both unpause it.
                app.create.CharaCreateScene.StateMachine.StateMachine.PauseState(true);

                GameManager.GameCanvas_.ConfirmCommonUI.Open(
                    new ConfrimationUI.DecidedEvent(OnDecide),
                    new ConfrimationUI.CanceledEvent(OnCancel),
                    "MSG_UI_CONFRIM_DIAMOND_PURCHASE",
                    "MSG_UI_CONFRIM_BTN_YES",
                    "MSG_UI_CONFRIM_BTN_NO",
                    false,
                    false);
            }
        }

        private void OnDecide(ConfrimationUI confrim_ui)
        {
            // The dialog is released and its stacked state popped before the purchase starts.
            if (GameManager.NowScene == SceneTags.MainGame)
            {
                confrim_ui.Release();
                app.main.MainGameScene.UIStateMachine_.ChangeStatePop();

                // Only when AddDiamondCheck returns true does the purchase coroutine start;
                // otherwise the confirmation just closes.
                bool has_money = SaveDataManager.instance_.AddDiamondCheck( GameStoreAssets.CurrencypackPriceLabels[item_id_] ,true );
                if (has_money)
                {
                    StartCoroutine(BuySetup(item_id_));
                }

            }
            else if (GameManager.NowScene == SceneTags.CharacterCreate)
            {
                confrim_ui.Release();

                bool has_money = SaveDataManager.instance_.AddDiamondCheck( GameStoreAssets.CurrencypackPriceLabels[item_id_] ,true );
                if (has_money)
                {
                    StartCoroutine(BuySetup(item_id_));
                }
        
                // The unpause happens whether or not a purchase started, and before BuySetup
                // finishes, because StartCoroutine returns at the coroutine's first yield.
                app.create.CharaCreateScene.StateMachine.StateMachine.PauseState(false);
            }
        }

        private void OnCancel(ConfrimationUI confrim_ui)
        {
            if (GameManager.NowScene == SceneTags.MainGame)
            {
                confrim_ui.Release();
                app.main.MainGameScene.UIStateMachine_.ChangeStatePop();
            }
            else if (GameManager.NowScene == SceneTags.CharacterCreate)
            {
                confrim_ui.Release();
                app.create.CharaCreateScene.StateMachine.StateMachine.PauseState(false);
            }
        }

        public void Refresh()
        {
            // An id with no price label disables the button and skips the balance check.
            if ( !GameStoreAssets.CurrencypackPriceLabels.ContainsKey( item_id_ ) )
            {
                SetIntaractable(false);

                return;
            }

            bool hasmoney = SaveDataManager.instance_.AddDiamondCheck( GameStoreAssets.CurrencypackPriceLabels[item_id_] ,true );
            SetIntaractable(hasmoney) ;
        }

        /// <summary>
        /// Sets both interactable and the matching animator trigger, so the visual state follows
        /// the enabled state.
        /// </summary>
        private void SetIntaractable(bool enable)
        {
            button_buy_.interactable = enable;
            if (enable)
            {
                button_buy_.animator.SetTrigger("Normal");
            }
            else
            {
                button_buy_.animator.SetTrigger("Disabled");
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (cannot_buy_ui_!= null && !cannot_buy_ui_.Enable)
            {
                cannot_buy_ui_ = null;
            }

            // Polls the StageSelect dialog: once it stops being enabled, Decided chooses whether
            // to buy, and the field is cleared so the result is handled only once.
            if ( confrim_ui_ != null && !confrim_ui_.Enable)
            {
                if (confrim_ui_.Decided)
                {
                    bool has_money = SaveDataManager.instance_.AddDiamondCheck( GameStoreAssets.CurrencypackPriceLabels[item_id_] ,true );
                    if (has_money)
                    {
                        StartCoroutine(BuySetup(item_id_));
                    }
                }

                confrim_ui_ = null;
            }
        }

        private IEnumerator BuySetup(string itemid)
        {
            // In MainGame, input is blocked for the length of the purchase and unblocked at the
            // end.
            if (GameManager.NowScene==SceneTags.MainGame )
            { 
                app.main.MainGameScene.EnableInputBlockPanel(true);
            }

            bool is_success=false;

            // The callback writes the result into is_success; if it is never called, the purchase
            // counts as failed.
            yield return StartCoroutine(GameStoreManager.BuyItem(this.item_id_, (bool s)=> {is_success=s;}) );

            // On failure, only StageSelect and MainGame show an error; other scenes show nothing
            // here.
            if (!is_success)
            {
                if (GameManager.NowScene == SceneTags.StageSelect)
                {
                    StageSelectScene.instance_.OpenConfrimation("MSG_UI_NETWORK_CONNECT_ERROR");
                }
                else if (GameManager.NowScene == SceneTags.MainGame)
                {
                    app.main.MainGameScene.UIStateMachine_.ChangeState(EnumMainGameStateMachine.NetworkConnectError, UIStateMachine.RequestType.Stack);
                }
            }

            if (GameManager.NowScene == SceneTags.MainGame )
            { 
                app.main.MainGameScene.EnableInputBlockPanel(false);
            }

        }

    }
}
