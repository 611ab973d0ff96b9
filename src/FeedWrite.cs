/*
 * Edits an RSS 2.0 feed held in one XmlDocument, which serves as the single model behind the form.
 * Channel text boxes write into the document on every edit. Item boxes act as a buffer: the first
 * keystroke locks the item list, and Apply rebuilds the selected item element from the boxes. A
 * trailing "*" on the window title marks unsaved changes, and the closing prompt reads it. The
 * _isupdating flag is raised while code fills the boxes, so those fills neither write back nor
 * mark the feed dirty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using System.Resources;
using Calritia.RSS;
using Calritia;

namespace FeedWriter {
	public sealed class FeedWrite : System.Windows.Forms.Form {
		/// <summary>
		/// Shared by the double-click handlers and ItemAdd, so every generated pubDate uses the
		/// same day-name, day, month, year and time pattern.
		/// </summary>
		private const string DATE_FORMAT = "ddd, dd MMM yyyy HH:mm:ss zzzz";
		/// <summary>
		/// Template loaded by Form1_Load as the starting document; its stylesheet instruction
		/// matches the one FileSave inserts into documents that lack it.
		/// </summary>
		private static string NEW_FEED = @"<?xml version=""1.0"" encoding=""Windows-1252""?><?xml-stylesheet title=""XSL_formatting"" type=""text/xsl"" href=""rss2.xsl""?><rss version=""2.0"">  <channel>    <title>New News Feed</title>    <description/>    <link>http://</link>    <language>en-US</language>    <webMaster/>    <copyright>Copyright (c)2005 XXXXX Ltd</copyright>    <pubDate/>    <image>      <url/>    </image>  </channel></rss>";
		/// <summary>
		/// The model edited by every handler; OpenFile replaces it only after the new file has
		/// loaded successfully.
		/// </summary>
		private XmlDocument _doc;
		/// <summary>
		/// Stays null until Open or Save As succeeds; FileSave uses an empty or null value to fall
		/// through to Save As.
		/// </summary>
		private string _filename;
		private RssStatusPanelControl rssControl;
		/// <summary>
		/// Raised while ShowData or ItemList_SelectedIndexChanged fills boxes, so the TextChanged
		/// handlers ignore those programmatic changes.
		/// </summary>
		private bool _isupdating = false;
		/// <summary>
		/// Set only by onCheck when the licence reply is "OK"; _licenceChecked ensures the check is
		/// requested once per run.
		/// </summary>
		private bool _isLicensed = false;
		private bool _licenceChecked = false;
		private MRU _mru;
		private StatusBar status;
		private System.Windows.Forms.StatusBarPanel statusText;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox ChannelName;
		private System.Windows.Forms.TextBox ChannelDesc;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox ChannelLink;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox ChannelLanguage;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox ChannelWebmaster;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox ChannelCopyright;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox ChannelDate;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListBox ItemList;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox ItemTitle;
		private System.Windows.Forms.TextBox ItemDesc;
		private System.Windows.Forms.TextBox ItemAuthor;
		private System.Windows.Forms.TextBox ItemDate;
		private System.Windows.Forms.TextBox ItemLink;
		private System.Windows.Forms.TextBox ItemId;
		private System.Windows.Forms.Button GoApplyItem;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem HelpAbout;
		private System.Windows.Forms.MenuItem FileOpen;
		private System.Windows.Forms.MenuItem FileSave;
		private System.Windows.Forms.MenuItem FileSaveAs;
		private System.Windows.Forms.MenuItem FileExit;
		private System.Windows.Forms.MenuItem ItemAdd;
		private System.Windows.Forms.MenuItem ItemDelete;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox ImageTitle;
		private System.Windows.Forms.TextBox ImageFolder;
		private System.Windows.Forms.Label label16;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem ContextAddItem;
		private System.Windows.Forms.MenuItem ContextDeleteItem;
		private System.Windows.Forms.MenuItem ContextItemUp;
		private System.Windows.Forms.MenuItem ContextItemDown;
		private System.Windows.Forms.TextBox EnclosureURL;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.TextBox ItemCategory;

		public FeedWrite() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Clearing _doc releases the document even when disposing is false.
			if (disposing && (components != null)) components.Dispose();
			_doc = null;
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ImageFolder = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.ImageTitle = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label14 = new System.Windows.Forms.Label();
			this.ChannelDate = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.ChannelCopyright = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.ChannelWebmaster = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.ChannelLanguage = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.ChannelLink = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.ChannelDesc = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ChannelName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.GoApplyItem = new System.Windows.Forms.Button();
			this.ItemId = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.ItemLink = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.ItemDate = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.ItemAuthor = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.ItemDesc = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.ItemTitle = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.ItemList = new System.Windows.Forms.ListBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.FileOpen = new System.Windows.Forms.MenuItem();
			this.FileSave = new System.Windows.Forms.MenuItem();
			this.FileSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.FileExit = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.HelpAbout = new System.Windows.Forms.MenuItem();
			this.ItemAdd = new System.Windows.Forms.MenuItem();
			this.ItemDelete = new System.Windows.Forms.MenuItem();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.ContextAddItem = new System.Windows.Forms.MenuItem();
			this.ContextDeleteItem = new System.Windows.Forms.MenuItem();
			this.ContextItemUp = new System.Windows.Forms.MenuItem();
			this.ContextItemDown = new System.Windows.Forms.MenuItem();
			this.EnclosureURL = new System.Windows.Forms.TextBox();
			this.label17 = new System.Windows.Forms.Label();
			this.ItemCategory = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.status = new System.Windows.Forms.StatusBar();
			this.statusText = new System.Windows.Forms.StatusBarPanel();
			this.rssControl = new Calritia.RSS.RssStatusPanelControl(this.components);
			((System.ComponentModel.ISupportInitialize)(this.rssControl)).BeginInit();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.ImageFolder);
			this.panel1.Controls.Add(this.label16);
			this.panel1.Controls.Add(this.ImageTitle);
			this.panel1.Controls.Add(this.label15);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.label14);
			this.panel1.Controls.Add(this.ChannelDate);
			this.panel1.Controls.Add(this.label7);
			this.panel1.Controls.Add(this.ChannelCopyright);
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.ChannelWebmaster);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.ChannelLanguage);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.ChannelLink);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.ChannelDesc);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.ChannelName);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(512, 232);
			this.panel1.TabIndex = 0;
			// 
			// ImageFolder
			// 
			this.ImageFolder.Location = new System.Drawing.Point(256, 200);
			this.ImageFolder.Name = "ImageFolder";
			this.ImageFolder.Size = new System.Drawing.Size(240, 20);
			this.ImageFolder.TabIndex = 19;
			this.ImageFolder.Text = "";
			this.toolTip1.SetToolTip(this.ImageFolder, "The Folder that the image will be stored on the internet");
			this.ImageFolder.TextChanged += new System.EventHandler(this.ImageFolder_TextChanged);
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(176, 200);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(72, 23);
			this.label16.TabIndex = 18;
			this.label16.Text = "Image URL";
			// 
			// ImageTitle
			// 
			this.ImageTitle.Location = new System.Drawing.Point(256, 176);
			this.ImageTitle.Name = "ImageTitle";
			this.ImageTitle.Size = new System.Drawing.Size(240, 20);
			this.ImageTitle.TabIndex = 17;
			this.ImageTitle.Text = "";
			this.toolTip1.SetToolTip(this.ImageTitle, "The title of the image (optional)");
			this.ImageTitle.TextChanged += new System.EventHandler(this.ImageTitle_TextChanged);
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(176, 176);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(40, 23);
			this.label15.TabIndex = 16;
			this.label15.Text = "Title";
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Location = new System.Drawing.Point(112, 176);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(56, 50);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 15;
			this.pictureBox1.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox1, "The logo of the news feed.  Double click to set.");
			this.pictureBox1.DoubleClick += new System.EventHandler(this.pictureBox1_DoubleClick);
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(8, 176);
			this.label14.Name = "label14";
			this.label14.TabIndex = 14;
			this.label14.Text = "Image";
			// 
			// ChannelDate
			// 
			this.ChannelDate.Location = new System.Drawing.Point(112, 152);
			this.ChannelDate.Name = "ChannelDate";
			this.ChannelDate.Size = new System.Drawing.Size(384, 20);
			this.ChannelDate.TabIndex = 13;
			this.ChannelDate.Text = "";
			this.toolTip1.SetToolTip(this.ChannelDate, "The publishing date of the entire news feed.  Double-click to enter the current d" +
				"ate and time");
			this.ChannelDate.TextChanged += new System.EventHandler(this.ChannelDate_TextChanged);
			this.ChannelDate.DoubleClick += new System.EventHandler(this.ChannelDate_DoubleClick);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 152);
			this.label7.Name = "label7";
			this.label7.TabIndex = 12;
			this.label7.Text = "Date";
			// 
			// ChannelCopyright
			// 
			this.ChannelCopyright.Location = new System.Drawing.Point(112, 128);
			this.ChannelCopyright.Name = "ChannelCopyright";
			this.ChannelCopyright.Size = new System.Drawing.Size(384, 20);
			this.ChannelCopyright.TabIndex = 11;
			this.ChannelCopyright.Text = "";
			this.toolTip1.SetToolTip(this.ChannelCopyright, "The copyright notice");
			this.ChannelCopyright.TextChanged += new System.EventHandler(this.ChannelCopyright_TextChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 128);
			this.label6.Name = "label6";
			this.label6.TabIndex = 10;
			this.label6.Text = "Copyright";
			// 
			// ChannelWebmaster
			// 
			this.ChannelWebmaster.Location = new System.Drawing.Point(112, 104);
			this.ChannelWebmaster.Name = "ChannelWebmaster";
			this.ChannelWebmaster.Size = new System.Drawing.Size(384, 20);
			this.ChannelWebmaster.TabIndex = 9;
			this.ChannelWebmaster.Text = "";
			this.toolTip1.SetToolTip(this.ChannelWebmaster, "The email address of the person responsible for the news feed");
			this.ChannelWebmaster.TextChanged += new System.EventHandler(this.ChannelWebmaster_TextChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 104);
			this.label5.Name = "label5";
			this.label5.TabIndex = 8;
			this.label5.Text = "Web Master Email";
			// 
			// ChannelLanguage
			// 
			this.ChannelLanguage.Location = new System.Drawing.Point(112, 80);
			this.ChannelLanguage.Name = "ChannelLanguage";
			this.ChannelLanguage.Size = new System.Drawing.Size(384, 20);
			this.ChannelLanguage.TabIndex = 7;
			this.ChannelLanguage.Text = "";
			this.toolTip1.SetToolTip(this.ChannelLanguage, "The language that the news feed is written in.  Double-click to set to the curren" +
				"t language");
			this.ChannelLanguage.TextChanged += new System.EventHandler(this.ChannelLanguage_TextChanged);
			this.ChannelLanguage.DoubleClick += new System.EventHandler(this.ChannelLanguage_DoubleClick);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 80);
			this.label4.Name = "label4";
			this.label4.TabIndex = 6;
			this.label4.Text = "Language";
			// 
			// ChannelLink
			// 
			this.ChannelLink.Location = new System.Drawing.Point(112, 56);
			this.ChannelLink.Name = "ChannelLink";
			this.ChannelLink.Size = new System.Drawing.Size(384, 20);
			this.ChannelLink.TabIndex = 5;
			this.ChannelLink.Text = "";
			this.toolTip1.SetToolTip(this.ChannelLink, "The home page of the owner of the news feed");
			this.ChannelLink.TextChanged += new System.EventHandler(this.ChannelLink_TextChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "Home Page";
			// 
			// ChannelDesc
			// 
			this.ChannelDesc.Location = new System.Drawing.Point(112, 32);
			this.ChannelDesc.Name = "ChannelDesc";
			this.ChannelDesc.Size = new System.Drawing.Size(384, 20);
			this.ChannelDesc.TabIndex = 3;
			this.ChannelDesc.Text = "";
			this.toolTip1.SetToolTip(this.ChannelDesc, "A description of the news feed");
			this.ChannelDesc.TextChanged += new System.EventHandler(this.ChannelDesc_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Description";
			// 
			// ChannelName
			// 
			this.ChannelName.Location = new System.Drawing.Point(112, 8);
			this.ChannelName.Name = "ChannelName";
			this.ChannelName.Size = new System.Drawing.Size(384, 20);
			this.ChannelName.TabIndex = 1;
			this.ChannelName.Text = "";
			this.toolTip1.SetToolTip(this.ChannelName, "The title of the news feed");
			this.ChannelName.TextChanged += new System.EventHandler(this.ChannelName_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Name";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.GoApplyItem);
			this.panel2.Controls.Add(this.EnclosureURL);
			this.panel2.Controls.Add(this.label17);
			this.panel2.Controls.Add(this.ItemId);
			this.panel2.Controls.Add(this.label13);
			this.panel2.Controls.Add(this.ItemLink);
			this.panel2.Controls.Add(this.label12);
			this.panel2.Controls.Add(this.ItemDate);
			this.panel2.Controls.Add(this.label11);
			this.panel2.Controls.Add(this.ItemAuthor);
			this.panel2.Controls.Add(this.label18);
			this.panel2.Controls.Add(this.ItemCategory);
			this.panel2.Controls.Add(this.label10);
			this.panel2.Controls.Add(this.ItemDesc);
			this.panel2.Controls.Add(this.label9);
			this.panel2.Controls.Add(this.ItemTitle);
			this.panel2.Controls.Add(this.label8);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 232);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(512, 267);
			this.panel2.TabIndex = 1;
			this.panel2.Enabled = false;
			// 
			// GoApplyItem
			// 
			this.GoApplyItem.Enabled = false;
			this.GoApplyItem.Location = new System.Drawing.Point(424, 250);
			this.GoApplyItem.Name = "GoApplyItem";
			this.GoApplyItem.Size = new System.Drawing.Size(72, 20);
			this.GoApplyItem.TabIndex = 27;
			this.GoApplyItem.Text = "&Apply";
			this.GoApplyItem.Click += new System.EventHandler(this.GoApplyItem_Click);
			// 
			// ItemId
			// 
			this.ItemId.Location = new System.Drawing.Point(296, 204);
			this.ItemId.Name = "ItemId";
			this.ItemId.Size = new System.Drawing.Size(200, 20);
			this.ItemId.TabIndex = 25;
			this.ItemId.Text = "";
			this.toolTip1.SetToolTip(this.ItemId, "The unique id of the article.  This should be unique across all articles ever pub" +
				"lished in this news feed.  Double-click for a default ID");
			this.ItemId.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			this.ItemId.DoubleClick += new System.EventHandler(this.ItemId_DoubleClick);
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(192, 204);
			this.label13.Name = "label13";
			this.label13.TabIndex = 24;
			this.label13.Text = "Id";
			// 
			// ItemLink
			// 
			this.ItemLink.Location = new System.Drawing.Point(296, 132);
			this.ItemLink.Name = "ItemLink";
			this.ItemLink.Size = new System.Drawing.Size(200, 20);
			this.ItemLink.TabIndex = 23;
			this.ItemLink.Text = "";
			this.toolTip1.SetToolTip(this.ItemLink, "The link to the complete article, or related web page");
			this.ItemLink.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(192, 132);
			this.label12.Name = "label12";
			this.label12.TabIndex = 22;
			this.label12.Text = "Link";
			// 
			// ItemDate
			// 
			this.ItemDate.Location = new System.Drawing.Point(296, 180);
			this.ItemDate.Name = "ItemDate";
			this.ItemDate.Size = new System.Drawing.Size(200, 20);
			this.ItemDate.TabIndex = 21;
			this.ItemDate.Text = "";
			this.toolTip1.SetToolTip(this.ItemDate, "The date of publication of the article (optional).  Double-click to enter the cur" +
				"rent date and time");
			this.ItemDate.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			this.ItemDate.DoubleClick += new System.EventHandler(this.ItemDate_DoubleClick);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(192, 180);
			this.label11.Name = "label11";
			this.label11.TabIndex = 20;
			this.label11.Text = "Date";
			// 
			// ItemAuthor
			// 
			this.ItemAuthor.Location = new System.Drawing.Point(296, 156);
			this.ItemAuthor.Name = "ItemAuthor";
			this.ItemAuthor.Size = new System.Drawing.Size(200, 20);
			this.ItemAuthor.TabIndex = 19;
			this.ItemAuthor.Text = "";
			this.toolTip1.SetToolTip(this.ItemAuthor, "The author of the article (optional)");
			this.ItemAuthor.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(192, 156);
			this.label10.Name = "label10";
			this.label10.TabIndex = 18;
			this.label10.Text = "Author";
			// 
			// ItemDesc
			// 
			this.ItemDesc.Location = new System.Drawing.Point(296, 20);
			this.ItemDesc.Multiline = true;
			this.ItemDesc.Name = "ItemDesc";
			this.ItemDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ItemDesc.Size = new System.Drawing.Size(200, 80);
			this.ItemDesc.TabIndex = 17;
			this.ItemDesc.Text = "";
			this.toolTip1.SetToolTip(this.ItemDesc, "A description of what the article is about");
			this.ItemDesc.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(192, 20);
			this.label9.Name = "label9";
			this.label9.TabIndex = 16;
			this.label9.Text = "Description";
			// 
			// ItemTitle
			// 
			this.ItemTitle.Location = new System.Drawing.Point(296, 0);
			this.ItemTitle.Name = "ItemTitle";
			this.ItemTitle.Size = new System.Drawing.Size(200, 20);
			this.ItemTitle.TabIndex = 15;
			this.ItemTitle.Text = "";
			this.toolTip1.SetToolTip(this.ItemTitle, "The title of the article");
			this.ItemTitle.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(192, 0);
			this.label8.Name = "label8";
			this.label8.TabIndex = 14;
			this.label8.Text = "Title";
			// 
			// ItemList
			// 
			this.ItemList.ContextMenu = this.contextMenu1;
			this.ItemList.Dock = System.Windows.Forms.DockStyle.Left;
			this.ItemList.Location = new System.Drawing.Point(0, 0);
			this.ItemList.Name = "ItemList";
			this.ItemList.Size = new System.Drawing.Size(184, 264);
			this.ItemList.TabIndex = 0;
			this.toolTip1.SetToolTip(this.ItemList, "The list of articles.  Select an article to edit it.  Use the Item menu to add a" +
				"nd delete articles");
			this.ItemList.SelectedIndexChanged += new System.EventHandler(this.ItemList_SelectedIndexChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																 this.menuItem1,
																 this.menuItem7,
																 this.HelpAbout});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
															this.FileOpen,
															this.FileSave,
															this.FileSaveAs,
															this.menuItem5,
															this.FileExit});
			this.menuItem1.Text = "&File";
			// 
			// FileOpen
			// 
			this.FileOpen.Index = 0;
			this.FileOpen.Text = "&Open...";
			this.FileOpen.Click += new System.EventHandler(this.FileOpen_Click);
			// 
			// FileSave
			// 
			this.FileSave.Index = 1;
			this.FileSave.Text = "&Save";
			this.FileSave.Click += new System.EventHandler(this.FileSave_Click);
			// 
			// FileSaveAs
			// 
			this.FileSaveAs.Index = 2;
			this.FileSaveAs.Text = "Save &As...";
			this.FileSaveAs.Click += new System.EventHandler(this.FileSaveAs_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 3;
			this.menuItem5.Text = "-";
			// 
			// FileExit
			// 
			this.FileExit.Index = 4;
			this.FileExit.Text = "E&xit";
			this.FileExit.Click += new System.EventHandler(this.FileExit_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 1;
			this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
															this.ItemAdd,
															this.ItemDelete});
			this.menuItem7.Text = "&Item";
			// 
			// ItemAdd
			// 
			this.ItemAdd.Index = 0;
			this.ItemAdd.Text = "&Add New Item";
			this.ItemAdd.Click += new System.EventHandler(this.ItemAdd_Click);
			// 
			// ItemDelete
			// 
			this.ItemDelete.Index = 1;
			this.ItemDelete.Text = "De&lete Item";
			this.ItemDelete.Click += new System.EventHandler(this.ItemDelete_Click);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																	this.ContextAddItem,
																	this.ContextDeleteItem,
																	this.ContextItemUp,
																	this.ContextItemDown});
			// 
			// HelpAbout
			// 
			this.HelpAbout.Index = 2;
			this.HelpAbout.Text = "&About";
			this.HelpAbout.Click += new System.EventHandler(this.HelpAbout_Click);
			// 
			// ContextAddItem
			// 
			this.ContextAddItem.Index = 0;
			this.ContextAddItem.Text = "&Add";
			this.ContextAddItem.Click += new System.EventHandler(this.ItemAdd_Click);
			// 
			// ContextDeleteItem
			// 
			this.ContextDeleteItem.Index = 1;
			this.ContextDeleteItem.Text = "&Delete";
			this.ContextDeleteItem.Click += new System.EventHandler(this.ItemDelete_Click);
			// 
			// ContextItemUp
			// 
			this.ContextItemUp.Index = 1;
			this.ContextItemUp.Text = "Move &Up";
			this.ContextItemUp.Click += new System.EventHandler(this.ContextItemUp_Click);
			// 
			// ContextItemDown
			// 
			this.ContextItemDown.Index = 1;
			this.ContextItemDown.Text = "Move &Down";
			this.ContextItemDown.Click += new System.EventHandler(this.ContextItemDown_Click);
			//
			// EnclosureURL
			// 
			this.EnclosureURL.Location = new System.Drawing.Point(296, 228);
			this.EnclosureURL.Name = "EnclosureURL";
			this.EnclosureURL.Size = new System.Drawing.Size(200, 20);
			this.EnclosureURL.TabIndex = 26;
			this.EnclosureURL.Text = "";
			this.toolTip1.SetToolTip(this.EnclosureURL, "The URL of the multimedia item to enclose");
			this.EnclosureURL.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(192, 228);
			this.label17.Name = "label13";
			this.label17.TabIndex = 24;
			this.label17.Text = "Enclosure";
			//
			// ItemCategory
			// 
			this.ItemCategory.Location = new System.Drawing.Point(296, 104);
			this.ItemCategory.Name = "ItemCategory";
			this.ItemCategory.Size = new System.Drawing.Size(200, 20);
			this.ItemCategory.TabIndex = 26;
			this.ItemCategory.Text = "";
			this.toolTip1.SetToolTip(this.ItemCategory, "A category that the article is part of");
			this.ItemCategory.TextChanged += new System.EventHandler(this.ItemTitle_TextChanged);
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(192, 104);
			this.label18.Name = "label13";
			this.label18.TabIndex = 24;
			this.label18.Text = "Category";
			// 
			// status
			// 
			this.status.Location=new System.Drawing.Point(0, 0);
			this.status.Name= "status";
			this.status.TabIndex= 16;
			this.status.Text= "Ready";
			this.status.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.status.Panels.Add(this.statusText);
			this.status.ShowPanels=true;
			this.status.PanelClick+=new StatusBarPanelClickEventHandler(status_PanelClick);
			//
			// statusText
			//
			this.statusText.Text = "Ready";
			this.statusText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			// 
			// rssControl (control)
			// 
			this.rssControl.Categorise = true;
			this.rssControl.CustomerIcon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("News.ico") );
			this.rssControl.CompanyRegistrationEmail = "sales@examplesoftware.example";
			this.rssControl.RssFeedUrl = "http://www.examplesoftware.example/examplesoftware.xml";
			this.rssControl.StatusBar = this.status;
			// 
			//FeedWrite
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(512, 523);
			this.Controls.Add(this.ItemList);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.status);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "FeedWrite";
			this.Text = "FeedWrite";
			this.Icon = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FeedWrite.ico") );
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.rssControl)).EndInit();			
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.Run(new FeedWrite());
		}

		/// <summary>
		/// Setting Text fires ChannelDate_TextChanged, which writes the new pubDate into the
		/// channel and marks the feed dirty.
		/// </summary>
		private void ChannelDate_DoubleClick(object sender, System.EventArgs e) {
			ChannelDate.Text = DateTime.Now.ToString(DATE_FORMAT);
		}

		/// <summary>
		/// Setting Text fires the shared item TextChanged handler, so this also locks the list and
		/// enables Apply.
		/// </summary>
		private void ItemDate_DoubleClick(object sender, System.EventArgs e) {
			ItemDate.Text = DateTime.Now.ToString(DATE_FORMAT);
		}

		private void FileExit_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void FileOpen_Click(object sender, System.EventArgs e) {
			OpenFileDialog dlg = new OpenFileDialog();
			if (dlg.ShowDialog() == DialogResult.OK)
				OpenFile(dlg.FileName);
		}

		/// <summary>
		/// With no document loaded this does nothing. With no file name it defers to Save As, which
		/// calls back here once a name is chosen.
		/// </summary>
		private void FileSave_Click(object sender, System.EventArgs e) {
			if (_doc != null)
				if (_filename != null && _filename != "") {
					// Rewriting the title also drops any "*" suffix, which clears the unsaved
					// marker.
					Text = "FeedWrite - " + System.IO.Path.GetFileName(_filename);
					// The check is a plain text search of the serialized document; the instruction
					// goes before the root element so it stays in the prolog.
					if ( _doc.InnerXml.IndexOf("<?xml-stylesheet")<0 ) {
						XmlProcessingInstruction pi = _doc.CreateProcessingInstruction("xml-stylesheet", @"title=""XSL_formatting"" type=""text/xsl"" href=""rss2.xsl""");
						_doc.InsertBefore(pi, _doc.DocumentElement);
					}
					_doc.Save(_filename);
				}
				else
					FileSaveAs_Click(sender, e);
		}

		/// <summary>
		/// Cancelling the dialog leaves _filename and the document untouched.
		/// </summary>
		private void FileSaveAs_Click(object sender, System.EventArgs e) {
			if (_doc != null) {
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.FileName = _filename;
				if (dlg.ShowDialog() == DialogResult.OK) {
					_filename = dlg.FileName;
					FileSave_Click(sender, e);
				}
			}		
		}

		/// <summary>
		/// Builds every child with forced creation, so each new item has exactly one of each
		/// element. ShowItems rebuilds the list, and selecting the last entry loads the new item
		/// through ItemList_SelectedIndexChanged.
		/// </summary>
		private void ItemAdd_Click(object sender, System.EventArgs e) {
			XmlElement item = _doc.CreateElement("item");
			AddTextElement(item, "title", "New Item");
			AddTextElement(item, "description", "");
			AddTextElement(item, "category", "");
			AddTextElement(item, "link", ChannelLink.Text);
			AddTextElement(item, "author", Environment.UserName);
			AddTextElement(item, "pubDate", DateTime.Now.ToString(DATE_FORMAT));
			AddTextElement(item, "guid", Guid.NewGuid().ToString());
			// Reading IsLicensed may trigger the one-time licence request.
			if (IsLicensed) {
				XmlElement enclosure = _doc.CreateElement("enclosure");
				enclosure.SetAttribute("url", "http://");
				item.AppendChild(enclosure);
			}
			_doc.DocumentElement.SelectSingleNode("/rss/channel").AppendChild(item);
			ShowItems();
			ItemList.SelectedIndex = ItemList.Items.Count - 1;
		}

		/// <summary>
		/// Acts only when the list has focus; the item is located by the selected title through
		/// FindItem.
		/// </summary>
		private void ItemDelete_Click(object sender, System.EventArgs e) {
			if (ItemList.Focused) {
				XmlElement item = FindItem(ItemList.Text);
				if (item != null) {
					item.ParentNode.RemoveChild(item);
					if (!Text.EndsWith("*"))
						Text += "*";
				}
				ShowItems();
			}
		}

		private void HelpAbout_Click(object sender, System.EventArgs e)  {
			MessageBox.Show(this, "Example Software FeedWrite v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) +
				"\r\n\r\nCopyright (c) 2005 Example Software Ltd.\r\nwww.examplesoftware.example", "About FeedWrite", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void ContextItemUp_Click(object sender, System.EventArgs e) {
			if (ItemList.Focused) {
				XmlElement item = FindItem(ItemList.Text);
				if (item != null && item.PreviousSibling != null) {
					// The node is already in the tree, so InsertBefore moves it rather than
					// copying it. ShowItems then clears the selection.
					item.ParentNode.InsertBefore(item, item.PreviousSibling);
					if (!Text.EndsWith("*"))
						Text += "*";
					ShowItems();
				}
			}
		}

		private void ContextItemDown_Click(object sender, System.EventArgs e) {
			if (ItemList.Focused) {
				XmlElement item = FindItem(ItemList.Text);
				if (item != null && item.NextSibling != null) {
					// Moves the node after its next sibling, which swaps the two.
					item.ParentNode.InsertAfter(item, item.NextSibling);
					if (!Text.EndsWith("*"))
						Text += "*";
					ShowItems();
				}
			}
		}

		/// <summary>
		/// Fills the boxes under _isupdating so the shared TextChanged handler does not lock the
		/// list during the load. A missing enclosure shows as an empty box.
		/// </summary>
		private void ItemList_SelectedIndexChanged(object sender, System.EventArgs e) {
			XmlElement item = FindItem(ItemList.Text);
			if (item == null)
				return;
			_isupdating=true;
			ItemTitle.Text = GetTextOfNode(item, "title", "");
			ItemDesc.Text = GetTextOfNode(item, "description", "");
			ItemCategory.Text = GetTextOfNode(item, "category", "");
			ItemLink.Text = GetTextOfNode(item, "link", "");
			ItemAuthor.Text = GetTextOfNode(item, "author", "");
			ItemDate.Text = GetTextOfNode(item, "pubDate", "");
			ItemId.Text = GetTextOfNode(item, "guid",  "");
			XmlElement enclosure = (XmlElement) item.SelectSingleNode("enclosure");
			if (enclosure != null)
				EnclosureURL.Text = enclosure.GetAttribute("url");
			else
				EnclosureURL.Text = "";
			panel2.Enabled = true;
			_isupdating=false;
		}

		/// <summary>
		/// Commits the edit buffer to the item found from the selected list title.
		/// </summary>
		private void GoApplyItem_Click(object sender, System.EventArgs e) {
			XmlElement item = FindItem(ItemList.Text);
			// RemoveAll clears both children and attributes, so the enclosure lookup below always
			// finds nothing and creates a fresh element.
			item.RemoveAll();
			AddTextElement(item, "title", ItemTitle.Text);
			AddTextElement(item, "description", ItemDesc.Text);
			AddTextElement(item, "category", ItemCategory.Text);
			AddTextElement(item, "link", ItemLink.Text);
			AddTextElement(item, "author", ItemAuthor.Text);
			AddTextElement(item, "pubDate", ItemDate.Text);
			AddTextElement(item, "guid", ItemId.Text);
			if (IsLicensed) {
				XmlElement enclosure = (XmlElement) item.SelectSingleNode("enclosure");
				if (enclosure == null) {
					enclosure = _doc.CreateElement("enclosure");
					item.AppendChild(enclosure);
				}
				enclosure.SetAttribute("url", EnclosureURL.Text);
				// An empty URL removes the enclosure again, so an item keeps an enclosure only
				// when a URL was entered.
				if (EnclosureURL.Text == "")
					item.RemoveChild(enclosure);
			}
			// Unlocks the list, and ShowItems rebuilds it so a changed title appears in it.
			GoApplyItem.Enabled = false;
			ItemList.Enabled = true;
			panel2.Enabled = false;
			ShowItems();
			if (!Text.EndsWith("*"))
				Text += "*";
		}

		/// <summary>
		/// Maps a list entry back to its element by title. The return is null when no element
		/// matches, or when _doc has no items under /rss/channel.
		/// </summary>
		private XmlElement FindItem(string title) {
			// Items may share a title: skip as many as share it above the selected one
			int skip = 0;
			// Example: list A, B, A with index 2 selected gives skip 1, so the first "A" element
			// is passed over and the second is returned.
			for (int i = 0; i < ItemList.SelectedIndex; i++)
				if (ItemList.Items[i].ToString() == title)
					skip++;
			foreach (XmlElement item in _doc.SelectNodes("/rss/channel/item")) {
				// skip is decremented only for elements whose title matches, because the &&
				// operator short-circuits.
				if (GetTextOfNode(item, "title", null) == title && skip-- == 0)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Copies channel fields into the boxes, rebuilds the item list and removes the unsaved
		/// marker, since a freshly shown document counts as saved.
		/// </summary>
		private void ShowData() {
			if (_doc != null) {
				_isupdating = true;
				ChannelCopyright.Text = GetTextOfNode("/rss/channel/copyright", "");
				ChannelDate.Text = GetTextOfNode("/rss/channel/pubDate", "");
				ChannelDesc.Text = GetTextOfNode("/rss/channel/description", "");
				ChannelLanguage.Text = GetTextOfNode("/rss/channel/language", "");
				ChannelLink.Text = GetTextOfNode("/rss/channel/link", "");
				ChannelName.Text = GetTextOfNode("/rss/channel/title", "");
				ChannelWebmaster.Text = GetTextOfNode("/rss/channel/webMaster", "");
				ImageTitle.Text = GetTextOfNode("/rss/channel/image/title", "");
				// Any failure to locate or load the logo leaves the previous picture in place and
				// only writes the message to the console.
				try {
					string web = GetTextOfNode("/rss/channel/image/url", "");
					ImageFolder.Text = web;
					pictureBox1.Image = Image.FromFile(FindPath(web));
				} catch (Exception ex) {
					Console.WriteLine(ex.Message);
				}
				ShowItems();
				if (Text.EndsWith("*"))
					Text = Text.Substring(0, Text.Length - 1);
				_isupdating = false;
			}
		}


		/// <summary>
		/// Resolves the image URL against the folder of the open feed by trying ever longer tails
		/// of the URL as relative paths.
		/// </summary>
		private string FindPath(string webpath) {
			try {
				// Relative checks below depend on the current directory; when _filename is null
				// this throws and the previous directory stays.
				Environment.CurrentDirectory= Path.GetDirectoryName(_filename);
			} catch (Exception) {
			}

			string answer = webpath.Substring(7);
			string[] tokens = webpath.Split('/');
			string path = tokens[tokens.Length-1];
			for (int i=tokens.Length-2; i>=0; i--) {
				if (File.Exists(path)) 
					return path;
				path = tokens[i] + "\\" + path;
			}
			if (File.Exists(path))
				return path;
			// An empty result makes Image.FromFile throw, and ShowData catches that.
			return "";
		}


		/// <summary>
		/// Rebuilds the list from every item title, then empties and disables the edit boxes, so no
		/// item is selected afterwards.
		/// </summary>
		private void ShowItems() {
			ItemList.Items.Clear();
			foreach (XmlElement item in _doc.GetElementsByTagName("item"))
				ItemList.Items.Add(item.SelectSingleNode("title").InnerText);
			ItemTitle.Text = "";
			ItemDesc.Text = "";
			ItemCategory.Text = "";
			ItemLink.Text = "";
			ItemAuthor.Text = "";
			ItemDate.Text = "";
			ItemId.Text = "";
			EnclosureURL.Text = "";
			GoApplyItem.Enabled = false;
			ItemList.Enabled = true;
			panel2.Enabled = false;
		}


		/// <summary>
		/// Returns the inner text of the first match, or defaultAnswer when nothing matches or the
		/// XPath cannot be evaluated.
		/// </summary>
		private string GetTextOfNode(XmlElement parent, string xpath, string defaultAnswer) {
			try {
				XmlNode node = parent.SelectSingleNode(xpath);
				if (node != null)
					return node.InnerText;
			} catch (Exception) {
				return defaultAnswer;
			}
			return defaultAnswer;
		}

		/// <summary>
		/// Shared by every item box: the first edit locks the list so the selection cannot change
		/// before Apply.
		/// </summary>
		private void ItemTitle_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				ItemList.Enabled = false;
				GoApplyItem.Enabled = true;
			}
		}

		private string GetTextOfNode(string xpath, string defaultAnswer) {
			return GetTextOfNode(_doc.DocumentElement, xpath, defaultAnswer);
		}


		private XmlElement AddTextElement(XmlElement parent, string name, string value) {
			return AddTextElement(parent, name, value, true);
		}


		/// <summary>
		/// With forceCreation true a new element is always appended. With false the first existing
		/// child of that name is reused and only created when absent.
		/// </summary>
		private XmlElement AddTextElement(XmlElement parent, string name, string value, bool forceCreation) {
			XmlElement newItem = (XmlElement) parent.SelectSingleNode(name);
			if (newItem == null || forceCreation) {
				newItem = _doc.CreateElement(name);
				parent.AppendChild(newItem);
			}
			newItem.InnerText = value;
			return newItem;
		}

		/// <summary>
		/// Used for the channel image so its title and url share one image element.
		/// </summary>
		private XmlElement GetOrCreateNode(XmlElement parent, string name) {
			XmlElement newItem = (XmlElement) parent.SelectSingleNode(name);
			if (newItem == null) {
				newItem = _doc.CreateElement(name);
				parent.AppendChild(newItem);
			}
			return newItem;
		}

		/// <summary>
		/// Answering Yes saves, or opens Save As when no file name is set; the close goes ahead
		/// either way.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e) {			
			if (Text.EndsWith("*"))
				if (MessageBox.Show(this, "Save file first?","Feed Writer", MessageBoxButtons.YesNo) == DialogResult.Yes)
					FileSave_Click(this, null);
		}

		/// <summary>
		/// Loads the chosen picture as a preview and points the image URL at the same file name.
		/// </summary>
		private void pictureBox1_DoubleClick(object sender, System.EventArgs e) {
			OpenFileDialog dlg= new OpenFileDialog();
			dlg.Filter= "Image Files (*.jpg, *.bmp, *.gif)|*.jpg;*.bmp;*.gif||";
			if (dlg.ShowDialog() == DialogResult.OK) {
				try {
					pictureBox1.Image = Image.FromFile(dlg.FileName);
					if (ImageFolder.Text != "")
						ImageFolder.Text = ImageFolder.Text.Substring(0, ImageFolder.Text.LastIndexOf("/")+1) + Path.GetFileName(dlg.FileName);
					else
						ImageFolder.Text = Path.GetFileName(dlg.FileName);
					if (!Text.EndsWith("*"))
						Text += "*";
				} catch (Exception ex) {
					MessageBox.Show(this, ex.Message);
				}
			}
		}

		private void ItemId_DoubleClick(object sender, System.EventArgs e) {
			ItemId.Text = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Reading IsLicensed here starts the licence check, so the enclosure box begins disabled
		/// until a reply enables it.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e) {
			rssControl.Fetch();
			EnclosureURL.Enabled = IsLicensed;
			_doc = new XmlDocument();
			// Every session starts on the template, so Save before Open falls through to Save As.
			_doc.LoadXml(NEW_FEED);
			if (Text.EndsWith("*"))
				Text = Text.Substring(0, Text.Length - 1);
			ShowData();
			_mru = new MRU("Calritia", "FeedWrite");
			_mru.UpdateMenu(Menu.MenuItems[0]);
			// Choosing a recent file goes through the same OpenFile path as the Open menu.
			_mru.OnMRU+=new MRU_Handler(OpenFile);
		}

		private void status_PanelClick(object sender, StatusBarPanelClickEventArgs e)  {
			// Only status panels of that type handle clicks.
			if (e.StatusBarPanel is RssStatusPanel) 
				((RssStatusPanel)e.StatusBarPanel).Panel_Click(sender , e);
		}

		/// <summary>
		/// This and the channel handlers below write one channel child in place, through non-forced
		/// AddTextElement, and mark the feed dirty unless the change came from ShowData.
		/// </summary>
		private void ChannelName_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "title", ChannelName.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ChannelDesc_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "description", ChannelDesc.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ChannelLink_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "link", ChannelLink.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ChannelLanguage_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "language", ChannelLanguage.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ChannelWebmaster_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "webMaster", ChannelWebmaster.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ChannelCopyright_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "copyright", ChannelCopyright.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ChannelDate_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				AddTextElement((XmlElement)_doc.SelectSingleNode("/rss/channel"), "pubDate", ChannelDate.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		/// <summary>
		/// The image element is created on first edit if the document lacks one.
		/// </summary>
		private void ImageTitle_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				XmlElement image = GetOrCreateNode((XmlElement)_doc.SelectSingleNode("/rss/channel"), "image");			
				AddTextElement(image, "title", ImageTitle.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		private void ImageFolder_TextChanged(object sender, System.EventArgs e) {
			if (!_isupdating) {
				XmlElement image = GetOrCreateNode((XmlElement)_doc.SelectSingleNode("/rss/channel"), "image");			
				AddTextElement(image, "url", ImageFolder.Text, false);
				if (!Text.EndsWith("*"))
					Text += "*";
			}
		}

		/// <summary>
		/// Sets the culture name, such as "en-US", which fires ChannelLanguage_TextChanged.
		/// </summary>
		private void ChannelLanguage_DoubleClick(object sender, System.EventArgs e) {
			ChannelLanguage.Text = System.Globalization.CultureInfo.CurrentCulture.Name;
		}

		/// <summary>
		/// The load is made into a separate document, so a parse failure keeps the current feed and
		/// file name and only shows the error.
		/// </summary>
		private void OpenFile(string path) {
			XmlDocument doc = new XmlDocument();
			try {
				doc.Load(path);
				_doc = doc;
				_filename = path;
				ShowData();
				Text = "FeedWrite - " + Path.GetFileName(_filename);
				_mru.Add(path);
				_mru.UpdateMenu(Menu.MenuItems[0]);
			} catch (Exception ex) {
				MessageBox.Show(this, ex.Message);
			}
		}

		/// <summary>
		/// The first read sends one licence request with the stored email and records activity;
		/// later reads return the cached flag.
		/// </summary>
		private bool IsLicensed {
			get {
				if (!_licenceChecked) {
					string email = RssUtils.RssKey.GetValue("email", "").ToString();
					ActivityMonitor monitor = new ActivityMonitor("FeedWrite", email, Environment.UserDomainName + "\\" + Environment.UserName);
					Utils util = new Utils();
					util.CheckLicence(new RequestResponseHandler(onCheck), email , "any", "FeedWrite");					
					_licenceChecked = true;
				}
				return _isLicensed;
			}
		}

		/// <summary>
		/// Only the exact reply "OK" grants the licence, and any reply re-applies the flag to the
		/// enclosure box.
		/// </summary>
		private void onCheck(object sender, string msg) {
			Console.WriteLine("CHECK:" + msg);
			if (msg == "OK") 
				_isLicensed = true;
			EnclosureURL.Enabled = IsLicensed;
		}
	}
}
