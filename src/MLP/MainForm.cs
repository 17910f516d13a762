/*
 * Shows a window that logs the songs contacts report as playing, fed by a raw socket opened in the
 * constructor. Each captured packet whose payload starts with UBX is cut at its Data element and
 * parsed by UBX; on a new song it is added to the list box and counted in the per-user registry.
 * That registry tree holds one subkey per contact, each with a LastID counter and Track-numbered
 * subkeys carrying Count, Title, Artist and LastPlayed. The combo box lists those contacts and
 * switches between the live log and a per-contact table. All visible text comes from the language
 * array, which must be loaded before any method that indexes it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace MLP
{
	public class MainForm : System.Windows.Forms.Form
	{
		private RawSocket myRawSock;		
		/// <summary>
		/// Code of the previous UBX packet; a packet repeating it is not logged again.
		/// </summary>
		int lastCode = 0;
		/// <summary>
		/// Compared with the first line of the downloaded version file; any difference counts as an
		/// update.
		/// </summary>
		string thisVersion = "2";
		/// <summary>
		/// True until the first logged song, which clears the placeholder help text from the list
		/// box.
		/// </summary>
		bool first = true;
		private System.Windows.Forms.Button cmdClose;
		private System.Windows.Forms.Button cmdAbout;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Button cmdReload;
		private System.Windows.Forms.ContextMenu ctxtMenuLB;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ListBox listBox;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ColumnHeader clmHeaderCount;
		private System.Windows.Forms.ColumnHeader clmHeaderTitle;
		private System.Windows.Forms.ColumnHeader clmHeaderArtist;
		private System.Windows.Forms.ComboBox comboBox1;
		/// <summary>
		/// UI strings by position: 1 status label, 2 to 5 update prompt, 6 to 8 column headers, 9
		/// to 11 buttons, 12 to 17 help text, 18 and 19 log phrases, 20 to 23 reload prompts; both
		/// language loaders keep this order.
		/// </summary>
		public string[] language;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Add any constructor code after InitializeComponent call
			//
			LoadMe();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.listBox = new System.Windows.Forms.ListBox();
			this.ctxtMenuLB = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.cmdClose = new System.Windows.Forms.Button();
			this.cmdAbout = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.listView1 = new System.Windows.Forms.ListView();
			this.clmHeaderCount = new System.Windows.Forms.ColumnHeader();
			this.clmHeaderTitle = new System.Windows.Forms.ColumnHeader();
			this.clmHeaderArtist = new System.Windows.Forms.ColumnHeader();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.cmdReload = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBox
			// 
			this.listBox.ContextMenu = this.ctxtMenuLB;
			this.listBox.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listBox.HorizontalScrollbar = true;
			this.listBox.Items.AddRange(new object[] {
														 "Your contacts have not played any songs yet...",
														 "",
														 "If your contacts have played songs and MLP has not",
														 "picked them up then click the \"Reload\" button above.",
														 "",
														 "Please note, it takes a couple of seconds for MLP to",
														 "detect songs your contacts are playing.",
														 "",
														 "",
														 "Music Logger Plus! by Lantemex - Version 2.0 (7th August 2005)"});
			this.listBox.Location = new System.Drawing.Point(8, 64);
			this.listBox.Name = "listBox";
			this.listBox.ScrollAlwaysVisible = true;
			this.listBox.Size = new System.Drawing.Size(576, 160);
			this.listBox.TabIndex = 0;
			// 
			// ctxtMenuLB
			// 
			this.ctxtMenuLB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "Copy";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// cmdClose
			// 
			this.cmdClose.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdClose.Location = new System.Drawing.Point(16, 40);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Size = new System.Drawing.Size(88, 16);
			this.cmdClose.TabIndex = 3;
			this.cmdClose.Text = "Hide";
			this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
			// 
			// cmdAbout
			// 
			this.cmdAbout.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdAbout.Location = new System.Drawing.Point(112, 40);
			this.cmdAbout.Name = "cmdAbout";
			this.cmdAbout.Size = new System.Drawing.Size(88, 16);
			this.cmdAbout.TabIndex = 4;
			this.cmdAbout.Text = "About";
			this.cmdAbout.Click += new System.EventHandler(this.cmdAbout_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, -16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(664, 72);
			this.pictureBox1.TabIndex = 5;
			this.pictureBox1.TabStop = false;
			// 
			// listView1
			// 
			this.listView1.AllowColumnReorder = true;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.clmHeaderCount,
																						this.clmHeaderTitle,
																						this.clmHeaderArtist});
			this.listView1.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.LabelWrap = false;
			this.listView1.Location = new System.Drawing.Point(8, 64);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(576, 160);
			this.listView1.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.listView1.TabIndex = 6;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.Visible = false;
			// 
			// clmHeaderCount
			// 
			this.clmHeaderCount.Text = "Play Count";
			this.clmHeaderCount.Width = 76;
			// 
			// clmHeaderTitle
			// 
			this.clmHeaderTitle.Text = "Song Title";
			this.clmHeaderTitle.Width = 242;
			// 
			// clmHeaderArtist
			// 
			this.clmHeaderArtist.Text = "Artist";
			this.clmHeaderArtist.Width = 178;
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem2});
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "Copy";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// comboBox1
			// 
			this.comboBox1.Location = new System.Drawing.Point(16, 8);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(280, 21);
			this.comboBox1.TabIndex = 8;
			this.comboBox1.Text = "Current Status";
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// cmdReload
			// 
			this.cmdReload.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdReload.Location = new System.Drawing.Point(208, 40);
			this.cmdReload.Name = "cmdReload";
			this.cmdReload.Size = new System.Drawing.Size(88, 16);
			this.cmdReload.TabIndex = 9;
			this.cmdReload.Text = "Reload";
			this.cmdReload.Click += new System.EventHandler(this.cmdReload_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(192)), ((System.Byte)(255)));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(642, 232);
			this.ControlBox = false;
			this.Controls.Add(this.cmdReload);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.cmdAbout);
			this.Controls.Add(this.cmdClose);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.listBox);
			this.Controls.Add(this.listView1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Music Logger Plus!";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Item 0 is always the status label, which comboBox1_SelectedIndexChanged treats as the
		/// live log; one item per contact subkey follows. CreateSubKey makes the root key if it is
		/// missing, so the list can be just the label.
		/// </summary>
		void populateCombo()
		{
			comboBox1.Items.Clear();
			comboBox1.Items.Add(language[1]);
			Microsoft.Win32.RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus");
			string[] tmp = key.GetSubKeyNames();
			
			foreach(string s in tmp)
			{
				comboBox1.Items.Add(s);
			}
			key.Close();
		}

		/// <summary>
		/// Runs only when the CheckUpdate value is the string "true". The first line of the fetched
		/// file decides whether an update exists; after the second line is read the user may open
		/// the download page. Any failure is written to the console and otherwise ignored.
		/// </summary>
		void checkVersion()
		{
			try
			{
				bool update = false;
				string url;
				string line = "";
				int count = 0;
				Microsoft.Win32.RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus");
				if( key.GetValue("CheckUpdate").Equals("true"))
				{
					url = "http://www.lantemex.example/mlp/version.txt";
					System.Net.WebRequest req = System.Net.WebRequest.Create(url);
					req.Proxy = WebProxy.GetDefaultProxy();
					Stream data = req.GetResponse().GetResponseStream();
					StreamReader reader = new StreamReader(data);
					// Ends when ReadLine returns null; count equals 2 only once, so the prompt
					// appears at most once.
					while ( line != null) 
					{ 
						count++;
						line = reader.ReadLine();
						if( count == 1 )
						{
							if( !line.Equals( thisVersion ) )
							{
								update = true;
							}
						}
						if( count == 2 )
						{
							if( update )
							{
								DialogResult res;
								res = MessageBox.Show( language[2] + "\n" + language[3] + " http://mlp.lantemex.example/\n" + language[4], language[5], MessageBoxButtons.YesNo, MessageBoxIcon.Information );
								if( res == DialogResult.Yes)
								{
									Process.Start("http://mlp.lantemex.example/");
								}
							}
						}
					} 
					reader.Close();
				}
			}
			catch( Exception ex)
			{
				Console.WriteLine( ex.Message + ex.StackTrace );
			}			
		}
		 
		/// <summary>
		/// Records one play. If a Track key of this contact already holds the same title and
		/// artist, its Count string is incremented; otherwise a new Track key numbered LastID+1 is
		/// added. An unknown contact gets a new subkey with Track1 and LastID 1. Returns false when
		/// the name has a backslash or a registry step throws, true otherwise.
		/// </summary>
		bool addData( string thisContact, string thisTitle, string thisArtist )
		{
			string thisCount = "";
			string tmpTitle = "";
			string tmpArtist = "";
			bool done = false;
			try
			{
				// A registry key name cannot contain a backslash
				if( thisContact != null && thisContact.IndexOf('\\') >= 0 )
				{
					return false;
				}
				Microsoft.Win32.RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus");
				string[] contacts = key.GetSubKeyNames();
				foreach(string s in contacts)
				{					
					if( s.Equals( thisContact ) )
					{
						// Opening with CreateSubKey gives write access, which the SetValue calls
						// below need.
						Microsoft.Win32.RegistryKey trackCountKey = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + s);
						string[] songs = trackCountKey.GetSubKeyNames();
						foreach(string s2 in songs)
						{
							Microsoft.Win32.RegistryKey songTitleKey = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + s + "\\" + s2 );
							string[] values = songTitleKey.GetValueNames();
							foreach( string s3 in values ) 
							{
								if( s3.Equals("Count") )
								{
									thisCount = songTitleKey.GetValue(s3).ToString();
								}
								if( s3.Equals("Artist") )
								{
									tmpArtist = songTitleKey.GetValue(s3).ToString();
								}
								if( s3.Equals("Title") )
								{
									tmpTitle = songTitleKey.GetValue(s3).ToString();
								}
							}
							// Title and artist must both match exactly and case-sensitively; for
							// example Count "4" becomes "5" and LastPlayed is reset to now.
							if( tmpTitle.Equals(thisTitle) & tmpArtist.Equals( thisArtist ) )
							{
								int iCount = Convert.ToInt32(thisCount);
								iCount++;						
								songTitleKey.SetValue("Count", iCount.ToString());
								songTitleKey.SetValue("LastPlayed", System.DateTime.Now);
								done = true;
							}
							songTitleKey.Close();
						}
						if(done==false)
						{							
							// Example: LastID "3" creates key Track4 and stores "4" back as the
							// new LastID.
							int lastID = 0;
							foreach( string s3 in trackCountKey.GetValueNames() )
							{
								if(s3.Equals("LastID"))
								{
									lastID = Convert.ToInt32(trackCountKey.GetValue( s3 ).ToString());									
									lastID++;
								}
							}
							Microsoft.Win32.RegistryKey myKey = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + thisContact + "\\Track" + lastID.ToString());
							myKey.SetValue("Count", "1");
							myKey.SetValue("Title", thisTitle);
							myKey.SetValue("Artist", thisArtist);
							myKey.SetValue("LastPlayed", System.DateTime.Now);
							trackCountKey.SetValue("LastID", lastID.ToString()); 
							myKey.Close();						
							done = true;
						}
						trackCountKey.Close();
					}
				}
				key.Close();
				if( done == false )
				{
					// Reached only when no existing contact subkey matched the name.
					key = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + thisContact ); 
					Microsoft.Win32.RegistryKey myKey = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + thisContact + "\\Track1");				
					key.SetValue("LastID", "1"); 
					myKey.SetValue("Count", "1");
					myKey.SetValue("Title", thisTitle);
					myKey.SetValue("Artist", thisArtist);
					myKey.SetValue("LastPlayed", System.DateTime.Now );
					myKey.Close();
					key.Close();
					done = true;
				}
				// Refreshes the combo box so a newly created contact appears at once.
				populateCombo();
				return true;
			}
			catch( Exception ex)
			{
				Console.WriteLine( ex.Message + ex.StackTrace );
				return false;
			}
		}
		 
		void loadSpanishLanguage()
		{
			language	= new string[] {
										   "Logueador de Música Plus!",
										   "Estado Actual",
										   "Está disponible una nueva versión del Logueador de Música Plus!",
										   "Descargarlo",
										   "¿Ir ahora?",
										   "Aviso de actualización!",
										   "Contador",
										   "Título de Canción",
										   "Artista",
										   "Esconder",
										   "Acerca de",
										   "Actualizar",
										   "Tus contactos no han reproducido ninguna canción todavía...",
										   "Si tus contactos han reproducido canciones y este programa no",
										   "te las ha guardado haz click en 'Actualizar'.",
										   "Nota: este programa tarda unos segundos en detectar las",
										   "canciones que tus contactos están reproduciendo.",
										   "Logueador de Música Plus! creado por Lantemex. Traducido al español por MitaRex",
										   "ha reproducido:",
										   "por:",
										   "Si Logueador de Música Plus! no te guarda las canciones de tus contactos puedes actualizar la pantalla.",
										   "¿Actualizar?",
										   "¡Atención! Si usas esta función y no ocurre ningún problema tendrás que terminar de loguear dos veces las canciones.",
										   "Haz click en Aceptar para confirmar."														
									   };
		}
		void loadEnglishLanguage()
		{
			language	= new string[] {
										   "Music Logger Plus",
										   "Current Status"	,									   
										   "A new version of Music Logger Plus! is available.",
										   "Download it at",
										   "Go there now?",
										   "Update warning!",
									
										   "Play Count",
										   "Song Title",
										   "Artist",
									   
										   //buttons..
										   "Hide",
										   "About",
										   "Reload",
									   															
										   "Your contacts have not played any songs yet...",
										   "If your contacts have played songs and MLP has not ",
										   "picked them up then click the 'Reload' button above.",
										   "Please note, it takes a couple of seconds for MLP to",
										   "detect songs your contacts are playing.",	
										   "Music Logger Plus! by Lantemex",
										   "has played:",
										   "by:",
										   "If Music Logger Plus is not logging contacts songs then you can reload the monitoring procedure.",
										   "Reload?",
										   "Warning! If you use this function and there is not a problem then you may end up logging songs twice.",
										   "Click OK to confirm."
									   };
		}
		/// <summary>
		/// Replaces the designer's text with the loaded language, including the ten-line
		/// placeholder in the list box.
		/// </summary>
		void processGUI()
		{
			cmdClose.Text	= language[ 9 ];
			cmdAbout.Text	= language[ 10 ];
			cmdReload.Text	= language[ 11 ];			
			clmHeaderCount.Text	= language[ 6 ];
			clmHeaderTitle.Text	= language[ 7 ];
			clmHeaderArtist.Text	= language[ 8 ];
							
			listBox.Items.Clear();
			listBox.Items.Add(language[12])	;
			listBox.Items.Add("");
			listBox.Items.Add(language[13]);
			listBox.Items.Add(language[14]);
			listBox.Items.Add("");
			listBox.Items.Add(language[15]);
			listBox.Items.Add(language[16]);
			listBox.Items.Add("");
			listBox.Items.Add("");
			listBox.Items.Add(language[17]);
		}
		/// <summary>
		/// Order matters: the language array is set before processGUI and populateCombo index it,
		/// and the socket starts last. An exception stops the rest of the sequence and is only
		/// logged to the console, so a failure before the socket step leaves capture off.
		/// </summary>
		void LoadMe()
		{
			try
			{			
				Microsoft.Win32.RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus");								
				string MLPLanguage = key.GetValue("Language").ToString();
				// Only the exact value "Spanish" selects Spanish; every other value falls back to
				// English.
				if(MLPLanguage.Equals("Spanish") )
				{
					loadSpanishLanguage();
				}
				else
				{									
					loadEnglishLanguage();	
				}
				
				processGUI();			

				populateCombo();
				checkVersion();
			
				string strHostName = System.Net.Dns.GetHostName();
				string strIPAddress = "10.10.10.10";
				System.Net.IPHostEntry iphostentry = System.Net.Dns.Resolve(strHostName);
				if(iphostentry.AddressList.Length > 0)
				{
					// Keeps the last address in the list, which is the one the socket binds to;
					// the preset value stays only when resolution returns no addresses.
					foreach(System.Net.IPAddress ipad in iphostentry.AddressList)
					{
						strIPAddress = ipad.ToString();						
					}            
				}

				myRawSock = new RawSocket();
				// Disposing the form (Uninitialize) closes this socket and those of earlier loads
				this.Disposed += new EventHandler(myRawSock.Shutdown);
				myRawSock.CreateAndBindSocket(strIPAddress);
				// Each call to LoadMe creates another socket with its own handler; earlier sockets
				// keep delivering until the form is disposed, which is what the second reload
				// prompt warns about.
				myRawSock.PacketArrival += new RawSocket.PacketArrivedEventHandler(this.DataArrival);
				myRawSock.KeepRunning = true;
				myRawSock.Run();
				System.Console.WriteLine("We are running..");
			}
			catch(Exception e)
			{
				System.Console.WriteLine( e.Message + e.StackTrace );
			}
		}
		
		/// <summary>
		/// Skips the first 40 bytes of each packet and copies the rest as one char per byte,
		/// turning zero bytes into spaces so the text can be searched. Example: a 43-byte packet
		/// yields three chars, just enough for the UBX check, so shorter packets are dropped.
		/// </summary>
		private void DataArrival(Object sender, RawSocket.PacketArrivedEventArgs e)
		{
			try
			{
				if( e.ReceiveBuffer == null || e.ReceiveBuffer.Length < 43 )
				{
					return;
				}
				char[] cRevBuffer = new char[e.ReceiveBuffer.Length - 40];

				for(int i = 40; i<e.ReceiveBuffer.Length;i++)
				{
					if(e.ReceiveBuffer[i] == 0) {
						cRevBuffer[i-40] = ' ';
					} else {
						cRevBuffer[i-40] = (char)e.ReceiveBuffer[i];
					}
				}				
				if( cRevBuffer[0].Equals('U') & cRevBuffer[1].Equals('B') & cRevBuffer[2].Equals('X') )
				{
					string strTmp	= getUsefull( cRevBuffer );
					UBX myUBX = new UBX( strTmp );
					// A song is logged only when UBX reports a song change, the code differs from
					// the previous packet's and the parse is OK; the non-short-circuit & still
					// calls all three.
					if( myUBX.getSongChange()==true & myUBX.getCode().Equals( lastCode ) == false & myUBX.isAOK() == true )
					{
						string thisTime	= "(" + System.DateTime.Now + ") ";
						if(first==true)
						{
							listBox.Items.Clear();
							first=false;
						}
						listBox.Items.Add(thisTime + myUBX.getContact() + " " + language[18] + " " + myUBX.getSong() + " " + language[19] + " " + myUBX.getArtist());
						addData( myUBX.getContact(), myUBX.getSong(), myUBX.getArtist() );
					}
					// Updated for every UBX packet, logged or not, so the next packet with the
					// same code is ignored.
					lastCode = myUBX.getCode();
				}
			}
			catch( Exception ex)
			{
				System.Console.WriteLine( ex.Message + ex.StackTrace );
			}
		}
		
		/// <summary>
		/// Returns the leading chars up to and including the first "&lt;/Data&gt;": for example
		/// "UBX a&lt;Data&gt;x&lt;/Data&gt;zz" gives "UBX a&lt;Data&gt;x&lt;/Data&gt;". Returns
		/// null when the tag never appears. The i + 6 bound keeps the seven-char test inside the
		/// array.
		/// </summary>
		string getUsefull( char[] myArray )
		{
			for(int i=0;i + 6 <myArray.Length;i++ )
			{
				if( myArray[i] == '<' & myArray[i+1] == '/' & myArray[i+2] == 'D' & myArray[i+3] == 'a' & myArray[i+4] == 't' & myArray[i+5] == 'a' & myArray[i+6] == '>' )
				{
					char[] bufTmp	= new char[i+7];

					for(int j=0;j<i+7;j++)
					{ 							
						bufTmp[j] = myArray[j];
					}
					return new string(bufTmp);
				}
			}
			return null;
		}
	
	
		#region Admin Buttons
		private void cmdAbout_Click(object sender, System.EventArgs e)
		{
			About a = new About();
			a.Show();
		}
		#endregion

		#region Menu Click Events

		/// <summary>
		/// Only hides the form; the socket keeps capturing and the /xmlp command can show it again.
		/// </summary>
		private void cmdClose_Click(object sender, System.EventArgs e)
		{
			this.Visible = false;
		}
		#endregion
		#region SpecificContact
		/// <summary>
		/// Rebuilds listView1 from the registry, one row per Track key of the matching contact,
		/// with Count as item text and title and artist as subitems, then shows the list view in
		/// place of the log. Its Descending sorting orders rows by that count text.
		/// </summary>
		void specificContactProcess( string email ) {
			string thisCount = "";
			string tmpTitle = "";
			string tmpArtist = "";
			listView1.Items.Clear(); // Start by clearing the listview		
			try
			{
				Microsoft.Win32.RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus");
				string[] contacts = key.GetSubKeyNames();
				foreach(string s in contacts)
				{					
					if( s.Equals( email ) )
					{
						Microsoft.Win32.RegistryKey trackCountKey = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + s);
						string[] songs = trackCountKey.GetSubKeyNames();
						foreach(string s2 in songs)
						{
							Microsoft.Win32.RegistryKey songTitleKey = Registry.CurrentUser.CreateSubKey("Software\\Lantemex\\Music Logger Plus\\" + s + "\\" + s2 );
							string[] values = songTitleKey.GetValueNames();
							foreach( string s3 in values ) 
							{
								if( s3.Equals("Count") )
								{
									thisCount = songTitleKey.GetValue(s3).ToString();
								}
								if( s3.Equals("Artist") )
								{
									tmpArtist = songTitleKey.GetValue(s3).ToString();
								}
								if( s3.Equals("Title") )
								{
									tmpTitle = songTitleKey.GetValue(s3).ToString();
								}
							}

							ListViewItem lvi = listView1.Items.Add( thisCount );						
							lvi.SubItems.AddRange( new string [] {tmpTitle,tmpArtist });
						
						}						
					}
				}
				listBox.Visible = false;
				listView1.Visible = true;
			}
			catch( Exception ex)
			{
				Console.WriteLine( ex.Message + ex.StackTrace );
			}
		}
		#endregion
		#region Events
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string s;
			// populateCombo clears the items, which leaves nothing selected
			if( comboBox1.SelectedItem == null )
			{
				return;
			}
			s = comboBox1.SelectedItem.ToString();
			// Item 0, the status label, returns to the live log; any other item is a contact name.
			if ( s.Equals( language[1] ) )
			{
				listBox.Visible = true;
				listView1.Visible = false;
			}
			else 
				specificContactProcess( s );
		}


		private void MainForm_Load(object sender, System.EventArgs e)
		{
		
		}		
		#endregion

		/// <summary>
		/// Two OK confirmations are needed before LoadMe reruns and rebuilds the text, combo box
		/// and socket.
		/// </summary>
		private void cmdReload_Click(object sender, System.EventArgs e)
		{
			
			// Cancel on either box leaves the capture as it is.
			if( MessageBox.Show(this, language[20] ,
			language[21], MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK )
			{
				return;
			}

			DialogResult dr = MessageBox.Show(this, language[22] + "\n\n" + language[23],
				language[21], MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

			if( dr == DialogResult.OK)
			{
				LoadMe();
			}
		}

		/// <summary>
		/// Copies the selected log line; with no selection the exception is caught and nothing is
		/// copied.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			try 
			{
				Clipboard.SetDataObject(listBox.SelectedItem.ToString(), true);
			}
			catch( Exception ex)
			{
				Console.WriteLine( ex.Message + ex.StackTrace );
			}
		}

		/// <summary>
		/// Cancelling every close keeps the form alive for later /xmlp commands; only Dispose,
		/// called from the plugin's Uninitialize, tears it down.
		/// </summary>
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{ 
			e.Cancel = true; 
			base.OnClosing( e ); 
		}

		private void button1_Click_1(object sender, System.EventArgs e)
		{

		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
		
		}
	}

	/// <summary>
	/// Orders ListView items by the text of subitem col using culture-sensitive String.Compare; col
	/// 0 is the item's own text.
	/// </summary>
	class ListViewItemComparer : IComparer 
	{
		private int col;
		public ListViewItemComparer() 
		{
			col = 0;
		}
		public ListViewItemComparer(int column) 
		{
			col = column;
		}
		public int Compare(object x, object y) 
		{
			return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
		}
	}
}
