// Stand-in for UnityEngine's WWW (legacy web requests; no engine here): real HTTP with HttpClient in the background; WebStandIn.BaseUrl sends every request to a local server.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class WebStandIn
	{
		// When set, every request goes to BaseUrl + the requested URL's path and query.
		public static string BaseUrl = Environment.GetEnvironmentVariable("WEB_STANDIN");
		internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		internal static string Route(string url)
		{
			if (string.IsNullOrEmpty(BaseUrl)) return url;
			Uri u;
			string path = Uri.TryCreate(url, UriKind.Absolute, out u) ? u.PathAndQuery : "/" + url.TrimStart('/');
			return BaseUrl.TrimEnd('/') + path;
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		volatile bool done;
		byte[] data;
		string err;
		Dictionary<string, string> headers;
		Texture2D tex;
		readonly Task task;
		readonly CancellationTokenSource cts = new CancellationTokenSource();

		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Task.Run(() => Send(postData, headers));
		}

		async Task Send(byte[] postData, Dictionary<string, string> hs)
		{
			try
			{
				var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, WebStandIn.Route(url));
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (hs != null)
					foreach (var h in hs)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						{
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using (var res = await WebStandIn.Client.SendAsync(req, cts.Token))
				{
					var d = new Dictionary<string, string>();
					d["STATUS"] = string.Format("HTTP/{0} {1} {2}", res.Version, (int)res.StatusCode, res.ReasonPhrase);
					foreach (var h in res.Headers) d[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in res.Content.Headers) d[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					data = await res.Content.ReadAsByteArrayAsync();
					headers = d;
					if ((int)res.StatusCode >= 400) err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				err = string.IsNullOrEmpty(e.Message) ? "Cannot connect to destination host" : e.Message;
			}
			done = true;
		}

		// A coroutine polling an unfinished request waits for it (at most the client timeout), so fixed-step runs stay repeatable.
		public override bool keepWaiting
		{
			get
			{
				if (!done) task.Wait(TimeSpan.FromSeconds(11));
				global::WebStandIn.Server.Flush();
				return !done;
			}
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public Dictionary<string, string> responseHeaders { get { return done && headers != null ? headers : new Dictionary<string, string>(); } }

		public string text
		{
			get
			{
				if (!done || data == null) return "";
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		// A blank placeholder of the image's size (read from a PNG header, else 2x2); null when the download failed.
		public Texture2D texture
		{
			get
			{
				if (tex == null && done && string.IsNullOrEmpty(err) && data != null)
				{
					int w = 2, h = 2;
					if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
					{
						w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
						h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
					}
					tex = new Texture2D(w, h);
				}
				return tex;
			}
		}

		public static string EscapeURL(string s)
		{
			return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8);
		}

		public void Dispose()
		{
			if (!done) cts.Cancel();
		}
	}
}

namespace UnityEngine.Networking
{
	// src only imports this namespace; a type makes it exist.
	public static class NamespacePlaceholder { }
}
