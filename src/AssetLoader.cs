/*
 * Downloads an asset bundle through Unity's cache on a coroutine of the given MonoBehaviour and
 * passes the first asset of type T to the callback. On a download error it only logs and never
 * calls back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

class AssetLoader {

    /// <summary>
    /// Cache version for every bundle; raising it makes LoadFromCacheOrDownload fetch again instead
    /// of reusing the cached copy.
    /// </summary>
    public static int ASSET_VERSION = 7;

    public static void Load<T>(MonoBehaviour mb, string url, Action<T> onLoadComplete) where T : UnityEngine.Object {
        mb.StartCoroutine(DownloadAssetBundle<T>(url, ASSET_VERSION, onLoadComplete));
    }
    
    static IEnumerator DownloadAssetBundle<T>(string url, int version, Action<T> onLoadComplete) where T : UnityEngine.Object{
        var asset = default(T);

        while (!Caching.ready)
            yield return null;

        using (WWW www = WWW.LoadFromCacheOrDownload(url, version)) {
            yield return www;
            
            if (www.error != null) {
                LogError.Log("WWW download error:" + www.error, false);
                yield break;
            }
            AssetBundle assetBundle = www.assetBundle;

            Debug.Log(assetBundle);

            AssetBundleRequest request = assetBundle.LoadAllAssetsAsync(typeof(T));
            yield return request;

            Debug.Log(request.allAssets[0]);
            asset = request.allAssets[0] as T;

            // Unload(false) frees the bundle but keeps the loaded asset alive for the callback.
            assetBundle.Unload(false);
        }

        if(onLoadComplete != null) {
            onLoadComplete(asset);
        }

    }
}
