using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The game's own download handling (FileDownloader, as AssetManagerSetupStep uses it) over the BestHTTP stand-in
// against a listener on 127.0.0.1.
public class NetworkTests
{
	public NetworkTests()
	{
		EngineHost.Reset();
	}

	private static int FreeLoopbackPort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// Runs the game's download routine a step per frame up to the bool it ends with.
	private static bool Download(IFileDownloader downloader)
	{
		IEnumerator routine = downloader.Download();
		object yielded = null;
		Assert.True(EngineHost.RunUntil(() => routine.MoveNext() && (yielded = routine.Current) is bool, 10));
		return (bool)yielded;
	}

	[Fact]
	public void DownloadOfA200HandsOverTheBodyText()
	{
		string url = "http://127.0.0.1:" + FreeLoopbackPort() + "/AssetBundles/bundles_v2.txt";
		using (HttpListener server = new HttpListener()) {
			server.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
			server.Start();
			Task serve = server.GetContextAsync().ContinueWith(t => {
				byte[] body = Encoding.UTF8.GetBytes("ui,2048:menus,icons");
				t.Result.Response.OutputStream.Write(body, 0, body.Length);
				t.Result.Response.Close();
			});

			IFileDownloader downloader = FileDownloader.CreateDownloader(url, 10);

			Assert.True(Download(downloader));
			Assert.Equal("ui,2048:menus,icons", downloader.Data);
			serve.Wait();
		}
	}

	[Fact]
	public void DownloadFromAClosedPortFailsWithTheConnectionError()
	{
		// A failed connection still ends the download, with no response and the transport's error.
		IFileDownloader downloader = FileDownloader.CreateDownloader("http://127.0.0.1:" + FreeLoopbackPort() + "/ping.txt", 10);

		Assert.False(Download(downloader));
		Assert.True(downloader.IsError());
		Assert.False(downloader.IsTimeout());
		Assert.NotEqual("none", downloader.ErrorMessage);
	}
}
