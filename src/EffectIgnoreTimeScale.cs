using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// Keeps a particle effect moving while the game is paused with timeScale 0.
	/// </summary>
	[RequireComponent(typeof(ParticleSystem))]
	public class EffectIgnoreTimeScale : MonoBehaviour
	{
		ParticleSystem particle_;

		void Awake()
		{
			particle_ = GetComponent<ParticleSystem>();
		}

		void Update()
		{
			// Advances the system by the real frame time every frame while paused, so paused motion
			// runs at real time.
			if(Time.timeScale == 0)
				particle_.Simulate(Time.unscaledDeltaTime, true, false);
		}
	}
}
