using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace Calritia.RSS
{
	internal delegate void FeedReadHandler(string url, string title, ArrayList headlines);

	/// <SUMMARY>
	/// Puts a news panel into a status bar and fills it from the product's
	/// feed and the subscribed feeds. Due to the not-so-insubstantial penalty
	/// a Web Request takes, each feed is read asynchronously
	/// </SUMMARY>
	internal sealed class RssStatusPanelControl : Component, ISupportInitialize
	{
		#region Fields & Inits
		bool _categorise;
		Icon _customerIcon;
		string _companyRegistrationEmail;
		string _rssFeedUrl;
		StatusBar _statusBar;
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
		public bool Categorise
		{
			get { return _categorise; }
			set { _categorise = value; }
		}

		public Icon CustomerIcon
		{
			get { return _customerIcon; }
			set { _customerIcon = value; }
		}

		public string CompanyRegistrationEmail
		{
			get { return _companyRegistrationEmail; }
			set { _companyRegistrationEmail = value; }
		}

		public string RssFeedUrl
		{
			get { return _rssFeedUrl; }
			set { _rssFeedUrl = value; }
		}

		public StatusBar StatusBar
		{
			get { return _statusBar; }
			set { _statusBar = value; }
		}
		#endregion

		#region ISupportInitialize
		public void BeginInit()
		{}

		public void EndInit()
		{
			_panel = new RssStatusPanel(this);
			_panel.Icon = _customerIcon;
			_statusBar.Panels.Add(_panel);
		}
		#endregion

		#region Fetch the feeds
		/// <SUMMARY>
		/// Reads the product's feed and each subscribed feed
		/// </SUMMARY>
		public void Fetch()
		{
			ArrayList urls = new ArrayList(RssUtils.Feeds);
			urls.Insert(0,_rssFeedUrl);

			foreach(string url in urls)
			{
				try
				{
					WebRequest request = WebRequest.Create(url);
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
				foreach(XmlNode item in doc.SelectNodes("/rss/channel/item"))
					headlines.Add(new DictionaryEntry(TextOf(item,"title"),TextOf(item,"link")));

				_statusBar.BeginInvoke(new FeedReadHandler(_panel.AddFeed),new object[] {url,TextOf(doc,"/rss/channel/title"),headlines});
			}
			catch(Exception ex)
			{
				Console.WriteLine(url+": "+ex.Message);
			}
		}

		private static string TextOf(XmlNode parent, string xpath)
		{
			XmlNode node = parent.SelectSingleNode(xpath);
			return node==null ? "" : node.InnerText;
		}
		#endregion
	}
}
