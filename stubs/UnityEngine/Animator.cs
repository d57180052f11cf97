// Stand-in for the Unity engine: Animator, its controller (a list of states reached by triggers) and StateMachineBehaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public class AnimatorControllerParameter
	{
		public string name { get; internal set; }
		public int nameHash { get; internal set; }
		public AnimatorControllerParameterType type { get; internal set; }
		internal float default_value_;
	}

	/// <summary>
	/// What GetCurrentAnimatorStateInfo answers: the state (hashes of "Base Layer.name" and of
	/// name) and how far it has played (1 per clip length, growing past 1 while it stays).
	/// </summary>
	public struct AnimatorStateInfo
	{
		private int full_path_hash_;
		private int short_name_hash_;
		private float normalized_time_;

		internal AnimatorStateInfo(int full_path_hash, int short_name_hash, float normalized_time)
		{
			full_path_hash_ = full_path_hash;
			short_name_hash_ = short_name_hash;
			normalized_time_ = normalized_time;
		}

		public int fullPathHash { get { return full_path_hash_; } }
		public int shortNameHash { get { return short_name_hash_; } }
		public float normalizedTime { get { return normalized_time_; } }
	}

	/// <summary>
	/// Script on a state: the Animator calls OnStateEnter when the state is entered, OnStateUpdate
	/// each step while it stays, OnStateExit when it is left.
	/// </summary>
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		/// <summary>
		/// A copy for one animator (each animator runs its own behaviours, as the engine does).
		/// </summary>
		internal StateMachineBehaviour CopyForAnimator()
		{
			var type = GetType();
			var copy = (StateMachineBehaviour)Activator.CreateInstance(type, true);
			copy.name = name;
			for (var t = type; t != null && t != typeof(StateMachineBehaviour); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					field.SetValue(copy, field.GetValue(this));
				}
			}
			return copy;
		}
	}

	/// <summary>
	/// The controller asset the Animator plays.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		internal class State
		{
			public string name_;
			public int short_hash_;
			public int full_hash_;
			public int trigger_hash_;
			public StateMachineBehaviour[] behaviours_;
			public AnimationClip clip_;
			public string next_;
		}

		internal List<State> states_ = new List<State>();
		internal List<AnimatorControllerParameter> parameters_ = new List<AnimatorControllerParameter>();

		// Only a built controller exists: Resources has no blank one to give for a missing asset.
		protected RuntimeAnimatorController()
		{
		}

		public AnimationClip[] animationClips
		{
			get
			{
				var clips = new List<AnimationClip>();
				foreach (var state in states_)
				{
					if (state.clip_ != null && !clips.Contains(state.clip_))
					{
						clips.Add(state.clip_);
					}
				}
				return clips.ToArray();
			}
		}

		internal State FindState(int hash)
		{
			return states_.Find(s => s.full_hash_ == hash || s.short_hash_ == hash);
		}

		internal State FindState(string name)
		{
			return states_.Find(s => s.name_ == name);
		}
	}

	/// <summary>
	/// A controller built in code by the host or a test, as the controller asset would hold it
	/// (not an engine API): states on layer 0, the first added is the default state; from any
	/// state, a set trigger leads to the state that names it.
	/// </summary>
	public class AnimatorControllerStandIn : RuntimeAnimatorController
	{
		public AnimatorControllerStandIn()
		{
		}

		public AnimatorControllerStandIn(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// A state named `name`, reached when `trigger` is set (null: only as the default, by
		/// Play or after another state), running `behaviours`.
		/// </summary>
		public AnimatorControllerStandIn AddState(string name, string trigger, params StateMachineBehaviour[] behaviours)
		{
			var state = new State();
			state.name_ = name;
			state.short_hash_ = Animator.StringToHash(name);
			state.full_hash_ = Animator.StringToHash("Base Layer." + name);
			state.trigger_hash_ = trigger == null ? 0 : Animator.StringToHash(trigger);
			state.behaviours_ = behaviours ?? new StateMachineBehaviour[0];
			states_.Add(state);
			if (trigger != null)
			{
				AddParameter(trigger, AnimatorControllerParameterType.Trigger, 0.0f);
			}
			return this;
		}

		/// <summary>
		/// The state `name` plays `clip` (its length measures normalizedTime, its events are sent
		/// as it plays) and, when it has played once, moves on to `next` (null: it stays).
		/// </summary>
		public AnimatorControllerStandIn SetClip(string name, AnimationClip clip, string next)
		{
			var state = FindState(name);
			state.clip_ = clip;
			state.next_ = next;
			return this;
		}

		/// <summary>
		/// A parameter with its default value (a bool is 1 or 0).
		/// </summary>
		public AnimatorControllerStandIn AddParameter(string name, AnimatorControllerParameterType type, float default_value)
		{
			if (parameters_.Exists(p => p.name == name))
			{
				return this;
			}
			var parameter = new AnimatorControllerParameter();
			parameter.name = name;
			parameter.nameHash = Animator.StringToHash(name);
			parameter.type = type;
			parameter.default_value_ = default_value;
			parameters_.Add(parameter);
			return this;
		}
	}

	/// <summary>
	/// Plays a controller: holds its parameters by hash; each step (once a frame, from the frame
	/// loop) enters the default state, follows a set trigger to its state, or moves on when a
	/// clip has played, calling the states' behaviours.
	/// </summary>
	public class Animator : Behaviour
	{
		private static List<Animator> animators_ = new List<Animator>();
		private static int step_count_;

		[SerializeField] private RuntimeAnimatorController controller_;
		[SerializeField] private float speed_ = 1.0f;

		private class Runtime
		{
			public Animator owner_;
			public Dictionary<int, float> values_ = new Dictionary<int, float>();
			public HashSet<int> triggers_ = new HashSet<int>();
			public RuntimeAnimatorController.State state_;
			public StateMachineBehaviour[] behaviours_;
			public Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> copies_ = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
			public float time_;
			public bool started_;
			public int pending_play_;
			public int last_step_ = -1;
		}

		[NonSerialized] private Runtime runtime_;

		static Animator()
		{
			// the frame loop's step for the animators
			Engine.FrameSteps += StepAll;
		}

		public Animator()
		{
			animators_.Add(this);
		}

		/// <summary>
		/// This animator's own running values (a copy of an animator starts afresh).
		/// </summary>
		private Runtime Rt
		{
			get
			{
				if (runtime_ == null || runtime_.owner_ != this)
				{
					runtime_ = new Runtime();
					runtime_.owner_ = this;
					ResetParameters();
					if (!animators_.Contains(this))
					{
						animators_.Add(this);
					}
				}
				return runtime_;
			}
		}

		/// <summary>
		/// CRC-32 of the UTF-8 name: the same name always gives the same number.
		/// </summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xffffffffu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int i = 0; i < 8; i++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320u : crc >> 1;
				}
			}
			return unchecked((int)~crc);
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller_; }
			set
			{
				controller_ = value;
				Restart();
			}
		}

		public float speed
		{
			get { return speed_; }
			set { speed_ = value; }
		}

		public AnimatorControllerParameter[] parameters
		{
			get { return controller_ == null ? new AnimatorControllerParameter[0] : controller_.parameters_.ToArray(); }
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id)
		{
			Rt.triggers_.Add(id);
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			Rt.triggers_.Remove(id);
		}

		public void SetBool(string name, bool value)
		{
			Rt.values_[StringToHash(name)] = value ? 1.0f : 0.0f;
		}

		public bool GetBool(string name)
		{
			float value;
			return Rt.values_.TryGetValue(StringToHash(name), out value) && value != 0.0f;
		}

		public void SetInteger(int id, int value)
		{
			Rt.values_[id] = value;
		}

		public int GetInteger(int id)
		{
			float value;
			return Rt.values_.TryGetValue(id, out value) ? (int)value : 0;
		}

		/// <summary>
		/// Whether layer 0 has a state with that hash ("Base Layer.name" or name).
		/// </summary>
		public bool HasState(int layerIndex, int stateID)
		{
			return layerIndex == 0 && controller_ != null && controller_.FindState(stateID) != null;
		}

		/// <summary>
		/// Goes to the state on the next step.
		/// </summary>
		public void Play(int stateNameHash)
		{
			Rt.pending_play_ = stateNameHash;
		}

		/// <summary>
		/// Back to the default state and the controller's parameter values on the next step.
		/// </summary>
		public void Rebind()
		{
			Restart();
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var rt = Rt;
			var state = rt.started_ ? rt.state_ : DefaultState();
			if (state == null)
			{
				return new AnimatorStateInfo();
			}
			return Info(state, rt.started_ ? rt.time_ : 0.0f);
		}

		/// <summary>
		/// Steps every enabled animator of an active object once (the frame loop calls it once a
		/// frame). An animator that was off since its last step starts again from its default
		/// state, as the engine restarts a re-enabled animator (its parameters are kept).
		/// </summary>
		public static void StepAll()
		{
			step_count_++;
			foreach (var animator in animators_.ToArray())
			{
				if (animator == null)
				{
					animators_.Remove(animator);
					continue;
				}
				if (!animator.enabled || animator.gameObject == null || !animator.gameObject.activeInHierarchy)
				{
					continue;
				}
				var rt = animator.Rt;
				if (rt.last_step_ >= 0 && rt.last_step_ != step_count_ - 1)
				{
					// off since its last step: the state machine starts again
					rt.started_ = false;
					rt.state_ = null;
					rt.time_ = 0.0f;
				}
				rt.last_step_ = step_count_;
				animator.Step();
			}
		}

		private void Restart()
		{
			var rt = Rt;
			rt.started_ = false;
			rt.state_ = null;
			rt.behaviours_ = null;
			rt.triggers_.Clear();
			rt.pending_play_ = 0;
			rt.time_ = 0.0f;
			ResetParameters();
		}

		private void ResetParameters()
		{
			runtime_.values_.Clear();
			if (controller_ == null)
			{
				return;
			}
			foreach (var parameter in controller_.parameters_)
			{
				if (parameter.type != AnimatorControllerParameterType.Trigger)
				{
					runtime_.values_[parameter.nameHash] = parameter.default_value_;
				}
			}
		}

		private RuntimeAnimatorController.State DefaultState()
		{
			return controller_ == null || controller_.states_.Count == 0 ? null : controller_.states_[0];
		}

		private static AnimatorStateInfo Info(RuntimeAnimatorController.State state, float time)
		{
			float length = state.clip_ != null && state.clip_.length > 0.0f ? state.clip_.length : 1.0f;
			return new AnimatorStateInfo(state.full_hash_, state.short_hash_, time / length);
		}

		private void Step()
		{
			var rt = Rt;
			if (controller_ == null)
			{
				return;
			}
			if (!rt.started_)
			{
				rt.started_ = true;
				var first = rt.pending_play_ != 0 ? controller_.FindState(rt.pending_play_) : null;
				rt.pending_play_ = 0;
				if (first == null)
				{
					first = DefaultState();
				}
				if (first != null)
				{
					Enter(first);
				}
				return;
			}
			// a stopped animator (speed 0) holds its state and its transitions
			if (speed_ == 0.0f || rt.state_ == null)
			{
				return;
			}

			RuntimeAnimatorController.State next = null;
			if (rt.pending_play_ != 0)
			{
				next = controller_.FindState(rt.pending_play_);
				rt.pending_play_ = 0;
			}
			if (next == null)
			{
				next = controller_.states_.Find(s => s.trigger_hash_ != 0 && rt.triggers_.Contains(s.trigger_hash_));
				if (next != null)
				{
					// the transition uses up its trigger
					rt.triggers_.Remove(next.trigger_hash_);
				}
			}
			if (next == null && rt.state_.next_ != null && Info(rt.state_, rt.time_).normalizedTime >= 1.0f)
			{
				next = controller_.FindState(rt.state_.next_);
			}
			if (next != null)
			{
				Exit();
				Enter(next);
				return;
			}

			float from = rt.time_;
			rt.time_ += Time.deltaTime * speed_;
			var playing = rt.state_;
			FireEvents(playing, from, rt.time_);
			if (rt.state_ != playing)
			{
				return;
			}
			var info = Info(rt.state_, rt.time_);
			foreach (var behaviour in rt.behaviours_)
			{
				behaviour.OnStateUpdate(this, info, 0);
				if (rt.state_ == null)
				{
					break;
				}
			}
		}

		private void Enter(RuntimeAnimatorController.State state)
		{
			var rt = Rt;
			StateMachineBehaviour[] behaviours;
			if (!rt.copies_.TryGetValue(state, out behaviours))
			{
				behaviours = Array.ConvertAll(state.behaviours_, b => b.CopyForAnimator());
				rt.copies_[state] = behaviours;
			}
			rt.state_ = state;
			rt.behaviours_ = behaviours;
			rt.time_ = 0.0f;
			var info = Info(state, 0.0f);
			foreach (var behaviour in behaviours)
			{
				behaviour.OnStateEnter(this, info, 0);
			}
			if (rt.state_ == state)
			{
				FireEvents(state, -1.0f, 0.0f);
			}
		}

		/// <summary>
		/// Sends the clip's events whose time (once a clip length while the state plays on) falls
		/// after `from` and up to `to` to the scripts of this object, as the engine does.
		/// </summary>
		private void FireEvents(RuntimeAnimatorController.State state, float from, float to)
		{
			if (state.clip_ == null)
			{
				return;
			}
			float length = state.clip_.length > 0.0f ? state.clip_.length : 1.0f;
			// in play order: loop by loop, in each by time, in the clip's order at the same time
			var events = state.clip_.events;
			var due = new List<Tuple<float, float, int>>();
			for (int i = 0; i < events.Length; i++)
			{
				for (float k = Mathf.Max(0.0f, Mathf.Floor((from - events[i].time) / length)); events[i].time + k * length <= to; k++)
				{
					if (events[i].time + k * length > from)
					{
						due.Add(Tuple.Create(k, events[i].time, i));
					}
				}
			}
			due.Sort();
			foreach (var entry in due)
			{
				var e = events[entry.Item3];
				foreach (var script in GetComponents<MonoBehaviour>())
				{
					script.CallMessage(e.functionName, Argument(e, MonoBehaviour.FindMethod(script.GetType(), e.functionName)));
				}
			}
		}

		/// <summary>
		/// What the event hands the function, by the type it takes: an enum gets intParameter, anything
		/// else objectReferenceParameter.
		/// </summary>
		private static object Argument(AnimationEvent e, MethodInfo method)
		{
			var parameters = method == null ? new ParameterInfo[0] : method.GetParameters();
			if (parameters.Length == 1 && parameters[0].ParameterType.IsEnum)
			{
				return Enum.ToObject(parameters[0].ParameterType, e.intParameter);
			}
			return e.objectReferenceParameter;
		}

		private void Exit()
		{
			var rt = Rt;
			var info = Info(rt.state_, rt.time_);
			foreach (var behaviour in rt.behaviours_)
			{
				behaviour.OnStateExit(this, info, 0);
			}
		}
	}
}
