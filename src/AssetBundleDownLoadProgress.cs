/*
 * Holds a version string and an array of asset bundle download progress entries.
 */
using UnityEngine;
namespace app
{
    public class AssetBundleDownLoadProgress
    {

        public string version = null;
        
        public AssetBundleDownloadProgressInfo[] params_;
    }
}
