using System;
using System.Collections.Generic;
using System.Linq;
using app;
using app.main;
using UnityEngine;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// J23: each gimmick's effect on what it changes, by family (pickups, the puck, enemies, spawners);
	// the gimmicks are placed on the stage prefab's block layer, and the physics engine's collision and
	// trigger messages are delivered as it would.
	public class GimmickTests : IDisposable
	{
		public void Dispose()
		{
			Engine.Reset();
			Resources.ClearRegistered();
			DeleteSaves();
		}

		static Gimmick Spawned(uint local_id)
		{
			return MainGameScene.CharaMng.GimmickList.FirstOrDefault(g => g.LocalID == local_id && g.gameObject.activeInHierarchy);
		}

		static int Count(uint local_id)
		{
			return MainGameScene.CharaMng.GimmickList.Count(g => g.LocalID == local_id && g.gameObject.activeInHierarchy);
		}

		// A coin adds a coin and goes; a diamond adds one diamond, once; a life adds a life; the fever
		// fruit starts fever mode.
		[Fact]
		public void J23_PickupsAddCoinDiamondLifeAndStartFever()
		{
			var m = MainStage.CreateWithWave();
			m.Place(MainStage.Ref("coin"), new Vector3(-3, 0, 8));
			m.Place(MainStage.Ref("diamond"), new Vector3(-1, 0, 8));
			m.Place(MainStage.Ref("life"), new Vector3(1, 0, 8));
			m.Place(MainStage.Ref("feverfruits"), new Vector3(3, 0, 8));
			m.Load();
			MainStage.Play();

			MainStage.Hit(Spawned(1024).gameObject);
			Engine.RunFrame();
			Assert.Equal(1, MainGameScene.Coin);
			Assert.Null(Spawned(1024));

			var diamond = Spawned(1026).gameObject;
			MainStage.Hit(diamond);
			MainStage.Hit(diamond);
			Assert.Equal(1u, MainGameScene.Diamond);

			MainStage.Hit(Spawned(7).gameObject);
			Assert.Equal(2, MainGameScene.Life);

			MainStage.Hit(Spawned(6).gameObject);
			Assert.True(MainGameScene.Fever.is_fever);
			Assert.True(MainGameScene.CharaMng.GetPlayerPuck().speed_limit_.IsActiveParam(MainEntitySpeedLimit.AcceleType.Fever));
		}

		// A diamond only appears while the play's diamonds stay under 7 and the saved ones under the
		// 999 cap.
		[Theory]
		[InlineData(5u, 8, 7)]
		[InlineData(997u, 3, 2)]
		public void DiamondSpawnsUnderItsCaps(uint saved, int placed, int spawned)
		{
			var m = MainStage.CreateWithWave();
			for(int i = 0; i < placed; ++i)
			{
				m.Place(MainStage.Ref("diamond"), new Vector3(i - 4, 0, 10));
			}
			MainStage.SetDiamonds(saved);
			m.Load();
			Engine.RunFrames(2);
			Assert.Equal(spawned, Count(1026));
		}

		// A bumper speeds the puck up by half, a steroid makes it giant, a bomb's blast pushes it away.
		[Fact]
		public void J23_BumperSteroidAndBombChangeThePuck()
		{
			var m = MainStage.CreateWithWave();
			m.Place(MainStage.Ref("bumper"), new Vector3(-3, 0, 8));
			m.Place(MainStage.Ref("steroid"), new Vector3(0, 0, 8));
			m.Place(MainStage.Ref("bomb"), new Vector3(3, 0, 8));
			m.Load();
			MainStage.Play();
			var puck = MainGameScene.CharaMng.GetPlayerPuck();
			MainStage.Flick(new Vector3(0, 0, 2), new Vector3(0, 0, 3));
			var velocity = puck.rigid_body_.velocity;

			MainStage.Hit(Spawned(5).gameObject);
			Assert.Equal(velocity * 1.5f, puck.rigid_body_.velocity);
			Assert.True(puck.speed_limit_.IsActiveParam(MainEntitySpeedLimit.AcceleType.Bumper));

			MainStage.Hit(Spawned(12).gameObject);
			Assert.True(puck.entity_.IsState(MainEntity.State.GiantGrowth));
			Assert.Equal(UnityLayerMasks.GrowthPlayerPuck, puck.gameObject.layer);

			var blast = Spawned(4).GetComponentInChildren<CollisionEventHandler>().gameObject;
			velocity = puck.rigid_body_.velocity;
			blast.SendMessage("OnTriggerEnter", puck.GetComponent<Collider>());
			Assert.True(puck.speed_limit_.IsActiveParam(MainEntitySpeedLimit.AcceleType.Bomb));
			Assert.True(puck.rigid_body_.velocity.x < velocity.x);
		}

		// The puck's hit sets a bomb off: its blast kills the enemies in it; a surprise bomb sends every
		// enemy running, and enemies that ran from it don't lower the wave's rank.
		[Fact]
		public void J23_BombKillsAndSurpriseBombScaresEnemies()
		{
			var m = MainStage.CreateWithWave();
			m.Place(MainStage.Ref("bomb"), new Vector3(-3, 0, 8));
			m.Place(MainStage.Ref("sbomb"), new Vector3(3, 0, 8));
			m.Load();
			MainStage.Play();
			var enemies = MainGameScene.CharaMng.ActiveEnemyList.ToArray();

			var blast = Spawned(4).GetComponentInChildren<CollisionEventHandler>().gameObject;
			MainStage.Hit(Spawned(4).gameObject);
			Assert.True(blast.activeSelf);
			blast.SendMessage("OnTriggerEnter", enemies[0].GetComponent<Collider>());
			Assert.True(enemies[0].entity_.IsState(MainEntity.State.Death));

			MainStage.Hit(Spawned(10).gameObject);
			Assert.True(enemies[1].entity_.IsState(MainEntity.State.EscapeStart));
			Assert.True(Engine.RunUntil(() => MainGameScene.Rule.EndWaveParams.Count == 1, 800));
			Assert.Equal(1, MainGameScene.Rule.escape_enemy_counter_);
			Assert.Equal(MainRule.EndWaveParam.EndRank.Excellent, MainGameScene.Rule.EndWaveParams[0].end_rank_);
		}

		// A broken pig scatters 8 coins; a broken item block drops its item.
		[Fact]
		public void J23_PigAndItemBlockDropCoins()
		{
			var m = MainStage.CreateWithWave();
			m.Place(MainStage.Ref("pigA"), new Vector3(-3, 0, 8));
			m.Place(MainStage.Ref("blockAa"), new Vector3(3, 0, 8));
			m.Load();
			MainStage.Play();

			MainStage.Hit(Spawned(9).gameObject);
			Engine.RunFrames(2);
			Assert.Equal(8, Count(1024));

			var block = Spawned(1);
			MainStage.Hit(block.gameObject);
			Engine.RunFrames(2);
			Assert.Equal(9, Count(1024));
			Assert.Contains(MainGameScene.CharaMng.GimmickList, g => g.LocalID == 1024 && (g.transform.position - block.transform.position).magnitude < 2.5f);
		}

		// A cage holding a puck not yet unlocked frees it when broken; the win shows it released and
		// saves it unlocked.
		[Fact]
		public void J23_CageFreesItsHostageAndTheWinUnlocksIt()
		{
			var m = MainStage.Create();
			var cage = host.Scenes.EnemyPrefab(1);
			cage.gameObject.AddComponent<EnemyCage>();
			Set(cage.GetComponent<EnemyCage>(), "item_joint_", Go("Joint", cage.transform));
			var wave = host.Scenes.Wave(m.stage_, 0, cage);
			var action = wave.transform.GetChild(0).gameObject.AddComponent<ActionCage>();
			Set(action, "hostage_res_", Resources.Load<GameObject>("char/puck/puck_005/puck_005"));
			Set(action, "items_", host.Scenes.RandomOf(MainStage.Ref("coin")));
			m.Load();
			MainStage.Play();
			var freed = MainGameScene.CharaMng.PlayerList.Single(p => p.entity_.IsState(MainEntity.State.Hostage));

			MainStage.KillAll();
			Assert.Equal(PlayerID.puck_005, MainGameScene.UnlockHostage);
			Assert.True(freed.entity_.IsState(MainEntity.State.Saved));
			Assert.Same(MainGameScene.CharaMng.PlayerRoot.transform, freed.transform.parent);
			Assert.Equal(EnumMainGameStateMachine.CharaRelease, MainStage.Outcome());
			Assert.NotEqual(0u, Saved().OpendPlayerPuck & (1u << (int)PlayerID.puck_005));
		}
	}
}
