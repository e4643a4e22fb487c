// Stand-in for Unity's WWW (UnityEngine): fetches a URL in the background with HttpClient, or reads a
// file:// URL from disk. A coroutine that yields it resumes once it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : IDisposable {
		private static readonly HttpClient client = new HttpClient();

		private volatile bool done;
		private byte[] data;
		private string failure;
		private Texture2D image;

		public WWW(string url) : this(url, null, null) {
		}

		/// <summary>
		/// With data the request is a POST carrying the headers; each request is written out as it starts.
		/// </summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			HttpMethod method = postData == null ? HttpMethod.Get : HttpMethod.Post;
			Debug.Log("WWW " + method + " " + url + (headers == null ? string.Empty : " " + string.Join(", ", headers.Select(h => h.Key + ": " + h.Value))));
			Task.Run(async () => {
				try {
					Uri uri = new Uri(url);
					if (uri.IsFile) {
						data = File.ReadAllBytes(uri.LocalPath);
					} else {
						HttpRequestMessage request = new HttpRequestMessage(method, uri);
						if (postData != null) {
							request.Content = new ByteArrayContent(postData);
						}
						foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>()) {
							if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value)) {
								request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
						}
						using (HttpResponseMessage response = await client.SendAsync(request)) {
							data = await response.Content.ReadAsByteArrayAsync();
							if (!response.IsSuccessStatusCode) {
								failure = (int)response.StatusCode + " " + response.ReasonPhrase;
							}
						}
					}
				} catch (Exception e) {
					failure = e.Message;
				}
				done = true;
			});
		}

		public bool isDone {
			get { return done; }
		}

		/// <summary>
		/// Null unless the request failed.
		/// </summary>
		public string error {
			get { return failure; }
		}

		public string text {
			get { return data == null ? string.Empty : Encoding.UTF8.GetString(data); }
		}

		public Texture2D texture {
			get { return image ??= Texture2D.fromPng(data, string.Empty); }
		}

		public void Dispose() {
		}

		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}
	}
}
