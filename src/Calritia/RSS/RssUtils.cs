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
		/// <summary>
		/// Each read makes sure the built-in news feed is subscribed, so it comes back even after
		/// RemoveFeed. Subscriptions are the sub-key names, unescaped back into addresses.
		/// </summary>
		public static string[] Feeds
		{
			get
			{
				// Add the news feed if it doesn't already exist
				// (key names are escaped: Mono's registry takes each '/' for a sub-key)
				if(Array.IndexOf(RssKey.GetSubKeyNames(),Uri.EscapeDataString(CALRITIA_NEWS))<0)
					RssKey.CreateSubKey(Uri.EscapeDataString(CALRITIA_NEWS));

				return Array.ConvertAll(RssKey.GetSubKeyNames(),new Converter<string,string>(Uri.UnescapeDataString));
			}
		}

		public static void RemoveFeed(string url)
		{
			// DeleteSubKey throws if the address is not subscribed.
			RssKey.DeleteSubKey(Uri.EscapeDataString(url));
		}
		#endregion
		#region Registry Utils
		/// <summary>
		/// Returns a new writable handle on each call, creating each missing level of the key one
		/// at a time.
		/// </summary>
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
			// A missing value reads as an empty string.
			return RssKey.GetValue(name,"").ToString();
		}

		internal static void SetOption(string name, string value)
		{
			RssKey.SetValue(name,value);
		}
		#endregion
	}
}
