// Stand-in for UnityEngine.WWW, WWWForm and AssetBundle: requests through HttpClient, no asset loading.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public sealed class WWWForm {
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
	}

	public sealed class WWW : IDisposable, IAsyncWait {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		readonly Task task;
		string _error;
		string _text = "";
		bool isBundle;
		AssetBundle _bundle;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form) {
			this.url = url;
			task = Run(url, form);
		}
		/// <summary>
		/// The version argument is ignored and nothing is cached in this stub; Unity keeps the
		/// downloaded bundle in its cache under that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) {
			WWW www = new WWW(url);
			www.isBundle = true;
			return www;
		}

		async Task Run(string url, WWWForm form) {
			try {
				HttpResponseMessage resp = form == null ? await client.GetAsync(url).ConfigureAwait(false)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
				_text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!resp.IsSuccessStatusCode) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			} catch (Exception e) {
				_error = e is TaskCanceledException ? "Request timeout" : (e.InnerException ?? e).Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return isDone ? _error : null; } }
		public string text { get { return isDone ? _text : ""; } }
		public AssetBundle assetBundle {
			get {
				if (!isDone || _error != null || !isBundle) return null;
				return _bundle ?? (_bundle = new AssetBundle());
			}
		}
		public void Dispose() { }

		bool IAsyncWait.Done { get { return isDone; } }
		void IAsyncWait.Block() { try { task.Wait(TimeSpan.FromSeconds(6)); } catch (Exception) { } }
	}

	public sealed class AssetBundle : Object {
		internal AssetBundle() { }
		public AssetBundleRequest LoadAllAssetsAsync(Type type) { return new AssetBundleRequest(); }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation {
		/// <summary>
		/// Always empty in this stub, unlike Unity, which returns the bundle's loaded assets.
		/// </summary>
		public Object[] allAssets { get { return new Object[0]; } }
	}
}
