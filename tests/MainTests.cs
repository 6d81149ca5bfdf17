/*
 * Tests drive the Main form through its log text and Clean button, against files laid out under
 * fresh temporary folders. The static constructor points MONO_REGISTRY_PATH at one registry root
 * that all tests share. Each test calls Layout, which sets XDG_DATA_HOME to a new folder, and only
 * then calls Start, so the form sees that layout. WriteKey fills registry key folders with
 * values.xml files, and ValueNames reads them back to check what Clean removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Vacuum.Tests
{
	// Runs Main as the program does, on a LocalApplicationData ($XDG_DATA_HOME) and a Mono registry that each test lays out.
	public class MainTests
	{
		/// <summary>
		/// Keys joins this into the registry path that sits under the instance folder, so both must
		/// use the same name.
		/// </summary>
		private const string Instance = "15.0_1a2b3c4d";
		private const string Keys = "privateregistry.bin/software/microsoft/visualstudio/" + Instance + "/";
		private static readonly string[] MruItems =
		{
			"mruitems/{01235aad-8f1b-429f-9d02-61a0101ea275}/items",
			"mruitems/{699ae8f1-ac3f-44b6-8dd1-2f8af0e31311}/items",
			"mruitems/{a9c4a31f-f9cb-47a9-abc0-49ce82d0b3ac}/items",
		};
		private static readonly string[] NewProjectDialog =
		{
			"newprojectdialog/mrusettingslocalprojectlocationentries",
			"newprojectdialog/mrusettingsrecentlyusedtemplates",
		};
		/// <summary>
		/// Field initializers run before the static constructor, so the folder exists before the
		/// variable points at it.
		/// </summary>
		private static readonly string Registry = Temporary();

		static MainTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
		}

		private static string Temporary()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vacuum-" + Guid.NewGuid())).FullName;
		}

		// Lays out LocalApplicationData\Microsoft\VisualStudio with the given folders and returns LocalApplicationData.
		private static string Layout(params string[] folders)
		{
			string data = Temporary();
			// This has to be set before Start, or the form searches an earlier test's folder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
			foreach (string folder in folders)
			{
				Directory.CreateDirectory(Path.Combine(data, "Microsoft", "VisualStudio", folder));
			}
			return data;
		}

		private static Main Start()
		{
			Main main = new Main();
			main.Show();
			// Pumps queued messages, so work the form posts while showing is done before the test
			// asserts.
			Application.DoEvents();
			return main;
		}

		private static void WriteKey(string folder, params string[] names)
		{
			Directory.CreateDirectory(folder);
			// Every value gets the same string data, so only the names matter. Names go in without
			// escaping, so they must be XML-safe.
			File.WriteAllText(Path.Combine(folder, "values.xml"), "<values>" + string.Concat(names.Select(name => "<value name=\"" + name + "\" type=\"string\">C:\\work</value>")) + "</values>");
		}

		private static string[] ValueNames(string folder)
		{
			XmlDocument values = new XmlDocument();
			values.Load(Path.Combine(folder, "values.xml"));
			return values.SelectNodes("//value").Cast<XmlElement>().Select(value => value.GetAttribute("name")).ToArray();
		}

		[Fact]
		public void StartLocatesOnlyTheInstanceFolder()
		{
			string data = Layout(Instance, Instance + "Exp", "Packages");
			using (Main main = Start())
			{
				// Only the exact instance folder may be reported, not the Exp or Packages folders
				// laid out beside it.
				string path = Path.Combine(data, "Microsoft\\VisualStudio") + "\\" + Instance;
				Assert.Equal("Searching Folders...\r\nPath Located:\r\n" + path + "\r\n### Press Clean to start the process... ###\r\n", main.txtLog.Text);
			}
		}

		[Fact]
		public void CleanEmptiesTheListsAndUnmountsTheHive()
		{
			string instance = Path.Combine(Layout(Instance), "Microsoft", "VisualStudio", Instance);
			foreach (string key in MruItems)
			{
				// MRU item keys hold only numbered values, and Clean is expected to remove every
				// one of them.
				WriteKey(Path.Combine(instance, Keys + key), "0", "1");
			}
			foreach (string key in NewProjectDialog)
			{
				// Dialog keys mix entries with MaxCount, and the assertions below expect MaxCount
				// alone to survive.
				WriteKey(Path.Combine(instance, Keys + key), "Value0", "MaxCount", "LastValue");
			}
			string settings = Path.Combine(instance, "ApplicationPrivateSettings.xml");
			// This XML is malformed, so the first Clean throws an XmlException, must leave the
			// button enabled and must not leave the hive mounted.
			File.WriteAllText(settings, "<content><indexed>");
			using (Main main = Start())
			{
				main.BtnClean.PerformClick();
				Assert.Contains("System.Xml.XmlException", main.txtLog.Text);
				Assert.True(main.BtnClean.Enabled);
				Assert.False(Directory.Exists(Path.Combine(Registry, "Users", "vs2017privateregistry")));
				// Now the XML is valid: only the CodeContainers.Offline list should be emptied,
				// and Other serves as a control.
				File.WriteAllText(settings, "<content><indexed><collection name=\"CodeContainers.Offline\"><value name=\"value\">[{\"Key\":\"C:\\\\a.sln\"}]</value></collection><collection name=\"Other\"><value name=\"value\">[1]</value></collection></indexed></content>");
				// BeginInvoke only queues this click, so it runs while the click below pumps
				// messages. The log must still end with the finish line.
				main.BeginInvoke((Action)main.BtnClean.PerformClick); // a second click, while the first waits
				main.BtnClean.PerformClick();
				Assert.EndsWith("### Finished !!! ###", main.txtLog.Text);
				Assert.False(main.BtnClean.Enabled);
			}
			foreach (string key in MruItems)
			{
				Assert.Empty(ValueNames(Path.Combine(instance, Keys + key)));
			}
			foreach (string key in NewProjectDialog)
			{
				Assert.Equal(new[] { "MaxCount" }, ValueNames(Path.Combine(instance, Keys + key)));
			}
			XmlDocument document = new XmlDocument();
			document.Load(settings);
			// The offline list becomes an empty JSON array, while the Other collection keeps [1].
			Assert.Equal("[]", document.SelectSingleNode("//collection[@name='CodeContainers.Offline']/value").InnerText);
			Assert.Equal("[1]", document.SelectSingleNode("//collection[@name='Other']/value").InnerText);
			Assert.False(Directory.Exists(Path.Combine(Registry, "Users", "vs2017privateregistry")));
		}

		[Fact]
		public void CleanWithoutAnInstanceFolderLogsThatTheHiveFailedToLoad()
		{
			// With no instance folder, loading the hive fails, so nothing after it runs and the
			// button stays enabled.
			Layout("Packages");
			using (Main main = Start())
			{
				main.BtnClean.PerformClick();
				Assert.Contains("System.ComponentModel.Win32Exception", main.txtLog.Text);
				Assert.DoesNotContain("successfully loaded", main.txtLog.Text);
				Assert.DoesNotContain("### Finished !!! ###", main.txtLog.Text);
				Assert.True(main.BtnClean.Enabled);
			}
		}
	}
}
