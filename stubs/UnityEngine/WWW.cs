// Stand-in for UnityEngine.WWW (Unity engine): real HTTP with HttpClient, and file:// URLs read from disk. Host names are mapped through WWW.HostMap (e.g. to
// the server stand-in on 127.0.0.1); any other host than 127.0.0.1/localhost fails without going out. A request is done
// in the frame after the one that made it (the frame waits for the answer), so runs repeat exactly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public sealed class WWW : IDisposable {
		// Host name (or host:port) -> "host:port" to use instead, e.g. "webapp.example" -> "127.0.0.1:5123".
		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly string m_Url;
		readonly int m_Frame;
		readonly Task m_Task;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		int m_Polls;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		Texture2D m_Texture;

		public WWW(string url) : this(url, null, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers, form) { }
		public WWW(string url, byte[] postData) : this(url, postData, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }
		public WWW(string url, byte[] postData, System.Collections.Hashtable headers)
			: this(url, postData, headers?.Cast<System.Collections.DictionaryEntry>().ToDictionary(e => e.Key.ToString(), e => e.Value?.ToString()), null) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, WWWForm form) {
			m_Url = url;
			m_Frame = Time.frameCount;
			m_Task = Send(url, postData, headers, form);
		}

		async Task Send(string url, byte[] postData, Dictionary<string, string> headers, WWWForm form) {
			try {
				if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
					string path = Uri.UnescapeDataString(url.Substring(7));
					if (System.IO.File.Exists(path)) m_Bytes = System.IO.File.ReadAllBytes(path);
					else m_Error = "Couldn't open file " + path;
					return;
				}
				string target = MapUrl(url, out string error);
				if (target == null) { m_Error = error; return; }
				var request = new HttpRequestMessage(postData != null || form != null ? HttpMethod.Post : HttpMethod.Get, target);
				if (request.Method == HttpMethod.Post) {
					var content = new ByteArrayContent(postData ?? new byte[0]);
					string type = "application/x-www-form-urlencoded";
					if (headers != null && headers.TryGetValue("Content-Type", out string ct)) type = ct;
					content.Headers.TryAddWithoutValidation("Content-Type", type);
					request.Content = content;
				}
				if (headers != null)
					foreach (var kv in headers)
						if (!kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
				using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(m_Cancel.Token)) {
					timeout.CancelAfter(Timeout);
					using (HttpResponseMessage response = await s_Client.SendAsync(request, timeout.Token).ConfigureAwait(false)) {
						m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						var h = new Dictionary<string, string>();
						h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
						foreach (var kv in response.Headers.Concat(response.Content.Headers)) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
						m_Headers = h;
						if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch (OperationCanceledException) {
				m_Error = m_Cancel.IsCancellationRequested ? "aborted" : "Request timeout";
			} catch (Exception e) {
				m_Error = e is HttpRequestException ? "Could not connect: " + e.Message : e.Message;
			}
		}

		// The URL with its host mapped; null (and an error) for a host that is neither mapped nor local.
		internal static string MapUrl(string url, out string error) {
			error = null;
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https")) {
				error = "Malformed URL: " + url;
				return null;
			}
			string mapped;
			lock (HostMap) {
				if (!HostMap.TryGetValue(uri.Authority, out mapped)) HostMap.TryGetValue(uri.Host, out mapped);
			}
			if (mapped != null) {
				string scheme = mapped.Contains("://") ? "" : "http://";
				return scheme + mapped.TrimEnd('/') + uri.PathAndQuery;
			}
			if (uri.IsLoopback) return uri.ToString();
			// Unlike Unity, which resolves any host, a host that is neither mapped nor loopback
			// fails here without a request.
			error = "Couldn't resolve host '" + uri.Host + "' (not mapped in WWW.HostMap)";
			return null;
		}

		public string url { get { return m_Url; } }
		public bool isDone {
			get {
				if (m_Task.IsCompleted) return Time.frameCount > m_Frame || ++m_Polls > 10000;
				if (Time.frameCount == m_Frame && ++m_Polls <= 10000) return false;
				try { m_Task.Wait(); } catch (AggregateException) { }
				return true;
			}
		}
		void Finish() { if (!m_Task.IsCompleted) try { m_Task.Wait(); } catch (AggregateException) { } }
		/// <summary>
		/// Only 0 or 1, unlike Unity's partial progress.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { Finish(); return m_Bytes.Length; } }
		public string error { get { Finish(); return m_Error; } }
		public byte[] bytes { get { Finish(); return m_Bytes; } }
		public int size { get { return bytes.Length; } }
		public string text {
			get {
				byte[] b = bytes;
				int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}
		public Dictionary<string, string> responseHeaders { get { Finish(); return m_Headers; } }
		public Texture2D texture {
			get {
				if (m_Texture == null) { m_Texture = new Texture2D(2, 2); LoadImageIntoTexture(m_Texture); }
				return m_Texture;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		public AudioClip audioClip { get { return GetAudioClip(false); } }
		/// <summary>
		/// Uses fixed settings and none of the downloaded data, unlike Unity, which decodes the
		/// response.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD) { return AudioClip.Create(m_Url, 44100, 1, 44100, threeD, false); }
		public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD); }
		public AssetBundle assetBundle { get { Finish(); return m_Error == null ? new AssetBundle(m_Url) : null; } }
		public void LoadImageIntoTexture(Texture2D tex) {
			if (tex == null) return;
			if (!tex.LoadImage(bytes)) tex.Resize(8, 8);
		}
		public void Dispose() { m_Cancel.Cancel(); }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e) {
			if (s == null) return null;
			var sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s)) {
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
				else if (c == ' ') sb.Append('+');
				else sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
		public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }
		/// <summary>
		/// The encoding argument is ignored here.
		/// </summary>
		public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }

		/// <summary>
		/// Version and crc are ignored and nothing is cached, unlike Unity.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
	}

}
