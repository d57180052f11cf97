using app;
using app.debug;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace host
{
	public static partial class Scenes
	{
		// The debug overlay's scene. No code loads it: it is opened on its own, as in the editor
		// (SceneManager.LoadScene(DEBUG_MENU, LoadSceneMode.Additive)), and loads Setup when the game is not up.
		public const string DEBUG_MENU = "DebugMenu";

		// The asset upload tool's scene, an editor tool that no code loads: opened on its own as the editor runs it,
		// its Start uploads the packs under ./AssetBundles to the server.
		public const string ASSET_UPLOAD = "AssetUpload";

		// DebugMenu: the overlay (kept across scene loads) with a panel a scene tag, closed until three fingers open
		// the current scene's: the title's build number and hide button, the download's skip, character create's
		// part flag buttons, the main game's info, cheats, time limit slider and spawn toggles.
		static void BuildDebugMenu()
		{
			var root = new GameObject(DEBUG_MENU);
			var panels = new GameObject[(int)SceneTags.Max];
			for(int i = 0; i < panels.Length; ++i)
			{
				panels[i] = Go(((SceneTags)i).ToString(), root.transform);
				panels[i].SetActive(false);
			}
			Set(root.AddComponent<DebugMenuScene>(), "scene_base_objs_", panels);

			var title = panels[(int)SceneTags.Title].AddComponent<DebugTitle>();
			var ui_base = Go("UIBase", title.transform);
			Set(title, "ui_base_", ui_base, "build_no_text_", Add<Text>("BuildNo", ui_base.transform));
			Button(ui_base.transform, "HideButton", () => title.ChangeCanvasEnable(false));

			var download = panels[(int)SceneTags.AssetDownload].AddComponent<DebugAssetDownload>();
			Button(download.transform, "TitleButton", download.ChangeSceneTitle);

			var chara = panels[(int)SceneTags.CharacterCreate].AddComponent<DebugCharaCreate>();
			Set(chara, "drop_down_ui_", Add<Dropdown>("Dropdown", chara.transform));
			Buttons(chara.transform, chara.OpenCharaCreatePartsAll, chara.BuyCharaCreatePartsAll, chara.CloseCharaCreatePartsAll, chara.OpenPartsRandom,
				chara.OpenPartsRandomLeft30Seconds, chara.BuyPartsRandom, chara.ClosePartsRandom, chara.SavePresetData, chara.LoadPresetData);

			BuildDebugMainGame(panels[(int)SceneTags.MainGame]);
		}

		// The main game's panel: the info window (its text), the menu button and the input menu it opens and closes:
		// the cheat buttons, the time limit (a slider and its set button) and a force / not-force toggle pair a
		// gimmick type.
		static void BuildDebugMainGame(GameObject panel)
		{
			panel.AddComponent<Image>();
			var info = Set(panel.AddComponent<DebugMainGameInfo>(), "draw_text_", Add<Text>("Info", panel.transform));
			var menu = Go("InputMenu", panel.transform);
			var game = Set(panel.AddComponent<DebugMainGame>(), "info_", info, "input_menu_", menu);
			Button(panel.transform, "MenuButton", game.ToggleMenu);
			Buttons(menu.transform, game.Restart, game.Clear, game.StartFever, game.Result);

			var time = Add<DebugMainGameTimeLimitSlider>("TimeLimit", menu.transform);
			var slider = Add<Slider>("Slider", time.transform);
			slider.maxValue = 300;
			slider.onValueChanged.AddPersistentListener(v => time.ChangeValue());
			Set(time, "slider_", slider, "num_text_", Add<Text>("Num", time.transform));
			Button(time.transform, "SetButton", time.PressButton);
			foreach(var type in new[] { DebugMainGameToggleGroup.Type.Pig, DebugMainGameToggleGroup.Type.Coin, DebugMainGameToggleGroup.Type.FeverFruits })
			{
				var group = Add<DebugMainGameToggleGroup>(type.ToString(), menu.transform);
				var force = Add<Toggle>("Force", group.transform);
				var not_force = Add<Toggle>("NotForce", group.transform);
				force.onValueChanged.AddPersistentListener(on => group.GroupToggleChanged());
				not_force.onValueChanged.AddPersistentListener(on => group.GroupToggleChanged());
				Set(group, "toggle_force_", force, "toggle_not_force_", not_force, "type", type);
			}
		}

		// A button a handler, named after it.
		static void Buttons(Transform parent, params UnityAction[] clicks)
		{
			foreach(var click in clicks)
			{
				Button(parent, click.Method.Name, click);
			}
		}
	}
}
