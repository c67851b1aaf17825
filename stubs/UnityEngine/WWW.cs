// Stand-in for Unity's UnityEngine.WWW: fetches a file (file:// or a path) or an HTTP address in the
// background (only this machine's hosts answer); a coroutine that yields it waits until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_http = new HttpClient();
		static readonly System.Collections.Generic.List<Task> s_pending = new System.Collections.Generic.List<Task>();
		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData)
		{
			this.url = url;
			m_task = Task.Run(() => Fetch(url, postData));
			lock (s_pending) s_pending.Add(m_task);
		}

		/// <summary>Waits for the fetches begun (a frame does: files and this machine answer within it).</summary>
		internal static void WaitForPending()
		{
			Task[] pending;
			lock (s_pending)
			{
				pending = s_pending.ToArray();
				s_pending.Clear();
			}
			Task.WaitAll(pending, 10000);
		}

		void Fetch(string address, byte[] postData)
		{
			try
			{
				if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					// Off the device there is no network but this machine's: another host is not found.
					if (!new Uri(address).IsLoopback)
					{
						m_error = "Couldn't resolve host name";
						return;
					}
					HttpResponseMessage response = postData == null
						? s_http.GetAsync(address).Result
						: s_http.PostAsync(address, new ByteArrayContent(postData)).Result;
					m_bytes = response.Content.ReadAsByteArrayAsync().Result;
					if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				else
				{
					string path = address.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(address).LocalPath : address;
					// A content package (asset bundle) that is not shipped is a blank one: missing art is blank.
					m_bytes = !File.Exists(path) && path.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase) ? new byte[1] : File.ReadAllBytes(path);
				}
			}
			catch (Exception e)
			{
				m_error = (e.InnerException ?? e).Message;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted; } }
		public ThreadPriority threadPriority { get; set; }
		public string error { get { Wait(); return m_error; } }
		public byte[] bytes { get { Wait(); return m_bytes; } }
		public string text
		{
			get
			{
				string s = System.Text.Encoding.UTF8.GetString(bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
		public AssetBundle assetBundle { get { return m_error == null && bytes.Length > 0 ? AssetBundle.LoadFromMemory(m_bytes) : null; } }

		void Wait() { m_task.Wait(); }
		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
	}
}
