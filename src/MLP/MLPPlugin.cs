/*
 * Exposes a COM-visible plugin class with a fixed GUID that a host messenger application drives
 * through these methods. Initialize builds the main form, whose constructor starts packet capture;
 * ParseCommand shows that form for the published command; Uninitialize disposes it. Register and
 * Unregister run during COM registration to add or remove this type's ProgID under a
 * registered-plugins key. Initialize must run before ParseCommand and Uninitialize, since both use
 * frmMain.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MLP
{

	[GuidAttribute("362746C9-BF4D-46d1-9E25-C3E4090AC652")]
	public class MLPPlugin
	{

		public MainForm frmMain;

		/// <summary>
		/// The version, e-mail and messenger object arguments are ignored; creating the form is the
		/// whole setup.
		/// </summary>
		public bool Initialize(int nVersion, string sUserEmail, object iMessengerObj)
		{			
			frmMain = new MainForm();
			return true;
		}

		public void Uninitialize ()
		{
			frmMain.Dispose();
		}

		public void Configure()
		{
			About a = new About();
			a.Show();
		}

		/// <summary>
		/// Advertises one command and no tags; GetPublishCommandInfo describes that command at
		/// index 1.
		/// </summary>
		public bool GetPublishInfo (out string sPluginName, out int nCommandCount, out int nTagCount)
		{
			sPluginName = "Music Logger Plus! (/xmlp)";
			nCommandCount = 1;  // Show Music Logger Plus!
			nTagCount = 0;

			return true;
		}

		public void GetPublishCommandInfo (int nCommandIdx, out string sName, out string sValue, out string sHelp)
		{
			// Only index 1 is described; any other index gets empty strings.
			if(nCommandIdx == 1) 
			{
				sName = "Show Music Logger Plus!";
				sValue = "xmlp";
				sHelp = "No help associated with this command.";
			}
			else 
			{
				sName = "";
				sValue = "";
				sHelp = "";
			}
		}

		public void	GetPublishTagInfo (int nTagIdx, out string sName, out string sValue)
		{
			sName = "";
			sValue = "";
		}

		public bool ParseCommand (string sCommand, string sCommandArg, 
			object oConversationWnd, out string sResult)
		{
			// Case-sensitive match on the exact text "/xmlp"; returning false leaves the
			// command unhandled.
			if(string.Compare(sCommand, "/xmlp") == 0)
			{
				// Only makes the form visible; capture has been running since Initialize built the
				// form.
				frmMain.Visible = true;
				sResult = "";
				return true;
			}
			else
			{
				sResult = "";
				return false;
			}
		}

		public bool ParseTag (string sTag, object oConversationWnd, out string sResult)
		{
			sResult = "";
			return false;
		}

		public bool RecieveNotify (string sNotifyCode, string sText, string sContactName, 
			object oConversationWnd, out string sTextToSend)
		{
			sTextToSend = "";
			return false;
		}
		
		[ComRegisterFunction()]
		public static void Register(Type t) 
		{
			RegistrationServices regSrv = new RegistrationServices();
			// Registration needs write access to HKLM; the key is created if it does not exist yet.
			RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Patchou\MsgPlus2\RegisteredPlugins");
			// The value name is the type's short name and its data is the ProgID the registration
			// services derive for the type.
			rk.SetValue(t.Name, regSrv.GetProgIdForType(t));
			rk.Close();
		}

		[ComUnregisterFunction()]
		public static void Unregister(Type t) 
		{
			// DeleteValue with false does not throw when the value is already absent.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Patchou\MsgPlus2\RegisteredPlugins", true);
			rk.DeleteValue(t.Name, false);
			rk.Close();
		}
	}
     
}
