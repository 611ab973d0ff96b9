// STAND-IN: a small replacement for the vendor's web site (www.vendor.example and
// www.examplesoftware.example), which can't be reached here. FeedWrite reaches it with no
// change to its URLs: started with http_proxy=http://127.0.0.1:PORT, Mono's WebRequest sends
// every request here, with the original host and path in Request.Url.
//   /<host>/<path> kept under stubs/site/  the news feeds, served as they are
//   check.php                              the licence server: always refuses
//   log.php                                the usage log: printed on the console
//   anything else                          404
// Usage: mono VendorSite.exe [port] (8642 when not given)
using System;
using System.IO;
using System.Net;
using System.Text;

namespace VendorSite
{
	/// <SUMMARY>
	/// The stand-in web site
	/// </SUMMARY>
	internal sealed class Program
	{
		static void Main(string[] args)
		{
			string port = args.Length>0 ? args[0] : "8642";
			string site = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location),"site");

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://*:"+port+"/");
			listener.Start();
			Console.WriteLine("Vendor site stand-in on port "+port);

			while(true)
			{
				HttpListenerContext context = listener.GetContext();
				Uri url = context.Request.Url;
				string file = Path.Combine(Path.Combine(site,url.Host),url.AbsolutePath.TrimStart('/'));
				string answer = null;

				if(url.AbsolutePath=="/check.php")
					answer = "The email '"+context.Request.QueryString["email"]+"' is not licensed for "+context.Request.QueryString["app"];
				else if(url.AbsolutePath=="/log.php")
				{
					Console.WriteLine("LOG: product="+context.Request.QueryString["product"]+" email="+context.Request.QueryString["email"]+" user="+context.Request.QueryString["user"]);
					answer = "";
				}
				else if(File.Exists(file))
				{
					answer = File.ReadAllText(file);
					context.Response.ContentType = "text/xml";
				}
				else context.Response.StatusCode = 404;

				Console.WriteLine(context.Response.StatusCode+" "+url);
				byte[] body = Encoding.UTF8.GetBytes(answer==null ? "Not found" : answer);
				context.Response.OutputStream.Write(body,0,body.Length);
				context.Response.Close();
			}
		}
	}
}
