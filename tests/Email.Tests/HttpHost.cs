using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Email.Tests
{
	/// <summary>
	/// Test HTTP host: serves the files of a folder on 127.0.0.1 through Python's http.server
	/// (GET and HEAD; 404 for a missing file).
	/// <code>
	/// using (HttpHost host = new HttpHost(folder))   // starts /usr/bin/python3 -m http.server on a free port
	/// {
	///     string url = host.Url("page.html");       // http://127.0.0.1:PORT/page.html
	/// }                                             // Dispose kills the server
	/// </code>
	/// HttpHost.FreePort() gives a free port, e.g. for an HttpListener that must take a POST.
	/// </summary>
	internal sealed class HttpHost : IDisposable
	{
		public readonly string Folder;
		public readonly int Port;
		private readonly Process server;

		public HttpHost(string folder)
		{
			Folder = folder;
			Port = FreePort();
			ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "-m http.server " + Port + " --bind 127.0.0.1 --directory \"" + folder + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			server = Process.Start(start);
			server.OutputDataReceived += delegate { };
			server.ErrorDataReceived += delegate { };
			server.BeginOutputReadLine();
			server.BeginErrorReadLine();
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", Port))
					{
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(50);
				}
			}
			Dispose();
			throw new InvalidOperationException("http.server did not start on port " + Port);
		}

		public string Url(string path)
		{
			return "http://127.0.0.1:" + Port + "/" + path;
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			try
			{
				if (!server.HasExited)
				{
					server.Kill();
					server.WaitForExit(5000);
				}
			}
			catch (InvalidOperationException)
			{
			}
		}
	}
}
