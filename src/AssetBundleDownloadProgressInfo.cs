namespace app
{
	/// <summary>
	/// One pack's entry in AssetBundleDownLoadProgress.params_; no script reads or writes its
	/// fields yet.
	/// </summary>
	public struct AssetBundleDownloadProgressInfo
	{
	}
}
