/*
 * Builds the CharacterCreate scene at runtime and registers the models and UI prefab set it loads.
 * BuildCharaCreate makes the state machine first, moves its child screens under the canvas, then
 * finds each screen by its state's name and wires buttons to the scene controller, the state
 * machines and the UI scripts. Private fields are filled by name through Set.
 * RegisterCharaCreatePrefabs reads part counts and part tables from binary text assets and
 * registers one object per part under its resource path. It also fills chara_create_ui_, which
 * BuildCharaCreate hands to the scene, so that field is still null unless registration ran first.
 */
using System;
using System.Linq;
using app;
using app.create;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using R = app.CharaCreatePartsRegion;
using St = app.EnumCharacterCreateStateMachine;

namespace host
{
	public static partial class Scenes
	{
		// The scene's UI prefab set (the icons the panels clone, the viewer's sprites).
		static CharaCreateUIPrefabs chara_create_ui_;

		// CharacterCreate: first its state machine (its Awake runs before the scene controller's, which initializes
		// it), then the scene controller with the canvas (a screen a state of the machine, the tutorial's place),
		// the model view and the UI manager.
		static void BuildCharaCreate()
		{
			// The machine's object is built before the scene root so that its Awake runs before
			// the scene controller's.
			var machine_obj = new GameObject("CharacterCreateStateMachine");
			// The loop below moves every child of this object onto the canvas, and the screens are
			// later found by state name, so each state's screen must be a child named after that
			// state.
			AddStateMachine(machine_obj, typeof(St));
			// setup_state_ is the state the machine starts in, here the main CharaCreate screen.
			var machine = Set(machine_obj.AddComponent<CharacterCreateStateMachineBase>(), "setup_state_", St.CharaCreate);

			var root = new GameObject(SceneTags.CharacterCreate.ToString());
			root.AddComponent<app.Scene>().tag_ = SceneTags.CharacterCreate;
			var scene = root.AddComponent<CharaCreateScene>();
			var prefabs = Child(root.transform, "Prefabs").transform;
			// The holder is inactive, so objects placed under it, such as the diamond shop's row
			// template, are inactive in the hierarchy and their scripts do not wake.
			prefabs.gameObject.SetActive(false);
			var canvas = Go("Canvas", root.transform);
			var screens = canvas.transform;
			// Each pass takes child 0 because SetParent removes it from machine_obj, which shrinks
			// childCount until the loop ends. Passing false keeps each screen's local layout
			// rather than its world position.
			while(machine_obj.transform.childCount > 0)
			{
				machine_obj.transform.GetChild(0).SetParent(screens, false);
			}
			// The tutorial root starts closed.
			var tutorial = Go("TutorialRoot", screens);
			tutorial.SetActive(false);
			var model_view = Set(Child(root.transform, "ModelView").AddComponent<CharaCreateModelView>(),
				"target_camera_", Child(root.transform, "Camera").AddComponent<Camera>());

			// The main screen: the colour viewer and mirror button, the part tabs with their panels, the adjust
			// controls, motion, shop, name and exit buttons.
			var main = screens.Find(St.CharaCreate.ToString());
			var ui_main = Add<UICharaCreateMain>("UIMain", main);
			// The reverse button's object also gets a RectTransform, and that component is what
			// fills reverse_button_.
			Set(ui_main, "cursor_image_", Add<Image>("Cursor", ui_main.transform).transform, "chara_viewer", Go("ColorViewer", ui_main.transform).transform,
				"reverse_button_", Button(ui_main.transform, "ReverseButton", scene.PartsReverse).gameObject.AddComponent<RectTransform>());
			var tabs = Go("Tabs", main);
			var frame_obj = Child(main, "PartsFrame");
			AddStateMachine(frame_obj, typeof(EnumCharacterCreatePartsFrameStateMachine));
			var frame = Set(frame_obj.AddComponent<CharacterCreatePartsFrameStateMachineBase>(), "auto_initialize_", true,
				"setup_state_", EnumCharacterCreatePartsFrameStateMachine.Body);
			// Max is the enum's end marker, not a tab, so it gets no button or panel.
			foreach(var tab in Enum.GetValues(typeof(CharaCreatePartsTabs)).Cast<CharaCreatePartsTabs>().Where(t => t != CharaCreatePartsTabs.Max))
			{
				// Underscores are dropped, so a tab named Foo_Bar gives a button "FooBarTab", a
				// panel "FooBar" and the handler "ChangeStateFooBarOverWrite".
				string name = tab.ToString().Replace("_", "");
				// The handler is bound by method name on the frame machine, and CreateDelegate
				// throws if the frame has no such method.
				Button(tabs.transform, name + "Tab", (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), frame, "ChangeState" + name + "OverWrite"));
				// The panel is the frame's child of the same name, so each frame state's child
				// doubles as that tab's panel.
				var panel = frame_obj.transform.Find(name).gameObject.AddComponent<UICharaCreatePartsSelectPanel>();
				// Each panel learns its tab, the part region the tab maps to, and an Icons node to
				// hold its part icons.
				Set(panel, "region_", CharaCreatePartsParam.GetTabsToRegion(tab), "tab_", tab, "parts_parent_node_", Go("Icons", panel.transform).transform);
			}
			var control_obj = Child(main, "PartsSelectController");
			AddStateMachine(control_obj, typeof(EnumCharacterCreatePartsSelectController));
			var control = Set(control_obj.AddComponent<CharacterCreatePartsSelectControllerBase>(), "auto_initialize_", true,
				"setup_state_", EnumCharacterCreatePartsSelectController.Default);
			// Adjust switches the controller to its PartsController state, and Done, below,
			// switches it back to Default.
			Button(control_obj.transform.Find("Default"), "AdjustButton", control.ChangeStatePartsControllerOverWrite);
			var adjust = control_obj.transform.Find("PartsController");
			Button(adjust, "MoveUpButton", scene.PartsUpMoveIndex);
			Button(adjust, "MoveDownButton", scene.PartsDownMoveIndex);
			Button(adjust, "MoveLeftButton", scene.PartsLeftMoveIndex);
			Button(adjust, "MoveRightButton", scene.PartsRightMoveIndex);
			Button(adjust, "ScaleUpButton", scene.PartsUpScaleIndex);
			Button(adjust, "ScaleDownButton", scene.PartsDownScaleIndex);
			Button(adjust, "RotateLeftButton", scene.PartsLeftRotationIndex);
			Button(adjust, "RotateRightButton", scene.PartsRightRotationIndex);
			Button(adjust, "ResetButton", scene.PartsResetIndex);
			Button(adjust, "DoneButton", control.ChangeStateDefaultOverWrite);
			Button(main, "MotionButton", scene.PartsChangeMotion);
			var motion_speed = Button(main, "MotionSpeedButton", scene.ChangeMotSpeed);
			// Shop runs two handlers: the scene's page change to the shop, then the machine's
			// PartsShopStack change. Back on the shop screen undoes both, with the page change off
			// and a pop.
			Button(main, "ShopButton", () => scene.ChangePartsShopPage(true)).onClick.AddPersistentListener(machine.ChangeStatePartsShopStack);
			Button(main, "NextButton", scene.ChangeInputNameState);
			Button(main, "ExitButton", scene.ExitCharacterCreate);

