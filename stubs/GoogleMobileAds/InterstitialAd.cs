// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api, ads, not rebuilt): a full-screen ad; none loads unless a test makes one available, and a shown one closes on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class InterstitialAd
	{
		static readonly HashSet<string> fill_ = new HashSet<string>();		// ad units the network has an ad for

		readonly string ad_unit_id_;
		bool loaded_;
		bool destroyed_;

		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;

		public InterstitialAd(string adUnitId)
		{
			ad_unit_id_ = adUnitId;
		}

		// ---- stand-in calls (not in the SDK) ------------------------------------------

		// Makes the network have (or no longer have) an ad for this ad unit.
		public static void StandInSetFill(string adUnitId, bool available)
		{
			if(available)
			{
				fill_.Add(adUnitId);
			}
			else
			{
				fill_.Remove(adUnitId);
			}
		}

		public static void StandInReset()
		{
			fill_.Clear();
		}

		// ---- SDK calls ----------------------------------------------------------------

		public void LoadAd(AdRequest request)
		{
			destroyed_ = false;
			Later(() =>
			{
				if(destroyed_)
				{
					return;
				}
				if(!fill_.Contains(ad_unit_id_))
				{
					if(AdFailedToLoad != null)
					{
						AdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
					}
					return;
				}
				loaded_ = true;
				Raise(AdLoaded);
			});
		}

		public bool IsLoaded()
		{
			return loaded_;
		}

		// A shown ad is used up: it opens now and the viewer closes it on the next frame.
		public void Show()
		{
			if(!loaded_ || destroyed_)
			{
				return;
			}
			loaded_ = false;
			Later(() =>
			{
				Raise(AdOpened);
				Later(() =>
				{
					Raise(AdClosing);
					Raise(AdClosed);
				});
			});
		}

		public void Destroy()
		{
			loaded_ = false;
			destroyed_ = true;
		}

		public override string ToString()
		{
			return "InterstitialAd(" + ad_unit_id_ + ")";
		}

		void Raise(EventHandler<EventArgs> handler)
		{
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		static void Later(Action action)
		{
			Engine.Later(action);
		}
	}
}
