using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using MsgPlusHost;
using Xunit;

// The plug-in's windows share one UI thread and one registry, so tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MLP.Tests
{
	/// <summary>Starts MLP as the host stand-in does, on settings of the test's choosing.</summary>
	public static class Plugins
	{
		public const string SettingsKey = @"Software\Lantemex\Music Logger Plus";

		/// <summary>Clears the settings and logged songs; a null language leaves Language unset, so no capture starts.</summary>
		public static void ResetSettings(string language)
		{
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Lantemex", false);
			if (language != null)
			{
				Registry.CurrentUser.CreateSubKey(SettingsKey).SetValue("Language", language);
			}
		}

		public static MLPPlugin Start(string language)
		{
			ResetSettings(language);
			Assembly assembly = typeof(MLPPlugin).Assembly;
			Host.CallComFunctions(assembly, typeof(ComRegisterFunctionAttribute));
			return (MLPPlugin)Host.Load(assembly)[0];
		}

		public static T Control<T>(MainForm form, string name) where T : Control
		{
			return (T)form.Controls[name];
		}

		public static bool AddData(MainForm form, string contact, string title, string artist)
		{
			MethodInfo addData = typeof(MainForm).GetMethod("addData", BindingFlags.NonPublic | BindingFlags.Instance);
			return (bool)Host.OnUI(() => addData.Invoke(form, new object[] { contact, title, artist }));
		}
	}

	/// <summary>One plug-in in English for the capture tests: each live one logs every play it sees.</summary>
	public class EnglishPlugin
	{
		public readonly MLPPlugin Plugin = Plugins.Start("English");
	}

	[CollectionDefinition("English plug-in")]
	public class EnglishPluginCollection : ICollectionFixture<EnglishPlugin>
	{
	}
}
