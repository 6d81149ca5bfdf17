/*
 * Finds one per-instance IDE settings folder when the form loads. On Clean, it mounts that
 * folder's privateregistry.bin as a temporary hive under HKEY_USERS, deletes recent-item values
 * from it, empties one collection in ApplicationPrivateSettings.xml and unmounts the hive.
 * Main_Load must run first because it sets path, which every file and key name in BtnClean_Click
 * is built from. The click handler keeps its open keys, the hive name and the last native return
 * code in fields, so both the success path and the catch block can close the keys and then unload
 * the hive.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using NAudio.Wave;
using Vacuum;
using Vacuum.My;
using Vacuum.My.Resources;


namespace Vacuum
{
	[DesignerGenerated]
	public class Main  : Form
	{
		/// <summary>
		/// Load is hooked before InitializeComponent runs. The WaveOut device is created once and
		/// reused by every Clean click.
		/// </summary>
		public Main()
		{
			base.Load += Main_Load;
			waveOut = new WaveOut();
			InitializeComponent();
		}

		/// <summary>
		/// Exits unless the process runs as administrator, whose token holds the privileges the
		/// hive load needs. It also exits while any devenv process exists, because the running IDE
		/// keeps the hive file open. Otherwise it scans the VisualStudio folder under local app
		/// data for instance directories.
		/// </summary>
		private void Main_Load(object sender, EventArgs e)
		{
			ActiveControl = lblInfo;
			lblInfo.Text = "This tool will clean MRUItems | Search Items | Recently Used Templates | Local Project Location Entries | Recent Projects on Start Up Page\r\n\r\nCoded by Alrelin\r\nBuilt on 16/07/2017\r\nv1.0.1";
			txtLog.ReadOnly = true;
			bool flag = !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
			if (flag)
			{
				MessageBox.Show("Cleaner must be run as admin !", "Visual Studio 2017 Cleaner", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				Application.Exit();
			}
			else
			{
				Process[] processesByName = Process.GetProcessesByName("devenv");
				checked
				{
					if (processesByName.Length > 0)
					{
						MessageBox.Show("Please close Visual Studio and allow 1 min before running the cleaner !", "Visual Studio 2017 Cleaner", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						Application.Exit();
					}
					else
					{
						txtLog.Text = "Searching Folders...\r\n";
						// Accepts a 4 to 8 character suffix with at least one digit and one
						// letter. For a folder named 15.0_ab12cd34 the suffix ab12cd34 matches;
						// 15.0_abcd fails because it has no digit.
						Regex regex = new Regex(@"^(?=.*\d)(?=.*[a-zA-Z]).{4,8}$");
						string visualStudioFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft\\VisualStudio");
						DirectoryInfo di = new DirectoryInfo(visualStudioFolder);
						DirectoryInfo[] directories = di.GetDirectories();
						int num = 0;
						int num2 = directories.Length - 1;
						for (int i = num; i <= num2; i++)
						{
							DirectoryInfo directoryInfo = directories[i];
							bool flag2 = directoryInfo.Name.StartsWith("15.0_") && regex.IsMatch(directoryInfo.Name.Substring(5));
							if (flag2)
							{
								// When several folders match, path keeps the last one, and only
								// that instance is cleaned.
								path = visualStudioFolder + "\\" + directoryInfo.Name;
								txtLog.Text += "Path Located:\r\n" + path + "\r\n";
								txtLog.Text += "### Press Clean to start the process... ###\r\n";
							}
						}
					}
				}
			}
		}

		private void PictureBox1_Click(object sender, EventArgs e)
		{
			// Runs on its own thread so launching the link never blocks the UI. A failure only
			// shows a message box.
			new Thread((ThreadStart)delegate
			{
				try
				{
					Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					MessageBox.Show("Error opening donation link...");
					ProjectData.ClearProjectError();
				}
				}).Start();
		}

		private void BtnClean_Click(object sender, EventArgs e)
		{
			try
			{
				// Disabled first so a click handled during the DoEvents pumping in wait cannot
				// start a second load of the same hive.
				BtnClean.Enabled = false;
				// Plays the embedded MP3 resource on a background thread through the shared
				// waveOut, so the sound does not hold up the steps below.
				new Thread((ThreadStart)delegate
				{
					MemoryStream memoryStream = new MemoryStream(Resources.effect);
					Mp3FileReader waveProvider = new Mp3FileReader(memoryStream);
					waveOut.Init(waveProvider);
					waveOut.Play();
				}).Start();
				txtLog.Text += "Mouting Hive...\r\n";
				hProcess = API.GetCurrentProcess();
				// RegLoadKey needs SeRestorePrivilege and SeBackupPrivilege enabled on the
				// caller's token. The token is therefore opened with adjust and query rights, and
				// each privilege is enabled through its own single-entry block.
				retVal = API.OpenProcessToken(hProcess, API.TOKEN_ADJUST_PRIVILEGES | API.TOKEN_QUERY, ref API.MyToken);
				API.LUID restoreLuid = default(API.LUID);
				API.LUID backupLuid = default(API.LUID);
				retVal = API.LookupPrivilegeValue(null, API.SE_RESTORE_NAME, ref restoreLuid);
				retVal = API.LookupPrivilegeValue(null, API.SE_BACKUP_NAME, ref backupLuid);
				API.TP1.PrivilegeCount = 1u;
				API.TP1.Privileges.attributes = API.SE_PRIVILEGE_ENABLED;
				API.TP1.Privileges.luid = restoreLuid;
				API.TOKEN_PRIVILEGES prevstate = default(API.TOKEN_PRIVILEGES);
				int length = 0;
				checked
				{
					retVal = API.AdjustTokenPrivileges(API.MyToken, 0, ref API.TP1, API.TP1.Size(), ref prevstate, ref length);
					API.TP2.PrivilegeCount = 1u;
					API.TP2.Privileges.attributes = API.SE_PRIVILEGE_ENABLED;
					API.TP2.Privileges.luid = backupLuid;
					retVal = API.AdjustTokenPrivileges(API.MyToken, 0, ref API.TP2, API.TP2.Size(), ref prevstate, ref length);
					strUserHivePath = path + "\\privateregistry.bin";
					strLoadedHiveName = "VS2017PrivateRegistry";
					// A zero retVal means success; any other code is thrown as a Win32Exception
					// and logged by the catch block. The mounted hive appears as
					// HKEY_USERS\VS2017PrivateRegistry, and the unload must pass that same name.
					retVal = API.RegLoadKey(API.HKEY_USERS, ref strLoadedHiveName, ref strUserHivePath);
					if (retVal != 0)
					{
						throw new Win32Exception(retVal);
					}
					// The instance folder name, for example 15.0_ab12cd34, is also the subkey name
					// under Software\Microsoft\VisualStudio inside the hive.
					string instance = path.Split('\\').Last();
					txtLog.Text += "Registry Hive successfully loaded...\r\n";
					regKey = MyProject.Computer.Registry.Users.OpenSubKey(strLoadedHiveName, true);
					// OpenSubKey returns null for a list that does not exist, so every key is
					// null-checked before it is cleared and before it is closed.
					key1 = regKey.OpenSubKey("Software\\Microsoft\\VisualStudio\\" + instance + "\\MRUItems\\{01235aad-8f1b-429f-9d02-61a0101ea275}\\Items", true);
					key2 = regKey.OpenSubKey("Software\\Microsoft\\VisualStudio\\" + instance + "\\MRUItems\\{699ae8f1-ac3f-44b6-8dd1-2f8af0e31311}\\Items", true);
					key3 = regKey.OpenSubKey("Software\\Microsoft\\VisualStudio\\" + instance + "\\MRUItems\\{a9c4a31f-f9cb-47a9-abc0-49ce82d0b3ac}\\Items", true);
					key4 = regKey.OpenSubKey("Software\\Microsoft\\VisualStudio\\" + instance + "\\NewProjectDialog\\MRUSettingsLocalProjectLocationEntries", true);
					key5 = regKey.OpenSubKey("Software\\Microsoft\\VisualStudio\\" + instance + "\\NewProjectDialog\\MRUSettingsRecentlyUsedTemplates", true);
					txtLog.Text += "Clean Process Started...\r\n";
					bool flag = regKey != null;
					if (flag)
					{
						bool flag2 = key1 != null;
						if (flag2)
						{
							string[] valueNames = key1.GetValueNames();
							foreach (string text in valueNames)
							{
								bool flag3 = text.ToString() != null;
								if (flag3)
								{
									key1.DeleteValue(text);
								}
							}
						}
						bool flag4 = key2 != null;
						if (flag4)
						{
							string[] valueNames = key2.GetValueNames();
							foreach (string text2 in valueNames)
							{
								bool flag5 = text2.ToString() != null;
								if (flag5)
								{
									key2.DeleteValue(text2);
								}
							}
						}
						bool flag6 = key3 != null;
						if (flag6)
						{
							string[] valueNames = key3.GetValueNames();
							foreach (string text3 in valueNames)
							{
								bool flag7 = text3.ToString() != null;
								if (flag7)
								{
									key3.DeleteValue(text3);
								}
							}
						}
						bool flag8 = key4 != null;
						if (flag8)
						{
							string[] valueNames = key4.GetValueNames();
							foreach (string text4 in valueNames)
							{
								// Only value names containing Value are deleted from the
								// project-location and template lists; other values in those keys
								// stay.
								bool flag9 = text4.ToString() != null & text4.ToString().Contains("Value");
								if (flag9)
								{
									key4.DeleteValue(text4);
								}
							}
						}
						bool flag10 = key5 != null;
						if (flag10)
						{
							string[] valueNames = key5.GetValueNames();
							foreach (string text5 in valueNames)
							{
								bool flag11 = text5.ToString() != null & text5.ToString().Contains("Value");
								if (flag11)
								{
									key5.DeleteValue(text5);
								}
							}
						}
					}
					XmlDocument xmlDocument = new XmlDocument();
					// With no resolver, external entities and DTD references in the settings file
					// are not fetched while loading.
					xmlDocument.XmlResolver = null;
					// The stream is disposed right after loading, so Save can reopen the same path
					// for writing.
					using (FileStream fileStream = new FileStream(path + "\\ApplicationPrivateSettings.xml", FileMode.Open, FileAccess.ReadWrite))
					{
						xmlDocument.Load(fileStream);
					}
					foreach (XmlNode xmlNode in xmlDocument.SelectNodes("//collection"))
					{
						// Uses a binary, case-sensitive comparison. The first child of each
						// matching collection has its text replaced by [].
						bool flag12 = Operators.CompareString(xmlNode.Attributes["name"].Value, "CodeContainers.Offline", false) == 0;
						if (flag12)
						{
							xmlNode.ChildNodes.Item(0).InnerText = "[]";
						}
					}
					xmlDocument.PreserveWhitespace = true;
					xmlDocument.Save(path + "\\ApplicationPrivateSettings.xml");
					// Pauses two seconds while still pumping messages, so the log text keeps
					// repainting.
					wait(2000);
					txtLog.Text += "### Clean Success ###\r\n";
					BtnClean.Enabled = false;
					txtLog.Text += "Closing Registry Keys...\r\n";
					// Subkeys and the root key are closed before the unload, because RegUnLoadKey
					// fails while handles into the hive are still open.
					bool flag13 = key1 != null;
					if (flag13)
					{
						key1.Close();
					}
					bool flag14 = key2 != null;
					if (flag14)
					{
						key2.Close();
					}
					bool flag15 = key3 != null;
					if (flag15)
					{
						key3.Close();
					}
					bool flag16 = key4 != null;
					if (flag16)
					{
						key4.Close();
					}
					bool flag17 = key5 != null;
					if (flag17)
					{
						key5.Close();
					}
					bool flag18 = regKey != null;
					if (flag18)
					{
						regKey.Close();
					}
					txtLog.Text += "Unmounting Registry Hive...\r\n";
					// At this point retVal still holds the RegLoadKey result, and zero means the
					// hive is mounted.
					bool flag19 = retVal == 0;
					if (flag19)
					{
						retVal = API.RegUnLoadKey(API.HKEY_USERS, ref strLoadedHiveName);
					}
					txtLog.Text += "### Finished !!! ###";
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				txtLog.Text += ex.ToString() + "\r\n";
				BtnClean.Enabled = true;
				// Re-enables Clean for another attempt and closes whatever keys were opened before
				// the failure, ahead of the unload for the same reason as on the success path.
				foreach (RegistryKey key in new[] { key1, key2, key3, key4, key5, regKey })
				{
					key?.Close();
				}
				// The unload runs only when retVal is zero, the code RegLoadKey returns once the
				// hive is mounted.
				if (retVal == 0)
				{
					retVal = API.RegUnLoadKey(API.HKEY_USERS, ref strLoadedHiveName);
				}
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Busy-waits for interval milliseconds, calling Application.DoEvents on each pass so the
		/// form keeps painting and handling input. Zero or a negative interval returns at once.
		/// </summary>
		private void wait(int interval)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			while (stopwatch.ElapsedMilliseconds < interval)
			{
				Application.DoEvents();
			}
			stopwatch.Stop();
		}



		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				bool flag = disposing && components != null;
				if (flag)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
			txtLog = new TextBox();
			BtnClean = new Button();
			PictureBox1 = new PictureBox();
			PictureBox2 = new PictureBox();
			lblInfo = new Label();
			PictureBox3 = new PictureBox();
			((ISupportInitialize)PictureBox1).BeginInit();
			((ISupportInitialize)PictureBox2).BeginInit();
			((ISupportInitialize)PictureBox3).BeginInit();
			SuspendLayout();
			txtLog.BackColor = Color.FromArgb(76, 74, 72);
			txtLog.Cursor = Cursors.No;
			txtLog.ForeColor = SystemColors.Info;
			txtLog.Location = new Point(12, 12);
			txtLog.Multiline = true;
			txtLog.Name = "txtLog";
			txtLog.ScrollBars = ScrollBars.Vertical;
			txtLog.Size = new Size(387, 151);
			txtLog.TabIndex = 0;
			BtnClean.Location = new Point(461, 184);
			BtnClean.Name = "BtnClean";
			BtnClean.Size = new Size(75, 23);
			BtnClean.TabIndex = 3;
			BtnClean.Text = "Clean";
			BtnClean.UseVisualStyleBackColor = true;
			PictureBox1.Cursor = Cursors.Hand;
			PictureBox1.Image = Resources.btn_donate_cc_147x47;
			PictureBox1.Location = new Point(424, 225);
			PictureBox1.Name = "PictureBox1";
			PictureBox1.Size = new Size(147, 47);
			PictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
			PictureBox1.TabIndex = 5;
			PictureBox1.TabStop = false;
			PictureBox2.Cursor = Cursors.Hand;
			PictureBox2.Image = Resources.help;
			PictureBox2.Location = new Point(547, 12);
			PictureBox2.Name = "PictureBox2";
			PictureBox2.Size = new Size(24, 24);
			PictureBox2.SizeMode = PictureBoxSizeMode.AutoSize;
			PictureBox2.TabIndex = 6;
			PictureBox2.TabStop = false;
			lblInfo.ForeColor = Color.White;
			lblInfo.Location = new Point(12, 184);
			lblInfo.Name = "lblInfo";
			lblInfo.Size = new Size(387, 88);
			lblInfo.TabIndex = 7;
			lblInfo.Text = "0";
			PictureBox3.Image = Resources.vacuum_512;
			PictureBox3.Location = new Point(447, 64);
			PictureBox3.Name = "PictureBox3";
			PictureBox3.Size = new Size(100, 99);
			PictureBox3.SizeMode = PictureBoxSizeMode.StretchImage;
			PictureBox3.TabIndex = 8;
			PictureBox3.TabStop = false;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.FromArgb(40, 40, 40);
			ClientSize = new Size(583, 284);
			Controls.Add(PictureBox3);
			Controls.Add(lblInfo);
			Controls.Add(PictureBox2);
			Controls.Add(PictureBox1);
			Controls.Add(BtnClean);
			Controls.Add(txtLog);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Icon = (Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			Name = "Main";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Vacuum - Visual Studio 2017 Cleaner";
			((ISupportInitialize)PictureBox1).EndInit();
			((ISupportInitialize)PictureBox2).EndInit();
			((ISupportInitialize)PictureBox3).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		internal virtual TextBox txtLog
		{
			get
			{
				return _txtLog;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_txtLog = value;
			}
		}

		internal virtual Button BtnClean
		{
			get
			{
				return _BtnClean;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Moves BtnClean_Click from the old button to the new one. The assignment in
				// InitializeComponent is therefore what connects the Clean handler.
				EventHandler clickEventHandler = BtnClean_Click;
				bool flag = _BtnClean != null;
				if (flag)
				{
					_BtnClean.Click -= clickEventHandler;
				}
				_BtnClean = value;
				bool flag2 = _BtnClean != null;
				if (flag2)
				{
					_BtnClean.Click += clickEventHandler;
				}
			}
		}

		internal virtual PictureBox PictureBox1
		{
			get
			{
				return _PictureBox1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// The same rewiring connects PictureBox1_Click to whichever picture box is
				// assigned.
				EventHandler clickEventHandler = PictureBox1_Click;
				bool flag = _PictureBox1 != null;
				if (flag)
				{
					_PictureBox1.Click -= clickEventHandler;
				}
				_PictureBox1 = value;
				bool flag2 = _PictureBox1 != null;
				if (flag2)
				{
					_PictureBox1.Click += clickEventHandler;
				}
			}
		}

		internal virtual PictureBox PictureBox2
		{
			get
			{
				return _PictureBox2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_PictureBox2 = value;
			}
		}

		internal virtual Label lblInfo
		{
			get
			{
				return _lblInfo;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_lblInfo = value;
			}
		}

		internal virtual PictureBox PictureBox3
		{
			get
			{
				return _PictureBox3;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_PictureBox3 = value;
			}
		}

		private RegistryKey regKey;
		private RegistryKey key1;
		private RegistryKey key2;
		private RegistryKey key3;
		private RegistryKey key4;
		private RegistryKey key5;
		/// <summary>
		/// Holds the last native return code. Both the success path and the catch block read it to
		/// decide whether the hive needs unloading.
		/// </summary>
		private int retVal;
		private string strLoadedHiveName;
		private string strUserHivePath;
		private IntPtr hProcess;
		/// <summary>
		/// Full path of the matched instance folder, set by Main_Load and null until a folder
		/// matches.
		/// </summary>
		private string path;
		public WaveOut waveOut;
		private IContainer components;
		[AccessedThroughProperty("txtLog")]
		private TextBox _txtLog;
		[AccessedThroughProperty("BtnClean")]
		private Button _BtnClean;
		[AccessedThroughProperty("PictureBox1")]
		private PictureBox _PictureBox1;
		[AccessedThroughProperty("PictureBox2")]
		private PictureBox _PictureBox2;
		[AccessedThroughProperty("lblInfo")]
		private Label _lblInfo;
		[AccessedThroughProperty("PictureBox3")]
		private PictureBox _PictureBox3;
	}
}
