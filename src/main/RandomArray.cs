using System;
using UnityEngine;

namespace app
{
	/// <summary>
	/// A list of resources, each with a rate; a random pick takes each in proportion to its rate.
	/// </summary>
	[Serializable]
	public class RandomArray
	{
		[Serializable]
		public class Param
		{
			public UnityEngine.Object resource_;
			/// <summary>Appearance rate; 0 or less is never picked.</summary>
			public float rate_ = 1f;
		}

		public Param[] params_ = new Param[0];

		public int Length
		{
			get { return params_ != null ? params_.Length : 0; }
		}

		/// <summary>
		/// The resource at index; null outside the list.
		/// </summary>
		public UnityEngine.Object GetResource(int index)
		{
			if (index < 0 || index >= Length || params_[index] == null)
			{
				return null;
			}
			return params_[index].resource_;
		}

		/// <summary>
		/// An index picked by the rates (all equal when no rate is above 0); -1 for an empty list.
		/// </summary>
		public int GetRandIndex()
		{
			if (Length <= 0)
			{
				return -1;
			}
			float total = 0f;
			for (int i = 0; i < Length; ++i)
			{
				total += Rate(i);
			}
			if (total <= 0f)
			{
				return UnityEngine.Random.Range(0, Length);
			}
			float pick = UnityEngine.Random.Range(0f, total);
			int last = -1;
			for (int i = 0; i < Length; ++i)
			{
				float rate = Rate(i);
				if (rate <= 0f)
				{
					continue;
				}
				if (pick < rate)
				{
					return i;
				}
				pick -= rate;
				last = i;
			}
			// The top of the range falls on the last entry that can be picked.
			return last;
		}

		/// <summary>
		/// A resource picked by the rates; null for an empty list.
		/// </summary>
		public UnityEngine.Object GetRandResource()
		{
			return GetResource(GetRandIndex());
		}

		float Rate(int index)
		{
			return params_[index] != null ? Mathf.Max(params_[index].rate_, 0f) : 0f;
		}
	}
}
