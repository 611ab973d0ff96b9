/*
 * Checks a licence asynchronously against a remote check page, and supplies helpers for MD5 hex
 * hashing, reading a network adapter's MAC address and creating nested registry keys. CheckLicence
 * stores the WebRequest in the instance field and starts it. Request_Updated ends that request,
 * reads the reply and compares it with a hash of the caller's email, URL, app and the current UTC
 * day. It then reports the outcome through the caller's RequestResponseHandler. Because the
 * request is held in one field, a Utils instance supports one pending check at a time.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

using System.Security.Cryptography;
using System.Management;
using Microsoft.Win32;
using Calritia;

namespace Calritia {

	/// <SUMMARY>
	/// Licence check types
	/// </SUMMARY>
	internal enum LICENCE_STATUS
	{
		Not,
		Wrong,
		OK
	}

	/// <summary>
	/// Receives "OK", an exception message, the server's own text, or a not-licensed message.
	/// </summary>
	internal delegate void RequestResponseHandler(object sender, string message);

	/// <SUMMARY>
	/// This is a class to check the licence details against the
	/// remote server. Due to the not-so-insubstantial penalty a Web Request
	/// takes, it is done asynchronously
	/// </SUMMARY>
	internal sealed class Utils
	{
		/// <summary>
		/// Read back by Request_Updated to end the same request, and cleared in its finally block.
		/// </summary>
		WebRequest request;

		#region Constructors
		/// <SUMMARY>
		/// Constructor
		/// </SUMMARY>
		public Utils()
		{}
		#endregion
		#region Static Methods
		public static string GetMACAddress()
		{
			// Create the Params
			ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from Win32_NetworkAdapter");
			ManagementObjectCollection objs = query.Get();
			
			// Returns the first adapter in WMI enumeration order that reports a MACAddress;
			// adapters without one are skipped.
			foreach(ManagementObject m in objs)
			{
				Object res = m["MACAddress"];
				if(res!=null) return res.ToString();
			}

			// Everything else failed, so
			return "";
		}

		/// <summary>
		/// ASCII encoding turns non-ASCII characters into '?' before digesting; the result is 32
		/// uppercase hex characters.
		/// </summary>
		public static string Hash(string data)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(data));
			
			return BytesToHex(hash);
		}

		private static string BytesToHex(byte[] hash)
		{
			StringBuilder sb = new StringBuilder(hash.Length*2);
			// "X2" gives two digits per byte, e.g. 10 becomes "0A".
			for(int x=0;x<hash.Length;x++) sb.Append(hash[x].ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// Opens the path directly if it exists; otherwise it opens or creates the first segment
		/// and recurses on the rest. E.g. "Software\Co\App" with only Software present opens
		/// Software, then creates Co, then App.
		/// </summary>
		internal static RegistryKey FindOrCreateKey(RegistryKey parent, string path)
		{
			RegistryKey ret = parent.OpenSubKey(path,true);
			if(ret!=null) return ret;

			string curPath = path, nextPath="";
			int idx = path.IndexOf("\\",1);
			if(idx>=0) 
			{
				curPath = path.Substring(0,idx);
				nextPath = path.Substring(idx+1);
			}

			// Go down a level
			ret = parent.OpenSubKey(curPath,true);
			if(ret==null) ret = parent.CreateSubKey(curPath);
			if(nextPath!="") ret = FindOrCreateKey(ret,nextPath);
			
			return ret;
		}

		/// <summary>
		/// Passed as the async state so the reply is checked against the same email, URL and app.
		/// </summary>
		private struct REQ_ARGS
		{
			public RequestResponseHandler callback;
			public string email;
			public string url;
			public string app;

			public REQ_ARGS(RequestResponseHandler callback, string email, string url, string app)
			{
				this.callback = callback;
				this.email = email;
				this.url = url;
				this.app = app;
			}
		}

		internal void CheckLicence(RequestResponseHandler licenceChecked, string email,string url, string app)
		{
			request = WebRequest.Create("http://www.vendor.example/check.php?email="+email+"&url="+url+"&app="+app);
			request.BeginGetResponse(new AsyncCallback(Request_Updated),new REQ_ARGS(licenceChecked,email,url,app));
		}

		private void Request_Updated(IAsyncResult ar)
		{
			WebResponse WebResp_ = null;
			REQ_ARGS args = (REQ_ARGS)ar.AsyncState;
			string wwx="";
			try 
			{
				WebResp_ = request.EndGetResponse(ar);
			    Encoding	  encoding      = Encoding.GetEncoding(1252);
			    StreamReader  responseStream = new StreamReader(WebResp_.GetResponseStream(), encoding);
				wwx = responseStream.ReadToEnd();

				responseStream.Close();
			}
			catch(Exception ex)
			{
				if(args.callback!=null) args.callback(this,ex.Message);
				return;
			}
			finally
			{
				request = null;
			}

			// Calculate the hash
			string dt = DateTime.Now.ToUniversalTime().ToString("dd MMM yyyy");
			string txt = args.email+args.url+args.app+dt;
   			// Email, URL, app and the UTC date as "dd MMM yyyy" are uppercased and padded with '*'
   			// to 256 characters. Text already 256 or longer is hashed unpadded, so the server must
   			// hash the same way for the same UTC day.
   			string requiredHash = Hash(txt.ToUpper().PadRight(256,'*'));
		
			if(wwx==requiredHash) args.callback(this,"OK");
			else
			{
				// If we have a string with a space in it
				if(wwx.IndexOf(" ")>-1) args.callback(this,wwx);
				else args.callback(this,"'"+args.url+"' is not licensed for "+args.app); 
			}
		}
		#endregion
	}
}
