using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using app;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Sound (J39) and effects (J40) over the game's set-up ("Setup" of host/): SoundManager and EffectManager
	// live beside GameManager, which drives SoundManager.Update once a frame.
	public class SoundEffectTests : IDisposable
	{
		readonly List<string> log_ = new List<string>();

		public SoundEffectTests()
		{
			Clean();
			Application.logMessageReceived += OnLog;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			Clean();
		}

		void OnLog(string text, string stack, LogType type)
		{
			log_.Add(type + ": " + text);
		}

		// J39: the story plays its BGM by tag and the title its own, each at the table's volume; a requested
		// BGM fades the current one out over the frames asked and then starts; pause and resume; an SE from an
		// animation event plays at its volume until the clip ends.
		[Fact]
		public void BgmAndSePlayByTagAtTableVolumeWithFadeAndPause()
		{
			Table("M01_TITLE,BGM,0.5", "M05_FEVER,BGM,0.8", "SE_UI_TAP,SE,0.6");
			var demo = Clip("Sounds/BGM/M06_DEMO", 100);
			var title = Clip("Sounds/BGM/M01_TITLE", 100);
			var fever = Clip("Sounds/BGM/M05_FEVER", 100);
			var tap = Clip("Sounds/SE/SE_UI_TAP", 0.5f);
			host.Scenes.LoadSetup();
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Story, 30));
			Assert.Same(demo, Bgm.clip);
			Assert.True(Bgm.isPlaying);
			Assert.Equal(1.0f, Bgm.volume);

			Engine.Run(() => GameManager.ChangeScene(SceneTags.Title));
			Assert.True(host.Scenes.RunUntilScene(SceneTags.Title, 120));
			Assert.Same(title, Bgm.clip);
			Assert.True(Bgm.isPlaying);
			Assert.Equal(0.5f, Bgm.volume);

			SoundManager.RequestBGM(BGMDef.Tag.M05_FEVER, 10);
			Engine.RunFrames(5);
			Assert.Same(title, Bgm.clip);
			Assert.Equal(0.25f, Bgm.volume, 3);
			Engine.RunFrames(5);
			Assert.Same(fever, Bgm.clip);
			Assert.True(Bgm.isPlaying);
			Assert.Equal(0.8f, Bgm.volume);

			SoundManager.PauseBGM();
			Engine.RunFrames(2);
			Assert.False(Bgm.isPlaying);
			Assert.Equal(0f, Bgm.volume);
			SoundManager.UnPauseBGM();
			Assert.True(Bgm.isPlaying);
			Assert.Equal(0.8f, Bgm.volume);

			var spawner = new GameObject("Chara").AddComponent<efc_effectSpawner_cs>();
			spawner.PlaySE(SEDef.Tag.SE_UI_TAP);
			var se = Sources().Single(s => s.isPlaying);
			Assert.Equal(0.6f, se.volume);
			Assert.True(SoundManager.IsPlayingSE(SEDef.Tag.SE_UI_TAP));
			Engine.RunFrames(31);
			Assert.False(se.isPlaying);
			Assert.False(SoundManager.IsPlayingSE(SEDef.Tag.SE_UI_TAP));
		}

		// J39 mute: the saved mute flags apply at start; the save mute and the pause mute are separate bits,
		// so either one keeps the sound silent; a fade or a new BGM under mute stays silent; unmuting gives the
		// table's volume back; the SE pool follows the SE mute, and the pause mute only silences looping SEs.
		[Fact]
		public void MuteFlagsFromSaveAndPauseKeepSoundSilentUntilBothClear()
		{
			Table("M01_TITLE,BGM,0.5", "M06_DEMO,BGM,0.7", "SE_UI_TAP,SE,0.6", "SE_PIGBANK_LP,SE,0.9");
			Clip("Sounds/BGM/M06_DEMO", 100);
			Clip("Sounds/BGM/M01_TITLE", 100);
			Clip("Sounds/SE/SE_UI_TAP", 1);
			Clip("Sounds/SE/SE_PIGBANK_LP", 1);
			Boot();
			SaveDataManager.PlayData.AddFlag(PlayDataParam.Flags.MUTE_BGM | PlayDataParam.Flags.MUTE_SE);
			Assert.True(SaveDataManager.Save());
			Engine.Reset();
			Boot();
			Assert.True(SoundManager.isSaveMuteBgm && SoundManager.isSaveMuteSE);
			Assert.Equal(0f, Bgm.volume);
			Assert.True(Bgm.isPlaying);
			Assert.Equal(0f, SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP).audio_source_.volume);

			SoundManager.PauseBGM();
			SoundManager.SetMuteBgm(SoundManager.MuteFlags.SaveMute, false);
			Assert.True(SoundManager.isMuteBgm);
			Assert.Equal(0f, Bgm.volume);
			SoundManager.SetMuteBgm(SoundManager.MuteFlags.SaveMute, true);
			SoundManager.UnPauseBGM();
			Assert.True(Bgm.isPlaying);
			Assert.Equal(0f, Bgm.volume);

			SoundManager.RequestBGM(BGMDef.Tag.M01_TITLE, 4);
			Engine.RunFrames(2);
			Assert.Equal(0f, Bgm.volume);
			Engine.RunFrames(3);
			Assert.Equal("M01_TITLE", Bgm.clip.name);
			Assert.Equal(0f, Bgm.volume);
			SoundManager.SetMuteBgm(SoundManager.MuteFlags.SaveMute, false);
			Assert.Equal(0.5f, Bgm.volume);

			SoundManager.SetMuteSE(SoundManager.MuteFlags.SaveMute, false);
			var loop = SoundManager.PlaySE(SEDef.Tag.SE_PIGBANK_LP, true);
			var once = SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP);
			Assert.Equal(0.9f, loop.audio_source_.volume);
			Assert.Equal(0.6f, once.audio_source_.volume);
			SoundManager.PauseEnable(true);
			Assert.Equal(0f, loop.audio_source_.volume);
			Assert.Equal(0.6f, once.audio_source_.volume);
			SoundManager.PauseEnable(false);
			Assert.Equal(0.9f, loop.audio_source_.volume);
			SoundManager.SetMuteSE(SoundManager.MuteFlags.SaveMute, true);
			Assert.Equal(0f, loop.audio_source_.volume);
			Assert.Equal(0f, once.audio_source_.volume);
		}

		// J39 SE pool: the same SE twice in one frame plays once; at most SE_MAX sounds at once (a looping one
		// holds its slot until stopped); in a group the higher priority (lower number) stops the lower, and a
		// lower one is refused while a higher one plays; a slot frees when its clip ends.
		[Fact]
		public void SePoolRefusesDuplicatesAndOverflowAndKeepsGroupPriority()
		{
			Table("SE_BOMB,SE,1.0,1.0,10,3,x,x", "SE_SMASH,SE,1.0,1.0,5,3,x,x", "SE_POW,SE,1.0,1.0,20,3,x,x");
			var tags = new[] { SEDef.Tag.SE_UI_TAP, SEDef.Tag.SE_JUMP, SEDef.Tag.SE_LOST, SEDef.Tag.SE_FLICK1,
				SEDef.Tag.SE_CLAW1, SEDef.Tag.SE_CLAW2, SEDef.Tag.SE_POWERUP, SEDef.Tag.SE_PIGBANK_LP, SEDef.Tag.SE_RESTART };
			foreach(var tag in tags.Concat(new[] { SEDef.Tag.SE_BOMB, SEDef.Tag.SE_SMASH, SEDef.Tag.SE_POW }))
			{
				Clip("Sounds/SE/" + tag, 1);
			}
			Boot();

			Assert.NotNull(SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP));
			Assert.Null(SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP));
			Engine.RunFrame();
			Assert.NotNull(SoundManager.PlaySE(SEDef.Tag.SE_UI_TAP));
			Engine.RunFrames(61);
			Assert.False(SoundManager.IsPlayingSE(SEDef.Tag.SE_UI_TAP));

			var loop = SoundManager.PlaySE(SEDef.Tag.SE_PIGBANK_LP, true);
			for(int i = 0; i < SoundManager.SE_MAX - 1; ++i)
			{
				Assert.NotNull(SoundManager.PlaySE(tags[i]));
			}
			Assert.Null(SoundManager.PlaySE(SEDef.Tag.SE_RESTART));
			Engine.RunFrames(61);
			Assert.True(SoundManager.IsPlayingSE(SEDef.Tag.SE_PIGBANK_LP));
			Assert.False(SoundManager.IsPlayingSE(SEDef.Tag.SE_UI_TAP));
			SoundManager.StopSE(loop);
			Assert.False(SoundManager.IsPlayingSE(SEDef.Tag.SE_PIGBANK_LP));

			var bomb = SoundManager.PlaySE(SEDef.Tag.SE_BOMB);
			Engine.RunFrame();
			Assert.Null(SoundManager.PlaySE(SEDef.Tag.SE_POW));
			var smash = SoundManager.PlaySE(SEDef.Tag.SE_SMASH);
			Assert.Same(bomb, smash);
			Assert.False(SoundManager.IsPlayingSE(SEDef.Tag.SE_BOMB));
			Assert.True(SoundManager.IsPlayingSE(SEDef.Tag.SE_SMASH));
		}

		// J40: an effect is emitted from its prefab under the effect manager at the position asked; a second one
		// while the first plays is a new instance; a stopped one is emitted again from the pool; a deleted one is
		// destroyed and leaves the pool.
		[Fact]
		public void EffectEmittedFromPoolStoppedAndDeleted()
		{
			Boot();
			var prefab = Effect("PTC_SMOKE", 1, true);
			var a = EffectManager.Emit(EffectDef.Type.PTC_SMOKE, new Vector3(1, 2, 3));
			Assert.Same(EffectManager.EffectObj.transform, a.base_trans.parent);
			Assert.Equal(new Vector3(1, 2, 3), a.base_trans.position);
			Assert.NotSame(prefab, a.particle_parent.gameObject);
			Assert.Equal(2, a.particles.Length);
			Assert.True(a.particles.All(p => p.isPlaying));

			var b = EffectManager.Emit(EffectDef.Type.PTC_SMOKE, Vector3.zero);
			Assert.NotSame(a, b);
			EffectManager.Stop(EffectDef.Type.PTC_SMOKE, a);
			Assert.True(a.IsPlayEnd());
			Assert.Same(a, EffectManager.Emit(EffectDef.Type.PTC_SMOKE, new Vector3(4, 5, 6)));
			Assert.Equal(new Vector3(4, 5, 6), a.base_trans.position);
			Assert.True(a.particles.All(p => p.isPlaying));

			EffectManager.Delete(EffectDef.Type.PTC_SMOKE, b);
			Engine.RunFrame();
			Assert.True(b.base_obj == null);
			Assert.False(b.particle_parent.isPlaying);
			var c = EffectManager.Emit(EffectDef.Type.PTC_SMOKE, Vector3.zero);
			Assert.NotSame(b, c);
			Assert.NotSame(a, c);
			Assert.Equal(2, EffectManager.EffectObj.transform.childCount);
		}

		// J40 rules: a one-shot effect is free again once its duration has passed (a partly destroyed one
		// counts by its living systems); with a parent it sits at a local position and Stop takes it back under
		// the manager, so it outlives that parent; DeleteAll destroys the pooled instances; animation events of
		// efc_effectSpawner_cs emit at the object's place; a touch shows the touch effect on the game canvas at
		// the touch; a missing prefab is logged and loaded once it is there.
		[Fact]
		public void EffectsEndByDurationFollowParentsAndComeFromAnimationEventsAndTouches()
		{
			Boot();
			Resources.Register("effects/ptc_smoke", null);
			Effect("PTC_SWEAT", 0.5f, false);
			Effect("PTC_HIT_MOLEA_0", 0.5f, false);
			Effect("TOUCH_EFC", 0.5f, false);
			var chara = new GameObject("Chara");
			chara.transform.position = new Vector3(7, 0, 1);
			var spawner = chara.AddComponent<efc_effectSpawner_cs>();

			spawner.EfcEmitSweat();
			var sweat = EffectManager.LoadResource(EffectDef.Type.PTC_SWEAT).active_particles.Single();
			Assert.Equal(new Vector3(7, 0, 1), sweat.base_trans.position);
			Engine.RunFrames(29);
			Assert.False(sweat.IsPlayEnd());
			Engine.RunFrames(2);
			Assert.True(sweat.IsPlayEnd());
			spawner.EfcEmitSweat();
			Assert.Same(sweat, EffectManager.LoadResource(EffectDef.Type.PTC_SWEAT).active_particles.Single());
			UnityEngine.Object.Destroy(sweat.particle_parent.gameObject.transform.GetChild(0).gameObject);
			Engine.RunFrame();
			Assert.False(sweat.IsPlayEnd());
			sweat.particle_parent.Stop();
			Assert.True(sweat.IsPlayEnd());

			var hit = EffectManager.Emit(EffectDef.Type.PTC_HIT_MOLEA_0, new Vector3(0, 1, 0), chara.transform);
			Assert.Same(chara.transform, hit.base_trans.parent);
			Assert.Equal(new Vector3(7, 1, 1), hit.base_trans.position);
			EffectManager.Stop(EffectDef.Type.PTC_HIT_MOLEA_0, hit);
			UnityEngine.Object.Destroy(chara);
			Engine.RunFrame();
			Assert.True(hit.base_obj != null);
			Assert.Same(EffectManager.EffectObj.transform, hit.base_trans.parent);

			EffectManager.DeleteAll();
			Engine.RunFrame();
			Assert.True(hit.base_obj == null && sweat.base_obj == null);
			Assert.Equal(0, EffectManager.EffectObj.transform.childCount);
			Assert.NotSame(hit, EffectManager.Emit(EffectDef.Type.PTC_HIT_MOLEA_0, Vector3.zero));

			var canvas = GameManager.GameCanvas_.transform;
			Input.SetMouse(new Vector3(Screen.width * 0.5f + 10, Screen.height * 0.5f + 20, 0), true);
			Engine.RunFrame();
			Input.SetMouse(Vector3.zero, false);
			var touch = EffectManager.LoadResource(EffectDef.Type.TOUCH_EFC).active_particles.Single();
			Assert.Same(canvas, touch.base_trans.parent);
			Assert.Equal(new Vector3(10, 20, 0), touch.base_trans.localPosition);
			Assert.False(touch.IsPlayEnd());
			GameManager.GameCanvas_.StopTouchEffect();
			Assert.True(touch.IsPlayEnd());

			Assert.Null(EffectManager.LoadResource(EffectDef.Type.PTC_SMOKE).resource);
			Assert.Contains(log_, l => l.StartsWith("Error: ") && l.EndsWith("effects/ptc_smoke"));
			Effect("PTC_SMOKE", 1, true);
			spawner = new GameObject("Chara2").AddComponent<efc_effectSpawner_cs>();
			spawner.EfcEmitSmoke();
			Assert.True(EffectManager.LoadResource(EffectDef.Type.PTC_SMOKE).active_particles.Single().particle_parent.isPlaying);
		}

		// ---- set-up ---------------------------------------------------------------------------------

		// An effect prefab as the game's assets hold it at the path EffectManager loads: a particle system
		// with one child system, `seconds` long, looping or not (made after the set-up, which clears the engine).
		static GameObject Effect(string type, float seconds, bool loop)
		{
			var obj = new GameObject(type);
			var child = new GameObject("Sub");
			child.transform.SetParent(obj.transform, false);
			foreach(var system in new[] { obj.AddComponent<ParticleSystem>(), child.AddComponent<ParticleSystem>() })
			{
				system.duration = seconds;
				system.loop = loop;
			}
			Resources.Register("effects/" + type.ToLower(), obj);
			return obj;
		}

		// The game's set-up up to its first scene (Story with no save, else Title).
		void Boot()
		{
			host.Scenes.LoadSetup();
			Assert.True(Engine.RunUntil(() => GameManager.instance_ != null && GameManager.NowScene != SceneTags.None, 30), string.Join("\n", log_));
		}

		// The BGM source (on the SoundManager object beside GameManager) and the pooled SE sources.
		static AudioSource Bgm
		{
			get { return GameManager.instance_.transform.Find("SoundManager").GetComponent<AudioSource>(); }
		}

		static IEnumerable<AudioSource> Sources()
		{
			var root = GameManager.instance_.transform.Find("SoundManager");
			return Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).GetComponent<AudioSource>());
		}

		// A sound file as the game's assets hold it, `seconds` long.
		static AudioClip Clip(string path, float seconds)
		{
			var clip = AudioClip.Create(Path.GetFileName(path), (int)(seconds * 1000), 1, 1000, false);
			Resources.Register(path, clip);
			return clip;
		}

		// The shipped sound table with some rows changed ("name,type,volume" keeps the rest of the row).
		static void Table(params string[] rows)
		{
			var lines = Resources.Load<TextAsset>("Params/Sound/SoundParam").text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
			foreach(string row in rows)
			{
				var cells = row.Split(',');
				int i = lines.FindIndex(l => l.StartsWith(cells[0] + ","));
				var old = lines[i].Split(',');
				Array.Copy(cells, old, cells.Length);
				lines[i] = string.Join(",", old);
			}
			Resources.Register("Params/Sound/SoundParam", new TextAsset(string.Join("\n", lines)));
		}

		// Nothing running (the game saves as it ends), nothing registered, no save files.
		static void Clean()
		{
			Engine.Reset();
			Resources.ClearRegistered();
			TestScenes.DeleteSaves();
		}
	}
}
