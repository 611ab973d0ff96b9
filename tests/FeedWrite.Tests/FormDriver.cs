using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Calritia.RSS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FeedWriter.Tests
{
	/// <SUMMARY>
	/// Drives the real FeedWrite form as Main creates it: shown, so that Load runs,
	/// with its private handlers and fields reached by reflection
	/// </SUMMARY>
	public abstract class FormDriver : IDisposable
	{
		/// <summary>
		/// The handlers and fields the tests reach are private instance members of FeedWrite.
		/// </summary>
		const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own empty folder, and
		/// Dispose deletes it with all it holds.
		/// </summary>
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "feedwrite-" + Guid.NewGuid().ToString("N"));

		protected FormDriver()
		{
			Directory.CreateDirectory(Folder);
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}

		protected static FeedWrite Start()
		{
			FeedWrite form = new FeedWrite();
			form.Show();
			// Lets the messages queued while the form is shown be handled before the test touches
			// it.
			Application.DoEvents();
			return form;
		}

		protected static T Get<T>(FeedWrite form, string field)
		{
			return (T)typeof(FeedWrite).GetField(field, PRIVATE).GetValue(form);
		}

		/// <SUMMARY>
		/// Calls a private method; an event handler gets (null, EventArgs.Empty)
		/// </SUMMARY>
		protected static void Call(FeedWrite form, string method, params object[] args)
		{
			MethodInfo m = typeof(FeedWrite).GetMethod(method, PRIVATE);
			// A two-parameter method called with no arguments is taken as an event handler.
			// Arguments that are given are always passed as they are, as for status_PanelClick.
			m.Invoke(form, m.GetParameters().Length == 2 && args.Length == 0 ? new object[] { null, EventArgs.Empty } : args);
		}

		protected static string Channel(FeedWrite form, string xpath)
		{
			XmlNode node = Get<XmlDocument>(form, "_doc").SelectSingleNode("/rss/channel/" + xpath);
			// A missing node gives null, so a test can assert that an element is absent.
			return node == null ? null : node.InnerText;
		}

		/// <SUMMARY>
		/// Pumps the form's messages until the condition holds, for ten seconds at most
		/// </SUMMARY>
		protected static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			// Checked once more after the loop, so a timeout fails the test instead of letting it
			// run on.
			Assert.True(condition(), "waited 10 seconds in vain");
		}

		/// <SUMMARY>
		/// Takes the step, and runs the action from inside the modal loop of the box or menu
		/// that the step shows; what the action throws is thrown when the step returns
		/// </SUMMARY>
		protected static void WhileShown(Control form, Action step, Action action)
		{
			Exception failed = null;
			ThreadPool.QueueUserWorkItem(delegate
			{
				// Gives the step time to open its box or menu. BeginInvoke then posts the action
				// to the UI thread, which is pumping that modal loop. A box that appears later
				// than this finds the action already run.
				Thread.Sleep(200);
				form.BeginInvoke((MethodInvoker)delegate
				{
					try { action(); }
					catch (Exception ex) { failed = ex; }
				});
			});
			step();
			// The action's exception stays as the inner exception.
			if (failed != null) throw new Exception("while shown", failed);
		}

		/// <SUMMARY>
		/// Takes the step and answers the message box it shows with the given button;
		/// returns the box's caption and message
		/// </SUMMARY>
		protected static string AnswerBox(Control form, Action step, DialogResult answer)
		{
			string seen = null;
			WhileShown(form, step, delegate
			{
				// Takes the first open form that is not FeedWrite, so only one box may be open.
				Form box = Application.OpenForms.Cast<Form>().First(f => !(f is FeedWrite));
				seen = box.Text;
				foreach (FieldInfo f in box.GetType().GetFields(PRIVATE))
					if (f.FieldType == typeof(string)) seen += "|" + f.GetValue(box);
				// Setting DialogResult closes the modal box, and only then does the step return.
				box.DialogResult = answer;
			});
			return seen;
		}

		/// <SUMMARY>
		/// Clicks the panel as a user does and hands the menu it shows to the action, then closes the menu
		/// </SUMMARY>
		protected static void ClickPanel(FeedWrite form, Action<Menu> chosen)
		{
			StatusBar status = Get<StatusBar>(form, "status");
			RssStatusPanel panel = (RssStatusPanel)status.Panels[1];
			WhileShown(form, () => Call(form, "status_PanelClick", status, new StatusBarPanelClickEventArgs(panel, MouseButtons.Left, 1, 5, 5)), delegate
			{
				try { chosen(panel._menu); }
				finally { typeof(ContextMenu).GetMethod("Hide", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel._menu, null); }
			});
		}

		protected static string[] Texts(Menu menu)
		{
			return menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
		}

		/// <SUMMARY>
		/// Runs the body with the console's output going to the writer it is handed
		/// </SUMMARY>
		protected static void WithConsole(Action<StringWriter> body)
		{
			StringWriter console = new StringWriter();
			TextWriter was = Console.Out;
			Console.SetOut(console);
			try { body(console); }
			finally { Console.SetOut(was); }
		}

		protected string WriteFeed(string name, string channel)
		{
			string path = Path.Combine(Folder, name);
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel>" + channel + "</channel></rss>");
			return path;
		}
	}
}
