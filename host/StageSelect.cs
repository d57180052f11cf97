using System;
using System.Collections.Generic;
using System.Reflection;
using app;
using UnityEngine;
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

		// Every serialized reference a script's object holds and the test has not set: a shared object, a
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

		static void RegisterStageSelectPrefabs()
		{
		}

		// StageSelect: the stage map, stage info, character select, the shops, help, language and menu bar panels.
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
			Set(scene, "pause_background_", Go("PauseBG", root.transform, typeof(Image)).transform);

			// Stage map: the page prefab with its icon prefab (a button), the player's icon, the area leader.
			var ui = Add<StageSelectUI>("StageSelectUI", root.transform, typeof(Animator));
			var page = Add<StageIconPage>("IconPage", prefabs);
			var icon = Add<StageIcon>("Icon", prefabs, typeof(Button), typeof(Animator));
			Set(icon, "button_", icon.GetComponent<Button>());
			Set(page, "IconPrefab", icon.gameObject);
			Set(page, "IconCenterNode", Go("Center", page.transform).transform);
			Set(ui, "icon_page_prefab_", page.transform);
			var user = Add<FacebookIcon>("UserIcon", prefabs, typeof(Image), typeof(Animator));
			Go("Name", user.transform, typeof(Text));
			Set(ui, "user_icon_prefab_", user);
			Set(ui, "arearanking_", Add<UiBehaviour>("AreaRanking", ui.transform, typeof(Animator), typeof(FacebookIcon)));
			Set(scene, "stage_select_ui_", ui);

			// Stage info: boost items (node: toggle > background > checkmark, price icon, price), high scores.
			var info = Add<StageInfo>("StageInfo", root.transform);
			var boost = Add<BoostItem>("BoostItem", info.transform);
			var node = Go("BoostNode", prefabs, typeof(Animator));
			Go("Checkmark", Go("Background", Go("Toggle", node.transform, typeof(Toggle)).transform, typeof(Image)).transform, typeof(Image));
			Go("PriceIcon", node.transform, typeof(Image));
			Go("Price", node.transform, typeof(NumberText));
			Set(boost, "BoostItemNodePrefab", node.transform);
			Set(info, "boost_item_", boost);
			var scores = Add<HiScoreFrame>("HiScoreFrame", info.transform);
			Set(scores, "node_prefab_", Add<HighScoreUI>("HighScoreNode", prefabs, typeof(FacebookIcon)));
			Set(info, "hi_score_frame_", scores);
			Set(scene, "stage_info_ui_", info);

			// Character select's icon prefab (picture, background), the price dialog, the diamond shop's pack node
			// prefab, the help menu's button prefab, the language panel's caption.
			var chara = Add<CharaSelectUI>("CharaSelectUI", root.transform);
			var chara_icon = Add<CharaSelectIcon>("CharaIcon", prefabs, typeof(Image), typeof(Animator));
			Go("BG", chara_icon.transform, typeof(Image));
			Set(chara, "chara_icon_prefab_", chara_icon.transform);
			Set(chara, "random_icon_", Go("Random", chara.transform, typeof(CharaSelectIcon), typeof(Image), typeof(Animator)).transform);
			Set(scene, "chara_select_ui_", chara);
			Set(scene, "confrimation_chara_diamond_buy_ui_", Add<ConfrimationUI>("PriceDialog", root.transform, typeof(PricedUI)));
			var shop = Add<DiamondShopUI>("DiamondShopUI", root.transform);
			Set(shop, "shop_list_node_prefab_", Add<ShopItemNode>("ShopItemNode", prefabs).transform);
			Set(scene, "diamond_shop_ui_", shop);
			var help = Add<TutorialMenuUI>("TutorialMenuUI", root.transform);
			Set(help, "tutorial_button_prefab_", Go("HelpButton", prefabs, typeof(Button)));
			Go("Label", Field<GameObject>(help, "tutorial_button_prefab_").transform, typeof(LabeledText));
			Set(scene, "tutorial_menu_ui_", help);
			var language = Add<LanguageUI>("LanguageUI", root.transform);
			Set(language, "caption_text_", Add<LabeledText>("Caption", language.transform));
			Set(Field<LabeledText>(language, "caption_text_"), "label_", "MSG_UI_BOOSTITEM_00");
			Set(scene, "language_ui_", language);
			foreach(var c in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				Fill(c, prefabs);
			}

			// Input on; the unlock's friend button label; each character price and lock number on its button; the
			// slider's and the menu bar toggles' listeners.
			Field<RectTransform>(scene, "unselectable_").gameObject.SetActive(false);
			Go("Label", Field<Button>(Field<StageUnlockUI>(scene, "stage_unlock_ui_"), "unlock_friend_btn_").transform, typeof(LabeledText));
			foreach(var pair in new[] { "coin_lock_number_>coin_lock_button_", "coin_lock_image_>coin_lock_button_", "coin_price_>coin_buy_button_",
				"price_icon_coin_>coin_buy_button_", "diamond_price_>diamond_buy_button_", "price_icon_diamond_>diamond_buy_button_",
				"diamond_price_create_>chara_create_buy_button_", "price_icon_diamond_create_>chara_create_buy_button_" })
			{
				var names = pair.Split('>');
				Field<Component>(chara, names[0]).transform.SetParent(Field<Component>(chara, names[1]).transform, false);
			}
			Field<Slider>(ui, "slider_").onValueChanged.AddListener(v => ui.OnChangeValueScrollBar());
			var menubar = Field<MenuBarUI>(scene, "menubar_ui_");
			Field<Toggle>(menubar, "toggle_bgm_").onValueChanged.AddListener(menubar.ToggleBGM);
			Field<Toggle>(menubar, "toggle_se_").onValueChanged.AddListener(menubar.ToggleSE);
		}
	}
}