			// The name screen (the name and its buttons), the name select (script, initial and name cells), the end.
			var name_input = screens.Find(St.NameInput.ToString());
			Set(name_input.gameObject.AddComponent<UICharaCreateNameInput>(), "name_text_", Add<Text>("Name", name_input));
			Button(name_input, "NameSelectButton", machine.ChangeStateNameSelectStack);
			Button(name_input, "CompleteButton", machine.ChangeStateCompleteOverWrite);
			Button(name_input, "BackButton", machine.ChangeStateCharaCreateOverWrite);
			var names = screens.Find(St.NameSelect.ToString());
			// The language row gets one cell per NameLanguage value below Max. The word and name
			// rows start with no cells.
			var name_select = Set(names.gameObject.AddComponent<UICharaCreateNameSelect>(), "language_tab_", Cells(names, "Language", (int)CharaCreateParams.NameLanguage.Max),
				"word_tab_", Cells(names, "Word", 0), "name_tab_", Cells(names, "Name", 0), "selected_name_ui_", Add<Text>("Selected", names),
				"word_tab_scroll_", Add<Scrollbar>("WordScroll", names), "name_tab_scroll_", Add<Scrollbar>("NameScroll", names));
			Button(names, "OKButton", name_select.OKButtonPressed);
			Button(names, "BackButton", machine.ChangeStatePop);
			// OK on the end screen calls ExitDecideEvent with null.
			Button(screens.Find(St.Complete.ToString()), "OKButton", () => scene.ExitDecideEvent(null));

