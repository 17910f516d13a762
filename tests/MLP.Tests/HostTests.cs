using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using MsgPlusHost;
using Xunit;

namespace MLP.Tests
{
	public class HostTests
	{
		[Fact]
		public void RegisterThenUnregisterPutsAndRemovesTheProgId()
		{
			Host.CallComFunctions(typeof(MLPPlugin).Assembly, typeof(ComRegisterFunctionAttribute));
			Assert.Equal("MLP.MLPPlugin", Registry.LocalMachine.OpenSubKey(Host.PluginsKey).GetValue("MLPPlugin"));

			Host.CallComFunctions(typeof(MLPPlugin).Assembly, typeof(ComUnregisterFunctionAttribute));
			Assert.Null(Registry.LocalMachine.OpenSubKey(Host.PluginsKey).GetValue("MLPPlugin"));
		}

		[Fact]
		public void XmlpShowsTheMainWindowAndOtherCommandsAreLeftUnhandled()
		{
			// A null language leaves Language unset, so this instance starts without capturing.
			MLPPlugin plugin = Plugins.Start(null);
			Assert.False((bool)Host.OnUI(() => plugin.frmMain.Visible));

			Assert.Equal("/xmlp: handled", Host.Command(plugin, "/xmlp"));
			Assert.True((bool)Host.OnUI(() => plugin.frmMain.Visible));
			Assert.Equal("/other: not handled", Host.Command(plugin, "/other"));
		}

		[Fact]
		public void ConfigureOpensAbout()
		{
			MLPPlugin plugin = Plugins.Start(null);
			Host.Command(plugin, "configure");
			// Open forms are queried on the UI thread that owns them.
			Assert.True((bool)Host.OnUI(() => Application.OpenForms.OfType<About>().Any(form => form.Visible)));
		}
	}
}
