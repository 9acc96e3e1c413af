// Stand-in for the game's web servers: a small HTTP/1.1 file server on 127.0.0.1 (GET and POST by URL path, query ignored, 404 when absent).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace WebStandIn
{
	public class Server
	{
		readonly string root;
		TcpListener listener;
		static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

		// Raised on the server's thread for each request (method, path).
		public event Action<string, string> Requested;

		public Server(string folder) { root = Path.GetFullPath(folder); }

		public string Start()
		{
			var l = listener = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			new Thread(() => Accept(l)) { IsBackground = true, Name = "web stand-in" }.Start();
			return "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
		}

		public void Stop()
		{
			if (listener != null) listener.Stop();
			listener = null;
			Flush();
		}

		// Each request prints `web: METHOD /path` on the main thread when the WWW sees its answer (or at Stop).
		internal static void Flush()
		{
			string s;
			while (lines.TryDequeue(out s)) EngineLoop.Out.WriteLine(s);
		}

		void Accept(TcpListener l)
		{
			try
			{
				while (true)
				{
					var c = l.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ => Serve(c));
				}
			}
			catch (Exception) { }
		}

		static string ReadLine(Stream s)
		{
			var sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0 && b != '\n') if (b != '\r') sb.Append((char)b);
			return b < 0 && sb.Length == 0 ? null : sb.ToString();
		}

		void Serve(TcpClient c)
		{
			try
			{
				using (c)
				using (var s = c.GetStream())
				{
					string[] first = (ReadLine(s) ?? "").Split(' ');
					if (first.Length < 2) return;
					long length = 0;
					string h;
					while (!string.IsNullOrEmpty(h = ReadLine(s)))
						if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
							long.TryParse(h.Substring(15).Trim(), out length);
					var buf = new byte[4096];
					for (int n; length > 0 && (n = s.Read(buf, 0, (int)Math.Min(buf.Length, length))) > 0; ) length -= n;

					string path = Uri.UnescapeDataString(first[1].Split('?')[0]);
					lines.Enqueue("web: " + first[0] + " " + path);
					var r = Requested;
					if (r != null) r(first[0], path);

					string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
					bool found = file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file);
					byte[] body = found ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("Not Found");
					string type = !found ? "text/plain" : file.EndsWith(".json") ? "application/json" : file.EndsWith(".png") ? "image/png"
						: file.EndsWith(".jpg") ? "image/jpeg" : file.EndsWith(".txt") ? "text/plain" : "application/octet-stream";
					byte[] head = Encoding.ASCII.GetBytes(string.Format(
						"HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
						found ? "200 OK" : "404 Not Found", type, body.Length));
					s.Write(head, 0, head.Length);
					if (first[0] != "HEAD") s.Write(body, 0, body.Length);
				}
			}
			catch (Exception) { }
		}
	}
}