			// The parts shop: the picked part's prices and buy buttons, the timed and the day's lists.
			var shop_screen = screens.Find(St.PartsShop.ToString());
			var shop = shop_screen.gameObject.AddComponent<UICharaCreatePartsShop>();
			var shop_buttons = Go("Buttons", shop_screen);
			Set(shop, "parts_icon_", Add<Image>("Icon", shop_screen), "vanish_text_", Add<Text>("Vanish", shop_screen),
				"vanish_timer_text_", Add<Text>("VanishTimer", shop_screen), "price_diamond_text_", Add<NumberText>("DiamondPrice", shop_screen),
				"price_coin_text_", Add<NumberText>("CoinPrice", shop_screen), "shop_buttons_", shop_buttons.transform,
				"buy_coin_button_", Button(shop_buttons.transform, "BuyCoinButton", shop.PressBuySelectedItem_Coin));
			Button(shop_buttons.transform, "BuyDiamondButton", shop.PressBuySelectedItem_Diamond);
			ShopTab(shop_screen, "TimedTab", Add<Text>("RescueText", shop_screen).transform);
			ShopTab(shop_screen, "DailyTab", null);
			// The back button mirrors the shop button: it turns the shop page off, then pops the
			// machine's state.
			Button(shop_screen, "BackButton", () => scene.ChangePartsShopPage(false)).onClick.AddPersistentListener(machine.ChangeStatePop);

			// The colour-buy dialog (a screen the state machine opens and closes as a whole), the bought screen and
			// the diamond shop.
			var color_screen = screens.Find(St.BuyColorConfirm.ToString());
			// The dialog's screen gets only a UiBehaviour, because the state machine opens and
			// closes it as a whole.
			color_screen.gameObject.AddComponent<UiBehaviour>();
			var dialog = Go("Dialog", color_screen);
			var confirm = dialog.AddComponent<ConfrimationUI>();
			var color_buy = dialog.AddComponent<SelectPricedUI>();
			// The price labels are the enum members' names as strings.
			Set(color_buy, "icon_", Add<Image>("Icon", dialog.transform), "price_button_coin_", Button(dialog.transform, "CoinButton", color_buy.ComputePriceCoin),
				"price_number_coin_", Add<NumberText>("CoinPrice", dialog.transform), "price_number_diamond_", Add<NumberText>("DiamondPrice", dialog.transform),
				"price_label_coin_", PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM.ToString(),
				"price_label_diamond_", PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM_DIA.ToString());
			Button(dialog.transform, "DiamondButton", color_buy.ComputePriceDiamond);
			Button(dialog.transform, "CancelButton", confirm.OnCancel);
			var bought = screens.Find(St.BuyEvent.ToString());
			var buy_event = Set(bought.gameObject.AddComponent<UICharaCreateBuyEvent>(), "base_image_", Add<Image>("Image", bought));
			Button(bought, "OKButton", machine.ChangeStatePop2);
			// The diamond shop panel's row template goes under the inactive Prefabs holder.
			DiamondShop(screens.Find(St.DiamondShop.ToString()), prefabs);
			Button(screens.Find(St.DiamondShop.ToString()), "BackButton", machine.ChangeStatePop);

			// The UI manager receives the pieces built above; change_motion_ is the motion speed
			// button's Image.
			var manager = Set(Child(root.transform, "UIManager").AddComponent<UIManager>(), "ui_main_", ui_main, "canvas_main_", canvas.transform,
				"tutorial_root_", tutorial.transform, "parts_tab_root_", tabs.transform, "parts_shop_", shop, "buy_color_confirm_ui_", color_buy,
				"buy_event_ui_", buy_event, "change_motion_", motion_speed.GetComponent<Image>());
			// The same machine fills both state_machine_ and main_state_machine_.
			Set(scene, "state_machine_", machine, "main_state_machine_", machine, "model_view_", model_view, "ui_prefabs_", chara_create_ui_, "ui_mng_", manager);
		}

		// A shop list (the timed one has its rescue text, the day's none): its items, the sold-out text.
		static void ShopTab(Transform parent, string name, Transform rescue_text)
		{
			// The rescue text is built by the caller under the shop screen, not the tab. The day's
			// list passes null.
			var tab = Add<UICharaCreatePartsShopTab>(name, parent);
			Set(tab, "items_parent_", Go("Items", tab.transform).transform, "item_soldout_", Add<Text>("SoldOut", tab.transform).transform, "rescue_text_", rescue_text);
		}

