using System;
using Microsoft.Win32;
using Calritia;

namespace Calritia.RSS
{
	/// <summary>
	/// Summary description for RssUtils.
	/// </summary>
	internal sealed class RssUtils
	{
		#region Constants
		internal const string CALRITIA_NEWS = "http://www.vendor.example/news.xml";
		#endregion

		#region Subscribe URLs
		public static string[] Feeds
		{
			get
			{
				// Add the news feed if it doesn't already exist
				if(Array.IndexOf(RssKey.GetSubKeyNames(),CALRITIA_NEWS)<0)
					RssKey.CreateSubKey(CALRITIA_NEWS);

				return RssKey.GetSubKeyNames();
			}
		}

		public static void RemoveFeed(string url)
		{
			RssKey.DeleteSubKey(url);
		}
		#endregion
		#region Registry Utils
		internal static RegistryKey RssKey
		{
			get
			{
				// Go in there
				RegistryKey ret = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Calritia\RssAggregator",true);
				if(ret==null)
				{
					// Create the Key
					ret = Registry.CurrentUser.OpenSubKey("SOFTWARE",true);
					if(Array.IndexOf(ret.GetSubKeyNames(),"Calritia")<0) ret.CreateSubKey("Calritia");
					ret = ret.OpenSubKey("Calritia",true);
					
					// Add the product
					if(Array.IndexOf(ret.GetSubKeyNames(),"RssAggregator")<0) ret.CreateSubKey("RssAggregator");
					ret = ret.OpenSubKey("RssAggregator",true);
				}

				return ret;
			}
		}

		internal static string GetOption(string name)
		{
			return RssKey.GetValue(name,"").ToString();
		}

		internal static void SetOption(string name, string value)
		{
			RssKey.SetValue(name,value);
		}
		#endregion
	}
}
