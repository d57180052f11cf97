namespace app
{
	/// <summary>
	/// Pictures of the Facebook feed posts. A picture is named by its label number under the
	/// share picture folder (GameParameter's FB_SHARE_PICS_BASE_URL).
	/// </summary>
	public static class ShareLinkIconDef
	{
		const string DEFAULT_BASE_URL = "https://data.game-site.example/";

		/// <summary>
		/// The character purchase post's picture labels, indexed by PlayerID.
		/// </summary>
		public static readonly uint[] FEED_CHRARA_ICON_LABELS = MakeCharaIconLabels();

		static uint[] MakeCharaIconLabels()
		{
			uint[] labels = new uint[(int)PlayerID.PlayableMax];
			for (int i = 0; i < labels.Length; ++i)
			{
				labels[i] = Util.StringToUInt32("share_" + (PlayerID)i);
			}
			return labels;
		}

		public static string GetShareLinkIconURL(uint label)
		{
			string base_url = GameManager.GameParam != null ? GameManager.GameParam.GetURLs().FB_SHARE_PICS_BASE_URL : DEFAULT_BASE_URL;
			return base_url + label + ".png";
		}
	}
}
