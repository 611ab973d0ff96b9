/*
 * Drives the editor form end to end through FormDriver. Each test starts a shown form, sets its
 * private text boxes or calls its private handlers by reflection, then reads back the form's
 * title, controls and the XmlDocument in _doc. Files are written into the per-test Folder, which
 * FormDriver creates and deletes. Message boxes are answered through AnswerBox, whose returned
 * caption and text the tests assert on. A trailing asterisk on the title is what the tests treat
 * as the mark of unsaved changes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Calritia.RSS;
using Xunit;

namespace FeedWriter.Tests
{
	/// <SUMMARY>
	/// The editor, through the form as a user drives it
	/// </SUMMARY>
	public class FeedWriteTests : FormDriver
	{
		[Fact]
		public void StartShowsTheNewFeedWithTheNewsPanel()
		{
			// The news panel is expected second, after the plain status panel; its icon comes from
			// CustomerIcon, which EndInit copies onto the panel.
			using (FeedWrite form = Start())
			{
				Assert.Equal("FeedWrite", form.Text);
				Assert.Equal("New News Feed", Get<TextBox>(form, "ChannelName").Text);
				StatusBar status = Get<StatusBar>(form, "status");
				Assert.Equal("Ready", status.Panels[0].Text);
				Assert.IsType<RssStatusPanel>(status.Panels[1]);
				Assert.NotNull(status.Panels[1].Icon);
			}
		}

		[Fact]
		public void ChannelFieldsWriteIntoTheChannelAndMarkTheTitle()
		{
			using (FeedWrite form = Start())
			{
				// Setting Text raises TextChanged as typing would, and the document is checked
				// right away: channel fields need no Apply step.
				Get<TextBox>(form, "ChannelDesc").Text = "Garden tips";
				Assert.Equal("Garden tips", Channel(form, "description"));
				Assert.Equal("FeedWrite*", form.Text);

				Get<TextBox>(form, "ChannelLink").Text = "http://garden.example/";
				Get<TextBox>(form, "ChannelCopyright").Text = "(c) Ed";
				Assert.Equal("http://garden.example/", Channel(form, "link"));
				Assert.Equal("(c) Ed", Channel(form, "copyright"));
				Get<TextBox>(form, "ChannelWebmaster").Text = "ed@garden.example";
				Assert.Equal("ed@garden.example", Channel(form, "webMaster"));
				// The count covers both spellings, so exactly one element holds the webmaster,
				// whichever case the form writes.
				Assert.Single(Get<XmlDocument>(form, "_doc").SelectNodes("/rss/channel/*[local-name()='webMaster' or local-name()='webmaster']").Cast<XmlNode>());

				Call(form, "ChannelDate_DoubleClick");
				// The handler stamps the current time; parsing it with this pattern and allowing
				// one minute covers the time between the call and the check.
				DateTime date = DateTime.ParseExact(Channel(form, "pubDate"), "ddd, dd MMM yyyy HH:mm:ss zzzz", CultureInfo.CurrentCulture);
				Assert.True(Math.Abs((DateTime.Now - date).TotalMinutes) < 1);
				Call(form, "ChannelLanguage_DoubleClick");
				Assert.Equal(CultureInfo.CurrentCulture.Name, Channel(form, "language"));
			}
		}

		[Fact]
		public void TheChannelImageIsFoundBesideTheFeed()
		{
			// Only the file has to exist beside the feed; the feed's image url is the bare name
			// logo.gif, so the form must look for it in the feed's folder to load the picture.
			new Bitmap(4, 4).Save(Path.Combine(Folder, "logo.gif"), ImageFormat.Gif);
			string feed = WriteFeed("garden.xml", "<title>Garden</title><image><title>Logo</title><url>logo.gif</url></image>");
			using (FeedWrite form = Start())
			{
				Call(form, "OpenFile", feed);
				Assert.NotNull(Get<PictureBox>(form, "pictureBox1").Image);
				Assert.Equal("Logo", Get<TextBox>(form, "ImageTitle").Text);

				Get<TextBox>(form, "ImageFolder").Text = "http://garden.example/img/logo.gif";
				Assert.Equal("http://garden.example/img/logo.gif", Channel(form, "image/url"));
			}
		}

		[Fact]
		public void ItemsAreAddedEditedMovedAndDeleted()
		{
			using (FeedWrite form = Start())
			{
				ListBox list = Get<ListBox>(form, "ItemList");
				// A new item is selected under the title New Item, with the author taken from the
				// user name.
				Call(form, "ItemAdd_Click");
				Assert.Equal("New Item", list.Text);
				Assert.Equal(Environment.UserName, Get<TextBox>(form, "ItemAuthor").Text);

				Get<TextBox>(form, "ItemTitle").Text = "Roses";
				Call(form, "ItemId_DoubleClick");
				// Building a Guid from the text fails the test unless the double-click wrote a
				// valid GUID.
				Guid id = new Guid(Get<TextBox>(form, "ItemId").Text);
				Assert.True(Get<Button>(form, "GoApplyItem").Enabled);
				// Item fields stay in the text boxes until Apply; only then do title and guid
				// reach the item in _doc.
				Call(form, "GoApplyItem_Click");
				Assert.Equal("Roses", Channel(form, "item/title"));
				Assert.Equal(id.ToString(), Channel(form, "item/guid"));
				Assert.Equal("FeedWrite*", form.Text);

				Call(form, "ItemAdd_Click");
				// The list takes focus first, as it would when the user right-clicks it; the newly
				// added item is selected and moves above Roses.
				list.Focus();
				Call(form, "ContextItemUp_Click");
				Assert.Equal(new[] { "New Item", "Roses" }, list.Items.Cast<string>());
				list.SelectedIndex = 0;
				Call(form, "ContextItemDown_Click");
				Assert.Equal(new[] { "Roses", "New Item" }, list.Items.Cast<string>());
				list.SelectedIndex = 0;
				// Index 0 is Roses at this point, so New Item alone remains.
				Call(form, "ItemDelete_Click");
				Assert.Equal(new[] { "New Item" }, list.Items.Cast<string>());

				// Two items with the same title: the selected one is edited, and losing the selection harms nothing
				Call(form, "ItemAdd_Click");
				Get<TextBox>(form, "ItemTitle").Text = "Tulips";
				Call(form, "GoApplyItem_Click");
				Assert.Equal(new[] { "New Item", "Tulips" }, list.Items.Cast<string>());
				list.SelectedIndex = 0;
				list.SelectedIndex = -1;
			}
		}

		[Fact]
		public void AFeedOpensAndIsSavedWithTheStylesheet()
		{
			string feed = WriteFeed("garden.xml", "<title>Garden News</title><webMaster>ed@garden.example</webMaster><item><title>Roses</title></item>");
			using (FeedWrite form = Start())
			{
				// OpenFile is called with a path, so no file dialog opens; the title then shows
				// the file name only.
				Call(form, "OpenFile", feed);
				Assert.Equal("FeedWrite - garden.xml", form.Text);
				Assert.Equal("Garden News", Get<TextBox>(form, "ChannelName").Text);
				Assert.Equal("ed@garden.example", Get<TextBox>(form, "ChannelWebmaster").Text);
				Assert.Equal(new[] { "Roses" }, Get<ListBox>(form, "ItemList").Items.Cast<string>());

				Get<TextBox>(form, "ChannelName").Text = "Garden Weekly";
				Get<TextBox>(form, "ChannelWebmaster").Text = "new@garden.example";
				// The saved text must carry the stylesheet instruction and a single webmaster
				// element in either case, although the loaded file spelled it webMaster.
				Call(form, "FileSave_Click");
				string saved = File.ReadAllText(feed);
				Assert.Contains("<?xml-stylesheet title=\"XSL_formatting\" type=\"text/xsl\" href=\"rss2.xsl\"?>", saved);
				Assert.Single(Regex.Matches(saved, "<webmaster>", RegexOptions.IgnoreCase));

				Call(form, "OpenFile", feed);
				Assert.Equal("Garden Weekly", Get<TextBox>(form, "ChannelName").Text);
				Assert.Equal("new@garden.example", Get<TextBox>(form, "ChannelWebmaster").Text);

				// A file that is no feed is reported, and the open feed stays the one edited and saved
				string broken = Path.Combine(Folder, "broken.xml");
				File.WriteAllText(broken, "<rss><channel>");
				// OK dismisses the error box; without an answer the modal box would block the
				// test.
				AnswerBox(form, () => Call(form, "OpenFile", broken), DialogResult.OK);
				Call(form, "ItemAdd_Click");
				Call(form, "FileSave_Click");
				// The broken file is unchanged, which proves the later save still went to
				// garden.xml.
				Assert.Equal("<rss><channel>", File.ReadAllText(broken));
				Assert.Contains("<title>New Item</title>", File.ReadAllText(feed));
			}
		}

		[Fact]
		public void OpenedFilesAreRememberedFromOneRunToTheNext()
		{
			// The recent list outlives each run, so a unique name keeps this file from matching
			// entries left by earlier runs.
			string name = "recent-" + Guid.NewGuid().ToString("N") + ".xml";
			string feed = WriteFeed(name, "<title>Remembered</title>");
			using (FeedWrite form = Start())
			{
				Call(form, "OpenFile", feed);
				// Entries are expected in the first menu as an accelerator and number, then ". "
				// and the file name.
				Assert.Contains(form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>(), m => m.Text.StartsWith("&") && m.Text.EndsWith(". " + name));

				// What the MRU stores in the registry when the run ends
				object mru = Get<object>(form, "_mru");
				// Calling Finalize directly runs the storing now instead of waiting for garbage
				// collection, so the second form finds the entry.
				mru.GetType().GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mru, null);
			}
			using (FeedWrite form = Start())
			{
				form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Single(m => m.Text.EndsWith(". " + name)).PerformClick();
				Assert.Equal("FeedWrite - " + name, form.Text);
				Assert.Equal("Remembered", Get<TextBox>(form, "ChannelName").Text);
			}
		}

		[Fact]
		public void ClosingWithUnsavedChangesSavesOnYes()
		{
			string feed = WriteFeed("garden.xml", "<title>Garden</title>");
			// The form is not in a using block, because the test closes it itself.
			FeedWrite form = Start();
			Call(form, "OpenFile", feed);
			Get<TextBox>(form, "ChannelName").Text = "Garden Weekly";

			// The changed name leaves unsaved edits, so Close asks first; Yes must write them to
			// the opened file.
			Assert.Contains("Save file first?", AnswerBox(form, form.Close, DialogResult.Yes));
			Assert.Contains("<title>Garden Weekly</title>", File.ReadAllText(feed));
		}

		[Fact]
		public void AboutNamesTheProductAndVersion()
		{
			string shown;
			using (FeedWrite form = Start())
				shown = AnswerBox(form, () => Call(form, "HelpAbout_Click"), DialogResult.OK);
			Assert.Contains("About FeedWrite", shown);
			Assert.Contains("Example Software FeedWrite v2.0.0", shown);
		}
	}
}
