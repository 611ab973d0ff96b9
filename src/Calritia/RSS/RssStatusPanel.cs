using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Calritia.RSS
{
	/// <SUMMARY>
	/// The status bar panel that shows the newest headline and,
	/// when clicked, lists the headlines of every feed read
	/// </SUMMARY>
	internal sealed class RssStatusPanel : StatusBarPanel
	{
		#region Fields & Inits
		/// <summary>
		/// The owning control supplies the product's feed address, the Categorise flag, the status
		/// bar and the registration address.
		/// </summary>
		readonly RssStatusPanelControl _control;

		/// <SUMMARY>
		/// One entry a feed: its channel title, then its headlines (title and link)
		/// </SUMMARY>
		internal readonly ArrayList _feeds = new ArrayList();
		/// <summary>
		/// Once a headline is shown, only the product's own feed can replace it.
		/// </summary>
		bool _hasHeadline = false;
		internal ContextMenu _menu;
		#endregion

		#region Constructors
		/// <SUMMARY>
		/// Constructor
		/// </SUMMARY>
		internal RssStatusPanel(RssStatusPanelControl control)
		{
			_control = control;
			Text = "News";
			AutoSize = StatusBarPanelAutoSize.Contents;
		}
		#endregion

		#region Add a feed
		internal void AddFeed(string url, string title, ArrayList headlines)
		{
			// A feed is listed even with no headlines. When categorised, it then gets an empty
			// submenu.
			_feeds.Add(new DictionaryEntry(title,headlines));

			// The product's own feed has the newest headline, else the first to arrive
			if(headlines.Count>0 && (url==_control.RssFeedUrl || !_hasHeadline))
			{
				Text = ((DictionaryEntry)headlines[0]).Key.ToString();
				_hasHeadline = true;
			}
		}
		#endregion

		#region Events
		public void Panel_Click(object sender, StatusBarPanelClickEventArgs e)
		{
			// A new menu is built on each click, so feeds that arrived since the last click are
			// included.
			_menu = new ContextMenu();
			foreach(DictionaryEntry feed in _feeds)
			{
				Menu parent = _menu;
				// With Categorise on, each feed gets a submenu named after its channel title.
				// Otherwise all headlines go flat into the top menu.
				if(_control.Categorise) parent = _menu.MenuItems.Add(feed.Key.ToString());
				foreach(DictionaryEntry headline in (ArrayList)feed.Value)
					parent.MenuItems.Add(headline.Key.ToString(),new EventHandler(Headline_Click)).Tag = headline.Value;
			}
			_menu.MenuItems.Add("-");
			_menu.MenuItems.Add("Register...",new EventHandler(Register_Click));

			_menu.Show(_control.StatusBar,new Point(e.X,e.Y));
		}

		private void Headline_Click(object sender, EventArgs e)
		{
			// The link comes from a remote feed: open web addresses only
			Uri link;
			if(Uri.TryCreate((string)((MenuItem)sender).Tag,UriKind.Absolute,out link) && (link.Scheme==Uri.UriSchemeHttp || link.Scheme==Uri.UriSchemeHttps))
				Open(link.AbsoluteUri);
		}

		private void Register_Click(object sender, EventArgs e)
		{
			Open("mailto:"+_control.CompanyRegistrationEmail);
		}

		/// <SUMMARY>
		/// Opens the address in the default browser or mail program
		/// </SUMMARY>
		private static void Open(string url)
		{
			try
			{
				// On Unix the address goes to xdg-open so the desktop's default handler opens it.
				if(Environment.OSVersion.Platform==PlatformID.Unix) Process.Start("xdg-open",url);
				else Process.Start(url);
			}
			catch(Exception ex)
			{
				// A failure to open is only logged to the console.
				Console.WriteLine(ex.Message);
			}
		}
		#endregion
	}
}
