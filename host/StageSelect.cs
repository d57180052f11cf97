using System;
using System.Collections.Generic;
using System.Reflection;
using app;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace host
{
	public static partial class Scenes
	{
		const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// A field of the object or of a base class, private ones too.
		public static T Field<T>(object o, string name)
		{
			for(var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, ALL | BindingFlags.DeclaredOnly);
				if(f != null)
				{
					return (T)f.GetValue(o);
				}
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		// What every script's reference of that field name or type points at: the header's coin and diamond
		// counters and the scene's guards.
		static readonly Dictionary<string, object> shared_ = new Dictionary<string, object>();

		// Every serialized reference a script's object holds and the builder has not set: a shared object, a
		// child object with that component (its own references filled the same way; a button with its image
		// and animator), or a prefab under the inactive holder.
		static void Fill(Component c, Transform prefabs, int depth = 0)
		{
			for(var t = c.GetType(); t != null && t.Namespace == "app"; t = t.BaseType)
			{
				foreach(var f in t.GetFields(ALL | BindingFlags.DeclaredOnly))
				{
					var ft = f.FieldType;
					if(!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) ||
						ft.IsAbstract || ft.Name.EndsWith("Scene") || (UnityEngine.Object)f.GetValue(c) != null)
					{
						continue;
					}
					object v;
					if(shared_.TryGetValue(f.Name, out v) || shared_.TryGetValue(ft.Name, out v))
					{
						f.SetValue(c, v);
						continue;
					}
					var go = Go(f.Name, f.Name.ToLower().Contains("prefab") ? prefabs : c.transform);
					v = go;
					if(ft != typeof(GameObject))
					{
						var comp = ft == typeof(Transform) || ft == typeof(RectTransform) ? go.transform : go.AddComponent(ft);
						if(typeof(Selectable).IsAssignableFrom(ft))
						{
							go.AddComponent<Image>();
							go.AddComponent<Animator>();
						}
						if(ft.Namespace == "app" && depth < 4)
						{
							Fill(comp, prefabs, depth + 1);
						}
						v = comp;
					}
					f.SetValue(c, v);
				}
			}
		}

		// The listener the scene file sets on the button a script's field points at; the button.
		static Button OnClick(object ui, string field, UnityAction click)
		{
			var button = Field<Button>(ui, field);
			button.onClick.AddPersistentListener(click);
			return button;
		}

		// A script's handler by its name, as a scene file names it.
		static UnityAction Handler(Component target, string method)
		{
			return (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method);
		}

		// A button with its image and animator (its transitions), under the parent.
		static Button AnimButton(Transform parent, string name, UnityAction click)
		{
			var button = Button(parent, name, click);
			button.gameObject.AddComponent<Animator>();
			return button;
		}

		static Sprite BlankSprite(string name)
		{
			var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero);
			sprite.name = name;
			return sprite;
		}

		// The puck pictures (stage info, character select, the map's character button), blank.
		static void RegisterStageSelectPrefabs()
		{
			var icons = ScriptableObject.CreateInstance<SpriteReference>();
			icons.sprites = new Sprite[(int)PlayerID.num];
			for(int i = 0; i < icons.sprites.Length; ++i)
			{
				icons.sprites[i] = BlankSprite(((PlayerID)i).ToString());
			}
			Resources.Register("char/puck/PuckIconReference", icons);
		}

		// StageSelect: the header (life, coins, diamonds, the inbox and video shelves, the login shot), the
		// stage map, the panels StageSelectScene opens (each with its close button), its dialogs and the
		// menu bar; each button, toggle and slider wired to its handler.
		static void BuildStageSelect(GameObject root, Component script)
		{
			var prefabs = Go("Prefabs", root.transform).transform;
			prefabs.gameObject.SetActive(false);
			var scene = (StageSelectScene)script;
			shared_.Clear();
			foreach(var counter in new[] { typeof(CoinUI), typeof(DiamondUI) })
			{
				shared_[counter.Name] = Go(counter.Name, root.transform, counter).GetComponent(counter);
				Go("Number", ((Component)shared_[counter.Name]).transform, typeof(NumberText));
			}
			foreach(var name in new[] { "login_bonus_guard_", "chara_select_guard_", "chara_create_guard_" })
			{
				shared_[name] = Go(name, root.transform);
				((GameObject)shared_[name]).SetActive(false);
			}
			BuildHeader(root.transform, scene);
			BuildMap(root.transform, prefabs, scene);
			BuildStageInfo(root.transform, prefabs, scene);
			BuildCharaSelect(root.transform, prefabs, scene);
			BuildShops(root.transform, prefabs, scene);
			BuildRequests(root.transform, prefabs, scene);
			BuildMenuBar(root.transform, prefabs, scene);
			Set(scene, "confrimation_ui_", Dialog(root.transform, "ConfirmUI", false), "confrimation_2btn_ui_", Dialog(root.transform, "Confirm2BtnUI", true),
				"confrimation_nobtn_ui_", Dialog(root.transform, "ConfirmNoBtnUI", false));
			var price_dialog = Dialog(root.transform, "PriceDialog", true);
			Priced(price_dialog.gameObject);
			Set(scene, "confrimation_chara_diamond_buy_ui_", price_dialog);
			foreach(var c in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				if(!(c is ConfrimationUI))	// a dialog is built whole: a one-button dialog has no second label
				{
					Fill(c, prefabs);
				}
			}

			// Closed at the start: the input guard, the backgrounds, the miss-touch guard; a close button on each panel.
			foreach(var name in new[] { "unselectable_", "background_", "pause_background_" })
			{
				Field<RectTransform>(scene, name).gameObject.SetActive(false);
			}
			foreach(var name in new[] { "life_shop_ui_", "diamond_shop_ui_", "stage_info_ui_", "rescue_info_ui_", "chara_select_ui_", "massage_info_ui_",
				"life_send_ui_", "life_request_ui_", "coop_unlock_receive_ui_", "coop_unlock_send_ui_", "frend_invite_ui_", "tutorial_menu_ui_",
				"stage_unlock_ui_", "stage_unlock_complete_ui_", "credit_ui_", "settlement_law_dialog_", "transaction_law_dialog_",
				"buyinginfomation_ui_", "language_ui_", "facebook_posting_ui_" })
			{
				var panel = Field<UiBehaviour>(scene, name);
				Button(panel.transform, "CloseButton", panel.Close);
			}
		}

		// The header: lives (to the life shop), coins, diamonds (to the diamond shop), the inbox shelf, the
		// coin video shelf, the login shot and the guards.
		static void BuildHeader(Transform root, StageSelectScene scene)
		{
			Button(((Component)shared_["DiamondUI"]).transform, "PlusButton", scene.OpenDiamondShop);
			var life = Add<LifeUI>("LifeUI", root);
			Button(life.transform, "PlusButton", scene.OpenLifeShop);
			var message = Add<MessageUI>("MessageUI", root);
			Button(message.transform, "InboxButton", scene.OpenMessageInfo);
			var video = Add<AdvertisementUI>("AdvertisementUI", root);
			Set(video, "button_play_", AnimButton(video.transform, "PlayButton", scene.ShowRewardedVideo));
			var login_shot = Go("LoginShot", root);
			Button(login_shot.transform, "ShotButton", scene.ChangeSceneLoginShot);
			var miss_touch = Go("MissTouchGuard", root, typeof(MissTouchGuard));
			miss_touch.SetActive(false);
			Set(scene, "life_ui_", life, "message_ui_", message.transform, "advertisement_ui_", video.transform, "loginshot_ui_", login_shot.transform,
				"ad_reward_price_", Add<NumberText>("RewardPrice", video.transform), "miss_touch_guard_", miss_touch,
				"pause_background_", Go("PauseBG", root, typeof(Image)).transform);
		}

		// The stage map: the page prefab with its icon prefab (a button opening the stage's info), the player's
		// and the rescue's icon prefabs, the page buttons and slider, the markers toward the player's and the
		// rescue's page, the character button, the area leader; its page moves (animator).
		static void BuildMap(Transform root, Transform prefabs, StageSelectScene scene)
		{
			var ui = Add<StageSelectUI>("StageSelectUI", root);
			ui.gameObject.AddComponent<Animator>().runtimeAnimatorController = PageMoves();
			var page = Add<StageIconPage>("IconPage", prefabs);
			var icon = Add<StageIcon>("Icon", prefabs, typeof(Animator));
			Set(icon, "button_", AnimButtonOn(icon.gameObject, icon.OpenStageInfo));
			Set(page, "IconPrefab", icon.gameObject, "IconCenterNode", Go("Center", page.transform).transform);
			var user = Add<FacebookIcon>("UserIcon", prefabs, typeof(Image), typeof(Animator));
			Go("Name", user.transform, typeof(Text));
			var rescue = Add<RescueIcon>("RescueIcon", prefabs);
			Button(rescue.transform, "InfoButton", scene.OpenRescueInfo);
			Set(ui, "icon_page_prefab_", page.transform, "user_icon_prefab_", user, "rescue_icon_prefab_", rescue,
				"button_move_right_", AnimButton(ui.transform, "NextButton", ui.MoveNextPage), "button_move_left_", AnimButton(ui.transform, "PrevButton", ui.MovePrevPage),
				"chara_select_btn_", AnimButton(ui.transform, "CharaButton", scene.OpenCharaSelect),
				"arearanking_", Add<UiBehaviour>("AreaRanking", ui.transform, typeof(Animator), typeof(Image), typeof(FacebookIcon)));
			Field<UiBehaviour>(ui, "arearanking_").GetComponent<Animator>().runtimeAnimatorController = new AnimatorControllerStandIn("AreaRanking")
				.AddState("Stand", "StandTrigger", Scale(1)).AddState("Death", "DeathTrigger", Scale(0));
			foreach(var place in new[] { "playerplace_", "rescueplace_" })
			{
				foreach(var side in new[] { "right_", "left_", "right2_", "left2_" })
				{
					Set(ui, place + side, Button(ui.transform, place + side, place == "playerplace_" ? (UnityAction)ui.MovePlayerPage : ui.MoveRescuePage).transform);
				}
			}
			var slider = Add<Slider>("Slider", ui.transform, typeof(Image));
			slider.onValueChanged.AddPersistentListener(v => ui.OnChangeValueScrollBar());
			var cleared = Add<AllClearedUI>("AllClearedUI", ui.transform);
			Button(cleared.transform, "CloseButton", cleared.Deactivate);
			cleared.gameObject.SetActive(false);
			Set(ui, "slider_", slider, "all_stage_cleared_ui_", cleared.transform);
			Set(scene, "stage_select_ui_", ui);
		}

		// A button on the object itself (with its animator), as a prefab's icon is.
		static Button AnimButtonOn(GameObject obj, UnityAction click)
		{
			var button = obj.AddComponent<Button>();
			obj.AddComponent<Image>();
			if(obj.GetComponent<Animator>() == null)
			{
				obj.AddComponent<Animator>();
			}
			button.onClick.AddPersistentListener(click);
			return button;
		}

		// The map's page move, as its animation clips play it: the move starts, the page goes out (redrawn) and
		// comes in, while the scroll panel slides away and back.
		static AnimatorControllerStandIn PageMoves()
		{
			var controller = new AnimatorControllerStandIn("StageSelectUI").AddState("Stand", null);
			foreach(var move in new[] { "MoveBackward", "MoveForward" })
			{
				var clip = new AnimationClip { length = 0.5f };
				clip.AddEvent(new AnimationEvent { functionName = "OnPageMoveStart", time = 0.05f });
				clip.AddEvent(new AnimationEvent { functionName = "OnPageMoveOut", time = 0.25f });
				clip.AddEvent(new AnimationEvent { functionName = "OnPageMoveIn", time = 0.45f });
				controller.AddState(move, move + "Trigger", ScriptableObject.CreateInstance<PageSlide>()).SetClip(move, clip, "Stand");
			}
			return controller;
		}

		// A clip that scales its object (the area leader grows in as it stands, shrinks away as it leaves).
		static StateMachineBehaviour Scale(float scale)
		{
			var clip = ScriptableObject.CreateInstance<ScaleClip>();
			clip.scale_ = scale;
			return clip;
		}

		class ScaleClip : StateMachineBehaviour
		{
			public float scale_;

			public override void OnStateEnter(Animator animator, AnimatorStateInfo info, int layer)
			{
				animator.transform.localScale = Vector3.one * scale_;
			}
		}

		// What a page move's clip does to the map's scroll panel: it slides out and is back in place at the end.
		class PageSlide : StateMachineBehaviour
		{
			public override void OnStateEnter(Animator animator, AnimatorStateInfo info, int layer)
			{
				Field<RectTransform>(animator.GetComponent<StageSelectUI>(), "scroll_panel_").position = new Vector3(-720, 0, 0);
			}

			public override void OnStateExit(Animator animator, AnimatorStateInfo info, int layer)
			{
				Field<RectTransform>(animator.GetComponent<StageSelectUI>(), "scroll_panel_").position = Vector3.zero;
			}
		}

		// Stage info: its stars, boost items (node prefab, BoostNode), high scores (node prefab; the switch between
		// the player's and the ranking), play (pressed and released: a tap is both).
		static void BuildStageInfo(Transform root, Transform prefabs, StageSelectScene scene)
		{
			var info = Add<StageInfo>("StageInfo", root);
			var stars = new Image[3];
			for(int i = 0; i < stars.Length; ++i)
			{
				stars[i] = Add<Image>("Star" + i, info.transform);
			}
			var boost = Add<BoostItem>("BoostItem", info.transform);
			Set(boost, "BoostItemNodePrefab", BoostNode(prefabs));
			var scores = Add<HiScoreFrame>("HiScoreFrame", info.transform);
			var row = Add<HighScoreUI>("HighScoreNode", prefabs, typeof(Image), typeof(FacebookIcon));
			Go("Name", row.transform, typeof(Text));
			Set(scores, "node_prefab_", row, "disp_switch_btn_", AnimButton(scores.transform, "SwitchButton", scores.OnSwitchScoreDisp));
			var play = AnimButton(info.transform, "PlayButton", info.OnButtonDownGameStart);
			play.onClick.AddPersistentListener(info.OnButtonUpGameStart);
			Set(info, "rank_on_", stars, "boost_item_", boost, "hi_score_frame_", scores, "play_button_", play);
			Set(scene, "stage_info_ui_", info);
		}

		// A boost item node prefab: toggle > background > checkmark, price icon, price; its animator locks the
		// toggle (it takes no tap) while the item is not open (isOpen false), as the prefab's animation does; once the
		// open effect has played (OpenTrigger) the node is open and the toggle is left to BoostItem.
		static Transform BoostNode(Transform prefabs)
		{
			var node = Go("BoostNode", prefabs);
			Go("Checkmark", Go("Background", Go("Toggle", node.transform, typeof(Toggle)).transform, typeof(Image)).transform, typeof(Image));
			Go("PriceIcon", node.transform, typeof(Image));
			Go("Price", node.transform, typeof(NumberText));
			var opened = ScriptableObject.CreateInstance<LockedWhileClosed>();
			opened.opens_ = true;
			node.AddComponent<Animator>().runtimeAnimatorController = new AnimatorControllerStandIn("BoostNode")
				.AddState("Stand", null, ScriptableObject.CreateInstance<LockedWhileClosed>()).AddState("Open", "OpenTrigger", opened)
				.AddParameter("isOpen", AnimatorControllerParameterType.Bool, 0);
			return node.transform;
		}

		class LockedWhileClosed : StateMachineBehaviour
		{
			public bool opens_;

			public override void OnStateEnter(Animator animator, AnimatorStateInfo info, int layer)
			{
				OnStateUpdate(animator, info, layer);
			}

			public override void OnStateUpdate(Animator animator, AnimatorStateInfo info, int layer)
			{
				if(opens_)
				{
					animator.SetBool("isOpen", true);
				}
				animator.GetComponentInChildren<Toggle>().enabled = animator.GetBool("isOpen");
			}
		}

		// Character select: the icon prefab (picture, background; a tap selects it), the random icon, the
		// buttons (play, buy with coins or diamonds, buy, play and edit a created character's slot, next and
		// previous), each price and lock number on its button.
		static void BuildCharaSelect(Transform root, Transform prefabs, StageSelectScene scene)
		{
			var chara = Add<CharaSelectUI>("CharaSelectUI", root);
			var icon = Add<CharaSelectIcon>("CharaIcon", prefabs, typeof(Animator));
			AnimButtonOn(icon.gameObject, icon.OnSelect);
			Go("BG", icon.transform, typeof(Image));
			var random = Add<CharaSelectIcon>("RandomIcon", chara.transform, typeof(Animator));
			AnimButtonOn(random.gameObject, chara.OnSelectChara_Random);
			Set(chara, "chara_icon_prefab_", icon.transform, "random_icon_", random.transform,
				"play_button_", AnimButton(chara.transform, "PlayButton", chara.OnPlay),
				"coin_buy_button_", AnimButton(chara.transform, "CoinBuyButton", chara.OnBuyCoin),
				"diamond_buy_button_", AnimButton(chara.transform, "DiamondBuyButton", chara.OnBuyDiamond),
				"chara_create_play_button_", AnimButton(chara.transform, "CreatePlayButton", chara.OnPlay),
				"chara_create_buy_button_", AnimButton(chara.transform, "CreateBuyButton", chara.OnCharaCreateBuy),
				"chara_create_edit_button_", AnimButton(chara.transform, "CreateEditButton", chara.OnCharaCreateEdit));
			Button(chara.transform, "NextButton", chara.OnChangeNextChara);
			Button(chara.transform, "PrevButton", chara.OnChangePrevChara);
			Set(chara, "coin_lock_button_", Go("CoinLock", chara.transform).transform);
			foreach(var pair in new[] { "coin_lock_number_>coin_lock_button_", "coin_lock_image_>coin_lock_button_", "coin_price_>coin_buy_button_",
				"price_icon_coin_>coin_buy_button_", "diamond_price_>diamond_buy_button_", "price_icon_diamond_>diamond_buy_button_",
				"diamond_price_create_>chara_create_buy_button_", "price_icon_diamond_create_>chara_create_buy_button_" })
			{
				var names = pair.Split('>');
				var on = Field<Component>(chara, names[1]).transform;
				var field = typeof(CharaSelectUI).GetField(names[0], ALL);
				Set(chara, names[0], Go(names[0], on, field.FieldType).GetComponent(field.FieldType));
			}
			Set(scene, "chara_select_ui_", chara);
		}

		// The life shop (charge, ask friends, invite friends, a video for a life), the diamond shop (its pack
		// row prefab, whose buy button a copy keeps; the links to the law dialogs), the credits' links.
		static void BuildShops(Transform root, Transform prefabs, StageSelectScene scene)
		{
			var life = Add<LifeShopUI>("LifeShopUI", root);
			Set(life, "button_charge_", AnimButton(life.transform, "ChargeButton", life.OnChargeLife),
				"button_request_", AnimButton(life.transform, "RequestButton", life.OnRequestFriend),
				"button_invite_", AnimButton(life.transform, "InviteButton", life.OnInviteFriend),
				"button_ad_charge_", AnimButton(life.transform, "VideoButton", scene.ShowRewardedVideoGetLife));
			Set(scene, "life_shop_ui_", life);

			var shop = Add<DiamondShopUI>("DiamondShopUI", root);
			var row = Add<ShopItemNode>("ShopItemNode", prefabs);
			Set(row, "button_buy_", AnimButton(row.transform, "BuyButton", row.Buy));
			var window = Go("base_window_", shop.transform);
			var closed = Go("closed_message_", shop.transform, typeof(Text), typeof(LabeledText));
			Set(closed.GetComponent<LabeledText>(), "label_", "MSG_UI_DIAMOND_SHOP_CLOSED");
			Set(shop, "shop_list_node_prefab_", row.transform, "base_window_", window.transform, "shop_list_node_parent_", Go("List", window.transform).transform,
				"closed_message_", closed.transform,
				"text_low01_", AnimButton(shop.transform, "SettlementLawLink", scene.OpenSettlementLawDialog),
				"text_low02_", AnimButton(shop.transform, "TransactionLawLink", scene.OpenTransactionLawDialog));
			Set(scene, "diamond_shop_ui_", shop);

			var credit = Add<CreditUI>("CreditUI", root);
			Set(credit, "twitter_button_", Button(credit.transform, "TwitterButton", credit.LinkTwitterPage).gameObject);
			Button(credit.transform, "FacebookButton", credit.LinkFacebookPage);
			Button(credit.transform, "CompanyButton", credit.LinkCompanyPage);
			Button(credit.transform, "OfficialButton", credit.LinkAppOfficialPage);
			Set(scene, "credit_ui_", credit);
		}

		// The friends' requests: the inbox (a friend icon prefab and a grid for each list, receive all, send
		// lives, give unlocks, invite), the list screens (row prefab: a toggle and an icon with picture and
		// name; send, check all), the stage unlock (key, friends, timed challenge), its complete screen, the
		// posting dialog.
		static void BuildRequests(Transform root, Transform prefabs, StageSelectScene scene)
		{
			var inbox = Add<MessageInfoUI>("MessageInfoUI", root);
			var friend = Add<FacebookIcon>("FriendIcon", prefabs, typeof(Image));
			Go("Name", friend.transform, typeof(Text));
			Set(inbox, "icon_prefab_", friend.transform);
			var connect = Go("connect_", inbox.transform);
			Set(inbox, "connect_", connect.transform, "connect_button_", AnimButton(connect.transform, "LoginButton", null));
			var sections = new Dictionary<string, UnityAction> { { "life_receive_", inbox.ReceiveHeartAll }, { "life_send_", scene.OpenLifeSend },
				{ "coop_unlock_", scene.OpenCoopUnlockReceive }, { "invite_", scene.OpenFriendInvite } };
			foreach(var section in sections)
			{
				var obj = Go(section.Key, inbox.transform);
				Go("Grid", obj.transform, typeof(GridLayoutGroup));
				Button(obj.transform, "Button", section.Value);
				Set(inbox, section.Key, obj.transform);
			}
			Set(scene, "massage_info_ui_", inbox);

			var node = Go("RequestNode", prefabs, typeof(Toggle), typeof(Image));
			var request = node.AddComponent<RequestListNode>();
			request.Toggle = node.GetComponent<Toggle>();
			var icon = Go("Icon", node.transform, typeof(Image), typeof(FacebookIcon));
			Set(icon.GetComponent<FacebookIcon>(), "is_player_", false);
			request.IconImage = icon.GetComponent<Image>();
			request.NameText = Add<Text>("Name", icon.transform);
			foreach(var screen in new[] { typeof(LifeSendUI), typeof(LifeRequestUI), typeof(CoopUnlockReceiveUI), typeof(CoopUnlockSendUI), typeof(FriendInviteUI) })
			{
				var ui = (UiBehaviour)Go(screen.Name, root, screen).GetComponent(screen);
				var execute = AnimButton(ui.transform, "SendButton", Handler(ui, "OnExecute"));
				Set(ui, "list_node_prefab_", node.transform, screen.Name.StartsWith("Coop") ? "receive_btn_" : "execute_btn_", execute);
				Button(ui.transform, "AllCheckButton", Handler(ui, "OnAllCheckClick"));
			}
			Set(scene, "life_send_ui_", root.GetComponentInChildren<LifeSendUI>(), "life_request_ui_", root.GetComponentInChildren<LifeRequestUI>(),
				"coop_unlock_receive_ui_", root.GetComponentInChildren<CoopUnlockReceiveUI>(), "coop_unlock_send_ui_", root.GetComponentInChildren<CoopUnlockSendUI>(),
				"frend_invite_ui_", root.GetComponentInChildren<FriendInviteUI>());

			var unlock = Add<StageUnlockUI>("StageUnlockUI", root);
			Button(unlock.transform, "KeyButton", unlock.OnBuyKey);
			var friends = AnimButton(unlock.transform, "FriendButton", unlock.OnRequestFriend);
			Label(friends.transform, "Label");
			Set(unlock, "unlock_friend_btn_", friends, "unlock_create_btn_", AnimButton(unlock.transform, "CreateButton", unlock.OnCreateKey));
			var complete = Add<StageUnlockCompleteUI>("StageUnlockCompleteUI", root);
			var coop = Go("coop_friends", complete.transform);
			Set(complete, "coop_friends", coop.transform);
			for(int i = 1; i <= 3; ++i)
			{
				var f = Set(Add<FacebookIcon>("coop_friend_" + i, coop.transform, typeof(Image)), "is_player_", false);
				Go("Name", f.transform, typeof(Text));
				Set(complete, "coop_friend_" + i, f);
			}
			var posting = Add<Facebook_PostingUI>("Facebook_PostingUI", root);
			Button(posting.transform, "PostButton", posting.OnPost);
			Set(scene, "stage_unlock_ui_", unlock, "stage_unlock_complete_ui_", complete, "facebook_posting_ui_", posting);
		}

		// The menu bar: its button (opens and closes it), the BGM and SE toggles, help, language, credits, the
		// law and buying-information dialogs, the story; its body holds the rescue conditions panel (the
		// forced appearance's button); the help menu's button prefab, the language panel.
		static void BuildMenuBar(Transform root, Transform prefabs, StageSelectScene scene)
		{
			var bar = Add<MenuBarUI>("MenuBarUI", root);
			Button(bar.transform, "MenuButton", bar.Press);
			var body = Go("Body", bar.transform);
			var rescue = Add<RescueConditionsUI>("RescueConditionsUI", body.transform);
			var wait = Go("rescue_wait_menu_", rescue.transform);
			Set(rescue, "rescue_wait_menu_", wait, "rescue_wait_force_apper_btn_", AnimButton(wait.transform, "ForceButton", bar.AppearRescueForce));
			var bgm = Add<Toggle>("BGMToggle", bar.transform, typeof(Image));
			bgm.onValueChanged.AddPersistentListener(bar.ToggleBGM);
			var se = Add<Toggle>("SEToggle", bar.transform, typeof(Image));
			se.onValueChanged.AddPersistentListener(bar.ToggleSE);
			Set(bar, "menu_bar_body_", body.transform, "toggle_bgm_", bgm, "toggle_se_", se, "rescue_ui_", rescue);
			var items = new Dictionary<string, UnityAction> { { "HelpButton", scene.OpenTutorialMenu }, { "LanguageButton", scene.OpenLanguageSelect },
				{ "CreditButton", scene.OpenCredit }, { "SettlementLawButton", scene.OpenSettlementLawDialog },
				{ "TransactionLawButton", scene.OpenTransactionLawDialog }, { "BuyingInfoButton", scene.OpenBuyingInfomation }, { "StoryButton", scene.OpenStory } };
			foreach(var item in items)
			{
				Button(bar.transform, item.Key, item.Value);
			}
			Set(scene, "menubar_ui_", bar);

			var help = Add<TutorialMenuUI>("TutorialMenuUI", root);
			var help_button = Button(prefabs, "HelpButton", null);
			Set(help, "tutorial_button_prefab_", help_button.gameObject);
			Label(help_button.transform, "Label");
			Set(scene, "tutorial_menu_ui_", help);

			var language = Add<LanguageUI>("LanguageUI", root);
			Set(language, "caption_text_", Label(language.transform, "Caption"));
			Set(Field<LabeledText>(language, "caption_text_"), "label_", "MSG_UI_TITLE");
			Button(language.transform, "JapaneseButton", () => language.OnSelectLanguage("Japanese"));
			Button(language.transform, "EnglishButton", () => language.OnSelectLanguage("English"));
			Set(scene, "language_ui_", language);
		}
	}
}
