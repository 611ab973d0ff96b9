/*
 * Keeps a most-recently-used file list for a WinForms menu, stored as one '|'-separated string in
 * the "MRU" value under HKCU Software\company\app. The constructor loads it into a Hashtable keyed
 * by file name, and Add inserts new paths. UpdateMenu rebuilds numbered items after a separator,
 * and clicking one raises OnMRU with the full path. The list is written back to the registry in
 * the finalizer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace FeedWriter
{
	/// <summary>
	/// Summary description for MRU.
	/// </summary>
	internal sealed class MRU
	{
		#region Event Handlers
		public event MRU_Handler OnMRU;
		#endregion

		/// <summary>
		/// Maps file name to full path, so two paths sharing a file name cannot both be listed.
		/// Menu numbering follows Hashtable order, not insertion order.
		/// </summary>
		Hashtable _menus = new Hashtable();
		readonly string _company;
		readonly string _app;

		#region Construction/Finalization
		public MRU(string companyName,string appName)
		{
			// Grab the current registry date.. if any
			_company = companyName;
			_app = appName;

			// Find the key
			Microsoft.Win32.RegistryKey mruKey = 
				Calritia.Utils.FindOrCreateKey(Microsoft.Win32.Registry.CurrentUser,@"Software\"+companyName+@"\"+appName);

			string mruDat = mruKey.GetValue("MRU","").ToString();

			// Store the MRU
			if(mruDat!="") 
			{
				string[] paths = mruDat.Split('|');

				// Add the paths
				foreach(string p in paths) if(p!="") _menus.Add(Path.GetFileName(p),p);
			}
		}

		~MRU()
		{
			string val = "";
			// Each path gets a trailing '|', e.g. "a|b|"; the constructor skips the empty last
			// piece.
			foreach(string s in _menus.Values) val += s+"|";

			// Store the value
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software").OpenSubKey(_company).OpenSubKey(_app,true);
			rk.SetValue("MRU",val);
		}
		#endregion

		#region Update the menu
		public void UpdateMenu(Menu menu)
		{
			int i;
			int idx = -1;
			for(i=0;i<menu.MenuItems.Count;i++)
			{
				// Earlier MRU items are located by the "&1" prefix of the first numbered entry.
				if(menu.MenuItems[i].Text.StartsWith("&1")) 
				{
					idx = i;
					break;
				}
			}

			if(idx != -1) while(menu.MenuItems.Count >= idx) menu.MenuItems.RemoveAt(menu.MenuItems.Count-1);

			menu.MenuItems.Add(new MenuItem("-"));
			
			// Add the menu items
			ArrayList keys = new ArrayList(_menus.Keys);
			for(int m=0;m<keys.Count;m++) menu.MenuItems.Add(new MenuItem("&"+(m+1).ToString()+". "+keys[m].ToString(),new EventHandler(Menu_Clicked)));
		}
		#endregion

		#region Add a new file
		public void Add(string path)
		{
			// Add to the list
			if(!_menus.Contains(Path.GetFileName(path))) _menus.Add(Path.GetFileName(path),path);
		}
		#endregion

		#region Events
		private void Menu_Clicked(object sender, EventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			if(OnMRU!=null) 
			{
                   // try and find the menu
                   object path = _menus[mi.Text.Substring(mi.Text.IndexOf(". ")+2)];
                   if(path!=null) OnMRU((string)path);
			}
		}

		#endregion
	}

	#region Deliverates
	public delegate void MRU_Handler(string path);
	#endregion
}
