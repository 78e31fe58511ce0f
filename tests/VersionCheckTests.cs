/*
 * Starts a local Python web server as an xUnit class fixture shared by every case and points the
 * default web proxy at it. Each case then checks the message that the version menu shows for a
 * served version file. The server serves version.txt from its folder, so each case deletes the
 * file and writes it again before clicking, or leaves it missing to force the error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static JigSawedME_2.Tests.Helpers;

namespace JigSawedME_2.Tests
{
	/// <summary>Runs the website stand-in from stubs/ on a free port, serving a folder of its own.</summary>
	public sealed class Website : IDisposable
	{
		public readonly string Folder = NewFolder();
		readonly Process server;

		public Website()
		{
			// Binding to port 0 lets the system pick a free port, and stopping the listener frees
			// that port for the server.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();

			string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/website.py");
			server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + Folder + "\"")
				{ UseShellExecute = false });
			// The same setting as http_proxy in the README's start command.
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);

			// Waits up to about ten seconds (100 tries of 100 ms) for the server to accept a
			// connection. If it never does, the constructor returns anyway.
			for (int tries = 0; tries < 100; tries++)
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		public void Dispose()
		{
			server.Kill();
		}
	}

	public class VersionCheckTests : IClassFixture<Website>
	{
		readonly Website website;

		public VersionCheckTests(Website website)
		{
			this.website = website;
		}

		[Theory]
		[InlineData("2.6.0\n", "There is a New Version of JigSawedME avaliable at http://www.puzzlesite.example")]
		[InlineData("3.0.0\n", "There is a New Version of JigSawedME avaliable at http://www.puzzlesite.example")]
		[InlineData("2.5.0\n", "Your version of JigSawedME is upto date.")]
		[InlineData("2.4.9\n", "Your version of JigSawedME is upto date.")]
		[InlineData(null, "Error getting version info from website.")]
		public void CheckForNewVersionComparesWithTheWebsite(string served, string message)
		{
			string file = Path.Combine(website.Folder, "version.txt");
			File.Delete(file);
			if (served != null)
				File.WriteAllText(file, served);

			using (AppForm form = NewForm())
			{
				Assert.Equal(message, MessageOf(() => Click(form, "menuCheckVersion")));
			}
		}
	}
}
