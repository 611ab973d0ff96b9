using System;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using Microsoft.Win32;

namespace Calritia.RSS
{
	/// <SUMMARY>
	/// This is a class to report product usage to the
	/// remote server. Due to the not-so-insubstantial penalty a Web Request
	/// takes, it is done asynchronously
	/// </SUMMARY>
	internal sealed class ActivityMonitor
	{
		#region Fields & Inits
		/// <SUMMARY>
		/// THe request object we actually make
		/// </SUMMARY>
		WebRequest request;
		#endregion
		#region Constructors
		/// <SUMMARY>
		/// Constructor
		/// </SUMMARY>
		 internal ActivityMonitor(string product, string email, string user)
		{
			// Creating the object is enough to send the report. The request starts here and
			// nothing else needs calling.
			request = WebRequest.Create("http://www.vendor.example/log.php?product="+product+"&email="+email+"&user="+user);
			request.BeginGetResponse(new AsyncCallback(Request_Updated),this);
		}
		#endregion

		#region Event
		/// <summary>
		/// Runs on a thread-pool thread. Failures are swallowed because nothing reads the report's
		/// outcome.
		/// </summary>
		private void Request_Updated(IAsyncResult ar)
		{
			try 
			{
				request.EndGetResponse(ar);
			}
			catch(Exception)
			{}
	}
		#endregion
	}
}
