// Stand-in for the Windows messenger add-on host that loads plug-ins through COM from the list
// under HKLM\SOFTWARE\Patchou\MsgPlus2\RegisteredPlugins. It does only the host's part for one
// plug-in assembly: registration, Initialize, the published commands, typed "/" commands,
// "configure" (the preferences button) and Uninitialize at end of input.
//   MsgPlusHost.exe <path to MLP.dll>       register, start, then read commands from stdin
//   MsgPlusHost.exe /u <path to MLP.dll>    unregister
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MsgPlusHost
{
	public static class Host
	{
		public const string PluginsKey = @"SOFTWARE\Patchou\MsgPlus2\RegisteredPlugins";
		private static Control ui;

		public static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "/u")
			{
				CallComFunctions(Assembly.LoadFrom(args[1]), typeof(ComUnregisterFunctionAttribute));
				return 0;
			}
			Assembly assembly = Assembly.LoadFrom(args[0]);
			// As with COM's codebase registration, the plug-in's own dependencies load from its folder
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				string file = Path.Combine(Path.GetDirectoryName(assembly.Location), new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(file) ? Assembly.LoadFrom(file) : null;
			};
			CallComFunctions(assembly, typeof(ComRegisterFunctionAttribute));
			List<object> plugins = Load(assembly);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				foreach (object plugin in plugins)
				{
					Console.WriteLine(Command(plugin, line.Trim()));
				}
			}
			foreach (object plugin in plugins)
			{
				OnUI(() => Call(plugin, "Uninitialize"));
			}
			return 0;
		}

		/// <summary>What COM registration does: calls each [ComRegisterFunction] (or unregister) method with its type.</summary>
		public static void CallComFunctions(Assembly assembly, Type attribute)
		{
			Registry.LocalMachine.CreateSubKey(PluginsKey).Close();
			foreach (Type type in assembly.GetExportedTypes())
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (method.IsDefined(attribute, false))
					{
						method.Invoke(null, new object[] { type });
					}
				}
			}
		}

		/// <summary>Creates and initializes each registered plug-in that the assembly holds, and prints what it publishes.</summary>
		public static List<object> Load(Assembly assembly)
		{
			StartUI();
			List<object> plugins = new List<object>();
			RegistryKey key = Registry.LocalMachine.OpenSubKey(PluginsKey);
			foreach (string name in key.GetValueNames())
			{
				Type type = assembly.GetType(key.GetValue(name).ToString());
				if (type == null)
				{
					continue;
				}
				object plugin = Activator.CreateInstance(type);
				OnUI(() => Call(plugin, "Initialize", 3, "user@example.com", null));
				object[] info = new object[3];
				Call(plugin, "GetPublishInfo", info);
				Console.WriteLine("{0}: {1} commands, {2} tags", info[0], info[1], info[2]);
				for (int i = 1; i <= (int)info[1]; i++)
				{
					object[] command = { i, null, null, null };
					Call(plugin, "GetPublishCommandInfo", command);
					Console.WriteLine("  /{0}  {1}  {2}", command[2], command[1], command[3]);
				}
				plugins.Add(plugin);
			}
			key.Close();
			return plugins;
		}

		/// <summary>One typed line, as the conversation window hands it over.</summary>
		public static string Command(object plugin, string line)
		{
			if (line == "configure")
			{
				OnUI(() => Call(plugin, "Configure"));
				return "configure: done";
			}
			if (!line.StartsWith("/"))
			{
				return line + ": not a command";
			}
			int space = line.IndexOf(' ');
			object[] args = { space < 0 ? line : line.Substring(0, space), space < 0 ? "" : line.Substring(space + 1), null, null };
			bool handled = (bool)OnUI(() => Call(plugin, "ParseCommand", args));
			return args[0] + (handled ? ": handled" : ": not handled");
		}

		/// <summary>Runs on the thread that owns the plug-in's windows, with its message loop.</summary>
		public static object OnUI(Func<object> action)
		{
			return ui.Invoke(action);
		}

		private static object Call(object plugin, string method, params object[] args)
		{
			return plugin.GetType().GetMethod(method).Invoke(plugin, args);
		}

		private static void StartUI()
		{
			if (ui != null)
			{
				return;
			}
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				ui = new Control();
				// Creating the handle here ties Invoke to this thread's message loop
				IntPtr handle = ui.Handle;
				ready.Set();
				Application.Run();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
		}
	}
}
