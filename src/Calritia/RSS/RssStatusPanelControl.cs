using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace Calritia.RSS
{
	/// <summary>
	/// Matches RssStatusPanel.AddFeed so the call can be marshalled with BeginInvoke.
	/// </summary>
	internal delegate void FeedReadHandler(string url, string title, ArrayList headlines);

	/// <SUMMARY>
	/// Puts a news panel into a status bar and fills it from the product's
	/// feed and the subscribed feeds. Due to the not-so-insubstantial penalty
	/// a Web Request takes, each feed is read asynchronously
	/// </SUMMARY>
	internal sealed class RssStatusPanelControl : Component, ISupportInitialize
	{
		#region Fields & Inits
		RssStatusPanel _panel;
		#endregion

		#region Constructors
		/// <SUMMARY>
		/// Constructor
		/// </SUMMARY>
		public RssStatusPanelControl(IContainer container)
		{
			container.Add(this);
		}
		#endregion

		#region Properties
		public bool Categorise { get; set; }
		public Icon CustomerIcon { get; set; }
		public string CompanyRegistrationEmail { get; set; }
		public string RssFeedUrl { get; set; }
		public StatusBar StatusBar { get; set; }
		#endregion

		#region ISupportInitialize
		public void BeginInit()
		{}

		public void EndInit()
		{
			// The panel is built only here, after the designer has set the properties. StatusBar
			// must be set by then, and Fetch must not run before this or the callback finds no
			// panel.
			_panel = new RssStatusPanel(this);
			_panel.Icon = CustomerIcon;
			StatusBar.Panels.Add(_panel);
		}
		#endregion

		#region Fetch the feeds
		/// <SUMMARY>
		/// Reads the product's feed and each subscribed feed
		/// </SUMMARY>
		public void Fetch()
		{
			// Reading Feeds also re-adds the built-in news feed to the registry. The product's
			// feed is requested first, but responses can arrive in any order.
			ArrayList urls = new ArrayList(RssUtils.Feeds);
			urls.Insert(0,RssFeedUrl);

			foreach(string url in urls)
			{
				try
				{
					// A malformed or unsupported address throws here. It is logged and the other
					// feeds still go ahead.
					WebRequest request = WebRequest.Create(url);
					// The request is passed as the state so the callback can recover it and its
					// address.
					request.BeginGetResponse(new AsyncCallback(Request_Updated),request);
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
		}

		private void Request_Updated(IAsyncResult ar)
		{
			// Runs on a worker thread, so no control may be touched directly here.
			WebRequest request = (WebRequest)ar.AsyncState;
			string url = request.RequestUri.OriginalString;
			XmlDocument doc = new XmlDocument();
			try
			{
				WebResponse response = request.EndGetResponse(ar);
				try { doc.Load(response.GetResponseStream()); }
				finally { response.Close(); }

				// Take the headlines
				ArrayList headlines = new ArrayList();
				// Only the RSS 2.0 layout is read. Other formats give an empty headline list.
				foreach(XmlNode item in doc.SelectNodes("/rss/channel/item"))
					headlines.Add(new DictionaryEntry(TextOf(item,"title"),TextOf(item,"link")));

				// BeginInvoke runs AddFeed on the status bar's thread.
				StatusBar.BeginInvoke(new FeedReadHandler(_panel.AddFeed),new object[] {url,TextOf(doc,"/rss/channel/title"),headlines});
			}
			catch(Exception ex)
			{
				Console.WriteLine(url+": "+ex.Message);
			}
		}

		private static string TextOf(XmlNode parent, string xpath)
		{
			XmlNode node = parent.SelectSingleNode(xpath);
			// A missing element gives an empty string, so feeds lacking a title or link still
			// load.
			return node==null ? "" : node.InnerText;
		}
		#endregion
	}
}
