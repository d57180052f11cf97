/*
 * Copies two toggles into one pair of force and disable-force flags on MainGameScene.Rule, chosen
 * by the serialized type. It applies them on enable and on each change, and type None changes
 * nothing.
 */
using System;
using UnityEngine.UI;
using app.main;

namespace app.debug
{
	public class DebugMainGameToggleGroup : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField]
		Toggle toggle_force_;
		[UnityEngine.SerializeField]
		Toggle toggle_not_force_;

		public enum Type
		{
			Pig,
			Coin,
			FeverFruits,
			None,
		}
		[UnityEngine.SerializeField]
		Type type = Type.None;

		public void OnEnable()
		{
			GroupToggleChanged();
		}

		public void GroupToggleChanged()
		{
			// Without a running scene nothing is applied; the next OnEnable or toggle change
			// applies the current toggle states.
			if (MainGameScene.instance == null)
			{
				return;
			}

			switch (type)
			{
				case Type.Pig:
					MainGameScene.Rule.pig_spawn_force_ = toggle_force_.isOn;
					MainGameScene.Rule.pig_spawn_disable_force_ = toggle_not_force_.isOn;
					break;
				case Type.Coin:
					MainGameScene.Rule.coin_spawn_force_ = toggle_force_.isOn;
					MainGameScene.Rule.coin_spawn_disable_force_ = toggle_not_force_.isOn;
					break;
				case Type.FeverFruits:
					MainGameScene.Rule.fruits_spawn_force_ = toggle_force_.isOn;
					MainGameScene.Rule.fruits_spawn_disable_force_ = toggle_not_force_.isOn;
					break;
			}
		}
	}
}