		// A row of cells cloned from its cell (a button with its label), as UICellItems makes them.
		static UICellItems Cells(Transform parent, string name, int count)
		{
			// The cell is a child template with an Image, a Button and a Label, and UICellItems
			// clones it under Content. ITEM_COUNT is the number of cells, which is 0 for rows that
			// start empty.
			var cells = Add<UICellItems>(name, parent);
			var cell = Go("Cell", cells.transform, typeof(Image), typeof(Button));
			Add<Text>("Label", cell.transform);
			Set(cells, "cell_prefab_", cell.transform, "content_", Go("Content", cells.transform).transform);
			cells.ITEM_COUNT = count;
			return cells;
		}

		// The diamond shop panel: its window with the pack list (a row prefab: count, price, buy button, bonus), the
		// closed message and the two notes.
		static void DiamondShop(Transform panel, Transform prefabs)
		{
			var shop = panel.gameObject.AddComponent<DiamondShopUI>();
			var node = Add<ShopItemNode>("ShopItemNode", prefabs);
			Set(node, "item_num_", Add<NumberText>("Num", node.transform), "price_", Add<Text>("Price", node.transform),
				"button_buy_", Button(node.transform, "BuyButton", node.Buy), "bonus_text_", Add<Text>("BonusText", node.transform),
				"bonus_number_", Add<NumberText>("Bonus", node.transform));
			var window = Go("Window", panel);
			Set(shop, "shop_list_node_prefab_", node.transform, "shop_list_node_parent_", Go("List", window.transform).transform, "base_window_", window.transform,
				"closed_message_", Add<Text>("Closed", panel).transform, "text_low01_", Button(window.transform, "Low01", null),
				"text_low02_", Button(window.transform, "Low02", null));
		}

