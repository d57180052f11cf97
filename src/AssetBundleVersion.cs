/*
 * Holds an array of AssetBundleInfo entries in its params_ field.
 */
using UnityEngine;

namespace app
{
    public class AssetBundleVersion{
                
        public AssetBundleInfo[] params_;
    }
}
