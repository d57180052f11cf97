// Stand-in for the Chartboost SDK (ads, not rebuilt): no ad loads unless a test makes one available; a shown ad closes on a later frame and reports through the events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public static class Chartboost
	{
		struct Slot
		{
			public CBLocation location;
			public bool rewarded;
		}

		static readonly Dictionary<Slot, int> fill_ = new Dictionary<Slot, int>();		// ads the network has, with their reward
		static readonly HashSet<Slot> cached_ = new HashSet<Slot>();
		static bool visible_;

		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation> didDismissInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation> didClickInterstitial;
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Func<CBLocation, bool> shouldDisplayInterstitial;
		public static event Action<CBLocation> didDisplayInterstitial;

		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;
		public static event Action<CBLocation> didCloseRewardedVideo;
		public static event Action<CBLocation> didClickRewardedVideo;
		public static event Action<CBLocation> didCacheRewardedVideo;
		public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation> didDisplayRewardedVideo;

		public static event Action<CBLocation> didCacheInPlay;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInPlay;
		public static event Action didPauseClickForConfirmation;
		public static event Action<CBLocation> willDisplayVideo;

		// ---- stand-in calls (not in the SDK) ------------------------------------------

		// Makes the network have (or no longer have) an ad for the location; reward is what a
		// completed video reports.
		public static void StandInSetFill(CBLocation location, bool rewardedVideo, bool available, int reward = 0)
		{
			var slot = new Slot { location = location, rewarded = rewardedVideo };
			if(available)
			{
				fill_[slot] = reward;
			}
			else
			{
				fill_.Remove(slot);
			}
		}

		// No ads, nothing cached or shown, no event waiting.
		public static void StandInReset()
		{
			fill_.Clear();
			cached_.Clear();
			visible_ = false;
		}

		// ---- SDK calls ----------------------------------------------------------------

		public static void cacheInterstitial(CBLocation location)
		{
			Later(() => Cache(location, false));
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return cached_.Contains(new Slot { location = location, rewarded = false });
		}

		public static void showInterstitial(CBLocation location)
		{
			Later(() => Show(location, false));
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			Later(() => Cache(location, true));
		}

		public static bool hasRewardedVideo(CBLocation location)
		{
			return cached_.Contains(new Slot { location = location, rewarded = true });
		}

		public static void showRewardedVideo(CBLocation location)
		{
			Later(() => Show(location, true));
		}

		public static bool isAnyViewVisible()
		{
			return visible_;
		}

		public static void trackInAppGooglePlayPurchaseEvent(string title, string description, string price, string currency, string productID, string purchaseData, string purchaseSignature)
		{
			// Only writes the purchase to the log in this stub, while the SDK sends it to
			// Chartboost's servers for tracking.
			Debug.Log("Chartboost.trackInAppGooglePlayPurchaseEvent: " + productID + " " + price + " " + currency);
		}

		// ---- the ad's life ------------------------------------------------------------

		static bool Cache(CBLocation location, bool rewarded)
		{
			var slot = new Slot { location = location, rewarded = rewarded };
			if(!fill_.ContainsKey(slot))
			{
				Raise(rewarded ? didFailToLoadRewardedVideo : didFailToLoadInterstitial, location, CBImpressionError.NoAdFound);
				return false;
			}
			cached_.Add(slot);
			Raise(rewarded ? didCacheRewardedVideo : didCacheInterstitial, location);
			return true;
		}

		// Loads first when nothing is cached; a listener that answers false keeps the ad cached and unshown.
		static void Show(CBLocation location, bool rewarded)
		{
			var slot = new Slot { location = location, rewarded = rewarded };
			if(visible_)
			{
				Raise(rewarded ? didFailToLoadRewardedVideo : didFailToLoadInterstitial, location, CBImpressionError.ImpressionAlreadyVisible);
				return;
			}
			if(!cached_.Contains(slot) && !Cache(location, rewarded))
			{
				return;
			}
			var should = rewarded ? shouldDisplayRewardedVideo : shouldDisplayInterstitial;
			if(should != null)
			{
				foreach(Func<CBLocation, bool> listener in should.GetInvocationList())
				{
					if(!listener(location))
					{
						return;
					}
				}
			}
			int reward = fill_.ContainsKey(slot) ? fill_[slot] : 0;
			cached_.Remove(slot);
			visible_ = true;
			if(rewarded)
			{
				Raise(willDisplayVideo, location);
				Raise(didDisplayRewardedVideo, location);
			}
			else
			{
				Raise(didDisplayInterstitial, location);
			}
			// The ad plays out and the viewer closes it on the next frame.
			Later(() =>
			{
				if(rewarded && didCompleteRewardedVideo != null)
				{
					// The reward passed here is the value given to StandInSetFill for this
					// location (0 when none was set), while the SDK reports the amount the ad
					// network returns.
					didCompleteRewardedVideo(location, reward);
				}
				visible_ = false;
				Raise(rewarded ? didDismissRewardedVideo : didDismissInterstitial, location);
				Raise(rewarded ? didCloseRewardedVideo : didCloseInterstitial, location);
			});
		}

		static void Raise(Action<CBLocation> handler, CBLocation location)
		{
			if(handler != null)
			{
				handler(location);
			}
		}

		static void Raise(Action<CBLocation, CBImpressionError> handler, CBLocation location, CBImpressionError error)
		{
			if(handler != null)
			{
				handler(location, error);
			}
		}

		static void Later(Action action)
		{
			Engine.Later(action);
		}
	}
}
