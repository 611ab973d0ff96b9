using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Calritia.RSS;
using Xunit;

namespace FeedWriter.Tests
{
	/// <SUMMARY>
	/// Runs the stand-in of the vendor's web site (stubs/VendorSite) on a free loopback port and
	/// sends the tests' web requests to it, as http_proxy does when a user starts FeedWrite
	/// </SUMMARY>
	public sealed class VendorSite : IDisposable
	{
		readonly Process _site;
		readonly StringBuilder _output = new StringBuilder();
		/// <summary>
		/// Kept so Dispose can put back the proxy that was in place before the fixture.
		/// </summary>
		readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

		public VendorSite()
		{
			// Port 0 lets the system pick a free port. The listener is stopped so the site can
			// bind that port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VendorSite.exe") + "\" " + port);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			_site = Process.Start(start);
			// Output arrives on another thread, so every read and write of the buffer takes the
			// same lock.
			_site.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (_output) _output.AppendLine(e.Data); };
			_site.BeginOutputReadLine();
			// Waits at most 100 × 100 ms = 10 s for the site to report its port, then carries on
			// regardless.
			for (int i = 0; i < 100 && !Output.Contains("on port"); i++) Thread.Sleep(100);
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			// Each form's usage report leaves its response open, holding a connection to the
			// proxy; a user's run has one form, the tests have many
			ServicePointManager.DefaultConnectionLimit = 100;
		}

		public string Output
		{
			get { lock (_output) return _output.ToString(); }
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = _proxy;
			_site.Kill();
		}
	}

	/// <SUMMARY>
	/// The licence check, the usage report and the news panel against the stand-in site
	/// </SUMMARY>
	public class VendorSiteTests : FormDriver, IClassFixture<VendorSite>
	{
		readonly VendorSite _site;

		public VendorSiteTests(VendorSite site)
		{
			_site = site;
		}

		[Fact]
		public void UnlicensedTheEnclosureStaysOffAndTheUseIsReported()
		{
			WithConsole(delegate(StringWriter console)
			{
				using (FeedWrite form = Start())
				{
					WaitFor(() => console.ToString().Contains("CHECK:"));
					// No email has been registered, so the check is made with an empty one.
					Assert.Contains("CHECK:The email '' is not licensed for FeedWrite", console.ToString());
					Assert.False(Get<TextBox>(form, "EnclosureURL").Enabled);
					Call(form, "ItemAdd_Click");
					// While unlicensed, an added item gets no enclosure element.
					Assert.Null(Get<XmlDocument>(form, "_doc").SelectSingleNode("/rss/channel/item/enclosure"));
					WaitFor(() => _site.Output.Contains("LOG: product=FeedWrite email= user="));
				}
			});
		}

		[Fact]
		public void TheNewsPanelListsTheHeadlinesOfBothFeeds()
		{
			using (FeedWrite form = Start())
			{
				RssStatusPanel panel = (RssStatusPanel)Get<StatusBar>(form, "status").Panels[1];
				// Both feeds must have loaded before the text and menus are checked.
				WaitFor(() => panel._feeds.Count == 2);
				Assert.Equal("FeedWrite 2.0 now writes enclosures", panel.Text);
				ClickPanel(form, delegate(Menu menu)
				{
					// The two feed submenus may come in either order, so they are sorted before
					// comparing.
					Assert.Equal(new[] { "Calritia News", "Example Software News" }, Texts(menu).Take(2).OrderBy(t => t));
					Assert.Equal(new[] { "-", "Register..." }, Texts(menu).Skip(2));
					Assert.Contains("Register FeedWrite today", Texts(menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Example Software News")));
					Assert.Contains("Calritia RSS Aggregator 1.2 released", Texts(menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Calritia News")));
				});
			}
		}
	}
}
