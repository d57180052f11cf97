// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api, ads, not rebuilt): an ad request and its builder.
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : System.EventArgs
	{
		public string Message { get; set; }
	}
}
