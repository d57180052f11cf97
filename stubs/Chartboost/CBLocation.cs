// Stand-in for the Chartboost SDK (ads, not rebuilt): the named places an ad is shown at, and its load errors.
using System.Collections.Generic;

namespace ChartboostSDK
{
	public enum CBImpressionError
	{
		Internal = 0,
		InternetUnavailable = 1,
		TooManyConnections = 2,
		WrongOrientation = 3,
		FirstSessionInterstitialsDisabled = 4,
		NetworkFailure = 5,
		NoAdFound = 6,
		SessionNotStarted = 7,
		ImpressionAlreadyVisible = 8,
		NoHostActivity = 9,
		UserCancellation = 10,
		InvalidLocation = 11,
		VideoUnAvailable = 12,
		VideoIdMissing = 13,
		ErrorPlayingVideo = 14,
		InvalidResponse = 15,
		AssetsDownloadFailure = 16,
		ErrorCreatingView = 17,
		ErrorDisplayingView = 18,
		TooManyImpressionRequests = 19,
	}

	// One object a name, so a location compares equal to itself by reference, as in the SDK.
	public sealed class CBLocation
	{
		static readonly Dictionary<string, CBLocation> locations_ = new Dictionary<string, CBLocation>();

		public static readonly CBLocation Default = new CBLocation("Default");
		public static readonly CBLocation Startup = new CBLocation("Startup");
		public static readonly CBLocation MainMenu = new CBLocation("Main Menu");
		public static readonly CBLocation GameOver = new CBLocation("Game Over");
		public static readonly CBLocation Pause = new CBLocation("Pause");

		readonly string name_;

		CBLocation(string name)
		{
			name_ = name;
			locations_[name] = this;
		}

		public static CBLocation locationFromName(string name)
		{
			lock(locations_)
			{
				CBLocation location;
				if(locations_.TryGetValue(name, out location))
				{
					return location;
				}
				return new CBLocation(name);
			}
		}

		public override string ToString()
		{
			return name_;
		}
	}
}
