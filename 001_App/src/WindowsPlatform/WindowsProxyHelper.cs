/*
 * Snapshots and changes the per-user proxy values through a single lazily created Instance.
 * Initialize should run before SetProxy so that Reset has the original values to put back.
 * RestoreValue writes a value, or deletes it when the value is null, so a value that was absent
 * before is absent again after Reset.
 */
using System;
using Microsoft.Win32;
using App.Network;

namespace WindowsPlatform
{
	/// <summary>
	/// Sets the user's system proxy through the Internet Settings registry key
	/// (ProxyEnable, ProxyServer, ProxyOverride); Mono keeps that key in its own registry files.
	/// Initialize remembers the values found, and Reset puts them back.
	/// </summary>
	internal class WindowsProxyHelper : IProxyHelper
	{
		internal const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		private static WindowsProxyHelper instance;

		private object oldEnable;

		private object oldServer;

		private object oldOverride;

		/// <summary>
		/// While this is set, a second Initialize keeps the first snapshot and does not capture a
		/// proxy written by SetProxy. Reset without a snapshot does nothing.
		/// </summary>
		private bool bSaved;

		private WindowsProxyHelper()
		{
		}

		public static WindowsProxyHelper Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WindowsProxyHelper();
				}
				return instance;
			}
		}

		public void Initialize()
		{
			if (bSaved)
			{
				return;
			}
			// CreateSubKey opens the key writable, creating it if it is missing.
			using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
			{
				oldEnable = oKey.GetValue("ProxyEnable");
				oldServer = oKey.GetValue("ProxyServer");
				oldOverride = oKey.GetValue("ProxyOverride");
			}
			bSaved = true;
		}

		public string GetVersion()
		{
			return "Internet Settings registry (HKCU\\" + InternetSettingsKey + ")";
		}

		public void Reset()
		{
			if (!bSaved)
			{
				return;
			}
			using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
			{
				RestoreValue(oKey, "ProxyEnable", oldEnable);
				RestoreValue(oKey, "ProxyServer", oldServer);
				RestoreValue(oKey, "ProxyOverride", oldOverride);
			}
			bSaved = false;
		}

		public void SetProxy(string httpProxy, string bypassList)
		{
			using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
			{
				// An empty or null proxy writes ProxyEnable as 0. A null proxy or bypass list
				// deletes its value, while an empty string is written as an empty string.
				oKey.SetValue("ProxyEnable", String.IsNullOrEmpty(httpProxy) ? 0 : 1, RegistryValueKind.DWord);
				RestoreValue(oKey, "ProxyServer", httpProxy);
				RestoreValue(oKey, "ProxyOverride", bypassList);
			}
		}

		private static void RestoreValue(RegistryKey oKey, string sName, object oValue)
		{
			if (oValue == null)
			{
				// Passing false means a value that is already missing causes no exception.
				oKey.DeleteValue(sName, false);
			}
			else
			{
				// Without a value kind, an int is stored as a DWORD and a string as a string, so
				// the values read by GetValue keep their kinds.
				oKey.SetValue(sName, oValue);
			}
		}
	}
}
