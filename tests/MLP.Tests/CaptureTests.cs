using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MsgPlusHost;
using Xunit;

namespace MLP.Tests
{
	/// <summary>Needs root for the raw socket, and net.ipv4.tcp_timestamps=0.</summary>
	[Collection("English plug-in")]
	public class CaptureTests
	{
		readonly MLPPlugin plugin;

		public CaptureTests(EnglishPlugin english)
		{
			plugin = english.Plugin;
			Plugins.ResetSettings("English");
			Host.Command(plugin, "/xmlp");
		}

		/// <summary>
		/// Reads one string value from a subkey of the settings key, or null when that subkey does
		/// not exist yet, which is what the polling loops wait on.
		/// </summary>
		static string Value(string key, string name)
		{
			RegistryKey found = Registry.CurrentUser.OpenSubKey(Plugins.SettingsKey + @"\" + key);
			return found == null ? null : (string)found.GetValue(name);
		}

		[Fact]
		public void PlaysSentOverTcpAreListedAndCountedPerContact()
		{
			MsnServer.Program.Main(new[] { "alice@example.com", "Song One", "Artist A" });
			MsnServer.Program.Main(new[] { "bob@example.com", "Another Song", "Artist B" });
			MsnServer.Program.Main(new[] { "alice@example.com", "Song One", "Artist A" });
			// Polls every 100 ms, for about ten seconds at most, until the first contact's first
			// track has a Count of 2, since both of that contact's plays are captured
			// asynchronously.
			for (int wait = 0; wait < 100 && Value(@"alice@example.com\Track1", "Count") != "2"; wait++)
			{
				Thread.Sleep(100);
			}

			Assert.Equal("2", Value(@"alice@example.com\Track1", "Count"));
			Assert.Equal("Song One", Value(@"alice@example.com\Track1", "Title"));
			// Sending the same title and artist again raises Track1's Count rather than adding
			// Track2, so LastID stays 1.
			Assert.Equal("1", Value("alice@example.com", "LastID"));
			Assert.Equal("1", Value(@"bob@example.com\Track1", "Count"));
			Assert.Equal("Artist B", Value(@"bob@example.com\Track1", "Artist"));
			Host.OnUI(() =>
			{
				ComboBox combo = Plugins.Control<ComboBox>(plugin.frmMain, "comboBox1");
				// Item 0 is the status entry; the contacts after it come in no fixed order, hence
				// the sort.
				Assert.Equal("Current Status", combo.Items[0]);
				Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, combo.Items.Cast<string>().Skip(1).OrderBy(s => s));
				ListBox log = Plugins.Control<ListBox>(plugin.frmMain, "listBox");
				Assert.Contains(log.Items.Cast<string>(), line => line.EndsWith(") bob@example.com has played: Another Song by: Artist B"));
				return null;
			});
		}

		[Fact]
		public void AnUnloadedPluginNoLongerCaptures()
		{
			// Start clears the settings again and loads a second instance, which is unloaded at
			// once on the UI thread.
			MLPPlugin unloaded = Plugins.Start("English");
			Host.OnUI(() => { unloaded.Uninitialize(); return null; });

			MsnServer.Program.Main(new[] { "erin@example.com", "Tune", "Band" });
			for (int wait = 0; wait < 100 && Value(@"erin@example.com\Track1", "Count") == null; wait++)
			{
				Thread.Sleep(100);
			}
			// The extra second lets any late capture land; a Count of 1 shows that only the
			// still-loaded shared plug-in logged the play.
			Thread.Sleep(1000);

			Assert.Equal("1", Value(@"erin@example.com\Track1", "Count"));
			Assert.Equal("1", Value("erin@example.com", "LastID"));
		}

		[Fact]
		public void PickingAContactListsItsSongsAndTheStatusEntryBringsTheLogBack()
		{
			Plugins.AddData(plugin.frmMain, "carol@example.com", "Tune", "Band");
			Plugins.AddData(plugin.frmMain, "carol@example.com", "Tune", "Band");
			Plugins.AddData(plugin.frmMain, "carol@example.com", "Other Tune", "Band");
			Host.OnUI(() =>
			{
				ComboBox combo = Plugins.Control<ComboBox>(plugin.frmMain, "comboBox1");
				ListView songs = Plugins.Control<ListView>(plugin.frmMain, "listView1");
				ListBox log = Plugins.Control<ListBox>(plugin.frmMain, "listBox");
				combo.SelectedItem = "carol@example.com";
				Assert.True(songs.Visible);
				Assert.False(log.Visible);
				Assert.Equal(new[] { "2 Tune Band", "1 Other Tune Band" }, songs.Items.Cast<ListViewItem>()
					.Select(item => string.Join(" ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))));

				combo.SelectedIndex = 0;
				Assert.True(log.Visible);
				Assert.False(songs.Visible);
				return null;
			});
		}

		[Fact]
		public void AddDataSkipsBackslashContactsAndNumbersNewSongsAfterLastID()
		{
			Assert.False(Plugins.AddData(plugin.frmMain, @"domain\dave", "Tune", "Band"));
			// The settings key exists because it holds Language, but it has no subkeys, so nothing
			// was stored for the rejected contact.
			Assert.Empty(Registry.CurrentUser.OpenSubKey(Plugins.SettingsKey).GetSubKeyNames());

			Registry.CurrentUser.CreateSubKey(Plugins.SettingsKey + @"\dave@example.com").SetValue("LastID", "3");
			// With LastID preset to 3, the new song is stored as Track4 and LastID becomes 4.
			Assert.True(Plugins.AddData(plugin.frmMain, "dave@example.com", "New Tune", "Band"));
			Assert.Equal("New Tune", Value(@"dave@example.com\Track4", "Title"));
			Assert.Equal("1", Value(@"dave@example.com\Track4", "Count"));
			Assert.Equal("4", Value("dave@example.com", "LastID"));
		}
	}
}
