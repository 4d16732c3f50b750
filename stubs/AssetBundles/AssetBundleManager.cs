// Stands in for the AssetBundles manager (namespace AssetBundles, Unity's AssetBundleManager scripts).
// No bundle is downloaded: assets are loaded by name, and art comes back as a blank placeholder
// Texture2D named after the asset. The operations are IEnumerators for StartCoroutine that finish at once.
using System;
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current => null;
        public bool MoveNext() => !IsDone();
        public void Reset() { }
        public abstract bool IsDone();
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone() => true;
    }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly string bundleName, assetName;
        readonly Type type;
        internal AssetBundleLoadAssetOperation(string bundleName, string assetName, Type type) { this.bundleName = bundleName; this.assetName = assetName; this.type = type; }
        public override bool IsDone() => true;

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            if (typeof(T).IsAssignableFrom(typeof(Texture2D)) && type.IsAssignableFrom(typeof(Texture2D)))
                return new Texture2D(1, 1) { name = assetName } as T;
            return null;
        }
    }

    public static class AssetBundleManager
    {
        static string baseDownloadingURL = "";

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            baseDownloadingURL = absolutePath.EndsWith("/") ? absolutePath : absolutePath + "/";
        }

        public static AssetBundleLoadManifestOperation Initialize() => new AssetBundleLoadManifestOperation();

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            Debug.Log("[AssetBundles] Loading " + assetName + " from " + baseDownloadingURL + assetBundleName);
            return new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
        }
    }
}
