/*
 * Checks the status-bar news panel against feed files the tests write. Each test points the form's
 * RssStatusPanelControl at a file URI before showing the form, waits until the asynchronous read
 * has reached the panel, then clicks the panel and inspects or clicks the menu it builds. Opened
 * links are recorded by an xdg-open script placed first on PATH, so no browser starts. A failed
 * read is detected through captured console output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calritia.RSS;
using Xunit;

namespace FeedWriter.Tests
{
	/// <SUMMARY>
	/// The news panel in the status bar, fed from RSS files the tests write
	/// </SUMMARY>
	public class NewsPanelTests : FormDriver
	{
		/// <SUMMARY>
		/// Starts the form with the product's feed at the given file
		/// </SUMMARY>
		static FeedWrite StartWithFeed(string file, bool categorise)
		{
			// The form is built but not yet shown, so the URL and Categorise are in place before
			// Load runs.
			FeedWrite form = new FeedWrite();
			RssStatusPanelControl control = Get<RssStatusPanelControl>(form, "rssControl");
			control.RssFeedUrl = new Uri(file).AbsoluteUri;
			control.Categorise = categorise;
			form.Show();
			return form;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ThePanelShowsTheNewestHeadlineAndOpensTheChosenOne(bool categorise)
		{
			// The third link is not http or https, so Headline_Click drops it and only two lines
			// should ever be recorded.
			string news = WriteFeed("news.xml", "<title>Garden News</title><item><title>Roses bloom</title><link>http://garden.example/roses</link></item><item><title>Tulips</title><link>http://garden.example/tulips</link></item><item><title>Run me</title><link>/bin/true</link></item>");
			string opened = Path.Combine(Folder, "opened");
			// On Unix, Open starts xdg-open by name, so with Folder first on PATH this script runs
			// and appends its argument to the opened file.
			File.WriteAllText(Path.Combine(Folder, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
			Process.Start("chmod", "+x " + Path.Combine(Folder, "xdg-open")).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", Folder + ":" + path);
			try
			{
				using (FeedWrite form = StartWithFeed(news, categorise))
				{
					StatusBarPanel panel = Get<StatusBar>(form, "status").Panels[1];
					WaitFor(() => panel.Text == "Roses bloom");

					ClickPanel(form, delegate(Menu menu)
					{
						// With Categorise the headlines sit in a submenu named after the channel
						// title; without it they go straight into the top menu.
						Menu headlines = categorise ? menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Garden News") : menu;
						Assert.Contains("Roses bloom", Texts(headlines));
						Assert.Contains("Tulips", Texts(headlines));
						Assert.Equal("Register...", Texts(menu).Last());
						headlines.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Run me").PerformClick();
						headlines.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Tulips").PerformClick();
						menu.MenuItems[menu.MenuItems.Count - 1].PerformClick();
					});
					// Each open is a separate process, so the lines can arrive in either order;
					// sorting before the comparison removes that.
					WaitFor(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);
					Assert.Equal(new[] { "http://garden.example/tulips", "mailto:sales@examplesoftware.example" }, File.ReadAllLines(opened).OrderBy(l => l));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void AFeedThatCannotBeReadLeavesThePanelAsItIs()
		{
			string broken = Path.Combine(Folder, "broken.xml");
			// The unclosed channel makes doc.Load throw, so Request_Updated writes the URL and the
			// message to the console and never calls AddFeed.
			File.WriteAllText(broken, "<rss><channel>");
			WithConsole(delegate(StringWriter console)
			{
				using (FeedWrite form = StartWithFeed(broken, true))
				{
					WaitFor(() => console.ToString().Contains(new Uri(broken).AbsoluteUri));
					// With no feed added the text stays at the constructor's News, and the menu
					// holds only the separator and Register....
					Assert.Equal("News", Get<StatusBar>(form, "status").Panels[1].Text);
					ClickPanel(form, menu => Assert.Equal(new[] { "-", "Register..." }, Texts(menu)));
				}
			});
		}
	}
}
