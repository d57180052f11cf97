namespace app
{
	/// <summary>
	/// One asset pack in the version file (AssetBundleVersion.params_), kept as JSON.
	/// </summary>
	public struct AssetBundleInfo
	{
		/// <summary>
		/// Which pack; its file is named by AssetBundleDef.TagToSha256(name_tag).
		/// </summary>
		public AssetBundleDef.Tags name_tag;
		/// <summary>
		/// Raised by the upload tool each time the pack's content changes.
		/// </summary>
		public int version;
		/// <summary>
		/// A newer app_version than the cached one keeps the cached file (AssetDownloadScene).
		/// </summary>
		public int app_version;
		/// <summary>
		/// The first 8 hex digits of the pack's SHA-256.
		/// </summary>
		public int crc;
		/// <summary>
		/// The part files of a pack split for download, in order; null or one entry when whole.
		/// </summary>
		public string[] split_files;
	}
}