		// The character models as the asset folders hold them: the model base, every part the part tables list (a
		// mesh with a colour-lookup texture first, the table's colour count and parent node; a body with its part
		// nodes, its motions, shade and rescue motion), the heads, the dummy heads, the trail, the capture rig;
		// and the scene's UI prefab set.
		static void RegisterCharaCreatePrefabs()
		{
			// The model base carries an Animator.
			Resources.Register("char/create/common/body_base", Model("body_base", prefabs_, typeof(Animator)));
			foreach(var name in new[] { "char_create_head", "char_create_head_hair_parts" })
			{
				Resources.Register("char/create/common/" + name, Model(name, prefabs_));
			}
			// PartsCount holds one 32-bit count per region and then the head count, so the head
			// count is read at byte offset R.Max × 4, just past the region counts.
			var counts = Resources.Load<TextAsset>("Params/CharaCreate/PartsCount").bytes;
			for(int i = 0; i < BitConverter.ToInt32(counts, (int)R.Max * 4); ++i)
			{
				// D4 pads the index, so the heads register as head_0000, head_0001 and so on.
				var head = Model("head_" + i.ToString("D4"), prefabs_, typeof(CharaCreatePartsHead));
				Model("mesh", head.transform, typeof(MeshRenderer));
				Resources.Register("char/create/common/head/" + head.name, head);
			}
			for(var region = R.Body; region < R.Max; ++region)
			{
				var table = Resources.Load<TextAsset>("Params/CharaCreate/Parts_" + region.ToString().ToLower()).bytes;
				// The table opens with a 32-bit part count, and its records start at byte 4. Each
				// record has a parent-node byte, a colour-count byte and a length byte n, then n
				// bytes skipped here. The next record starts at at + 3 + n, so a record at 4 with
				// n = 2 puts the next one at 9.
				for(int i = 0, at = 4; i < BitConverter.ToInt32(table, 0); ++i, at += 3 + table[at + 2])
				{
					string name = region + "_" + i.ToString("D4");
					var part = Model(name, prefabs_);
					// The mesh gets a material whose main texture is a 2×2 texture, so the part
					// has a colour-lookup texture to work on.
					Model("mesh", part.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material { mainTexture = new Texture2D(2, 2) };
					var property = part.AddComponent<CharaCreateParts>().Property;
					property.parent_node_ = (CharaCreatePartsParentNodes)table[at];
					property.enable_reverse_ = true;
					// One variation per colour in the table, each holding a single colour whose
					// red is c/8. For example, c = 4 gives (0.5, 0.5, 1, 1).
					property.color_variation_ = Enumerable.Range(0, table[at + 1])
						.Select(c => new CharaCreatePartsProperty.ColorVariations { colors = new[] { new Color(c / 8f, 0.5f, 1f, 1f) } }).ToArray();
					string path = "char/create/" + region + "/" + name;
					if(region == R.Body)
					{
						// A body holds origin/body/parts_body and origin/head/parts_head, and
						// body_type_ is the part's index cast to BodyType.
						var origin = Model("origin", part.transform);
						Model("parts_body", Model("body", origin.transform).transform);
						Model("parts_head", Model("head", origin.transform).transform);
						Set(part.AddComponent<CharaCreatePartsBody>(), "origin_node_", origin, "body_type_", (CharaCreatePartsParam.BodyType)i);
						// A body's path repeats its name, for example
						// char/create/Body/Body_0000/Body_0000, while other parts stop at
						// char/create/<region>/<name>.
						path += "/" + name;
						string lower = name.ToLower();
						// Each body gets a motion controller, a shade and a rescue motion under
						// its lower-cased name, for example
						// char/create/body/body_0000/body_0000_characreate.
						Resources.Register("char/create/body/" + lower + "/" + lower + "_characreate", new AnimatorControllerStandIn(lower)
							.AddState("Stand1", "Stand1Trigger").AddState("Move", "MoveTrigger").AddState("BonusResult", "BonusResultTrigger"));
						Resources.Register("char/create/body/" + lower + "/shade", Model("shade", prefabs_));
						Resources.Register("Rescue/puck/puck_create/" + lower + "/" + lower, new AnimatorControllerStandIn(lower).AddState("anim", null));
					}
					Resources.Register(path, part);
				}
			}
			var trail = Model("Trail", prefabs_, typeof(TrailRenderer));
			// The trail is given its own material.
			trail.GetComponent<TrailRenderer>().material = new Material();
			Resources.Register("char/puck/puck_create/Trail", trail);
			var capture = Model("ModelCapturePreset", prefabs_, typeof(ModelCaptureProoperty)).GetComponent<ModelCaptureProoperty>();
			// The capture rig holds a camera, a model parent and a billboard background, and the
			// billboard turns toward the rig's own camera.
			capture.capture_camera_ = Model("camera", capture.transform, typeof(Camera)).GetComponent<Camera>();
			capture.model_parent_ = Model("model", capture.transform).transform;
			capture.bill_board_background_ = Model("background", capture.transform, typeof(CameraBillboard)).GetComponent<CameraBillboard>();
			capture.bill_board_background_.Camera = capture.capture_camera_;
			Resources.Register("Enviroment/ModelCapturePreset", capture.gameObject);

			// One 8×8 sprite serves every sprite field below: one copy per part region, plus the
			// viewer's open and closed sprites and the motion play and stop sprites.
			var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
			chara_create_ui_ = ScriptableObject.CreateInstance<CharaCreateUIPrefabs>();
			// The icon templates sit under the prefab holder, ready for the panels and the viewer
			// to clone.
			chara_create_ui_.PartsSelectIconBase = Go("PartsSelectIcon", prefabs_, typeof(Image), typeof(Button));
			chara_create_ui_.PartsSelectIconClose = Go("PartsSelectIconClose", prefabs_, typeof(Image));
			chara_create_ui_.CharaViewerColorIcon = Go("ColorIcon", prefabs_, typeof(Image), typeof(Button));
			chara_create_ui_.NewIcon = Go("NewIcon", prefabs_, typeof(Image));
			chara_create_ui_.PartsRegionSprites = Enumerable.Repeat(sprite, (int)R.Max).ToArray();
			chara_create_ui_.ColorViewerOpened = chara_create_ui_.ColorViewerClosed = chara_create_ui_.ModelMotionPlay = chara_create_ui_.ModelMotionStop = sprite;
		}

		// A 3D object (a plain Transform) under the parent, with these components.
		static GameObject Model(string name, Transform parent, params Type[] types)
		{
			// With no types given, the object has only its Transform.
			var go = new GameObject(name, types);
			// Passing false keeps the new object's local position, rotation and scale at their
			// defaults under the parent.
			go.transform.SetParent(parent, false);
			return go;
		}
	}
}
