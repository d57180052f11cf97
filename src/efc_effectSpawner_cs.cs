/*
 * Public hooks that spawn pooled effects at this object's current world position, shake the main
 * and background cameras during the main game scene, and play sound effects.
 */
using UnityEngine;
using app.main;

namespace app
{
	//エフェクトを発生させるスクリプト

	public class efc_effectSpawner_cs : MonoBehaviour
	{

		public void EfcEmitSmoke()
		{
			// No parent is passed, so the effect stays where it was spawned instead of following
			// this object.
			EffectManager.Emit(EffectDef.Type.PTC_SMOKE, this.transform.position);
		}

		public void EfcEmitSweat()
		{
			EffectManager.Emit(EffectDef.Type.PTC_SWEAT, this.transform.position);
		}

		public void EfcEmitDeath()
		{
		}

		public void PtcEmitHit(EffectDef.Type type)
		{
			EffectManager.Emit(type, this.transform.position);
		}

		/// <summary>
		/// カメラをシェイクさせる
		/// </summary>
		/// <param name="power"></param>
		public void CameraShake(float power)
		{
			// The Unity object test is false when the scene instance is missing or destroyed.
			if(!MainGameScene.instance)
				return;

			// No shake outside the main game scene.
			if (GameManager.NowScene != SceneTags.MainGame)
				return;

			MainGameScene.MainCamera.Shake(power);
			MainGameScene.BackGroundCamera.Shake(power);
		}

		public void PlaySE(SEDef.Tag se)
		{
			SoundManager.PlaySE(se);
		}
	}

}
