/*
 * Clears entries from the WinINET URL cache and reads cookie headers by calling wininet.dll
 * directly, and serves as the ICacheManager. Both clearing methods go through DeleteEntries, which
 * enumerates one kind of entry, reuses a single unmanaged buffer that it grows when an entry needs
 * more room, and deletes each entry that matches. There is one lazily created Instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Network;
using Fiddler;

namespace WindowsPlatform
{
	/// <summary>
	/// The WinINET URL cache and cookies (Tools menu: clear WinINET cache / cookies).
	/// </summary>
	internal class WinInetService : ICacheManager
	{
		/// <summary>
		/// Win32 ERROR_INSUFFICIENT_BUFFER. The size argument then holds the size that is needed.
		/// Reading it through GetLastWin32Error works only because the imports set SetLastError.
		/// </summary>
		private const int ErrorInsufficientBuffer = 122;

		private static WinInetService instance;

		[DllImport("wininet.dll", EntryPoint = "FindFirstUrlCacheEntryA", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern IntPtr FindFirstUrlCacheEntry(string searchPattern, IntPtr entryInfo, ref uint entryInfoSize);

		[DllImport("wininet.dll", EntryPoint = "FindNextUrlCacheEntryA", SetLastError = true)]
		private static extern bool FindNextUrlCacheEntry(IntPtr enumHandle, IntPtr entryInfo, ref uint entryInfoSize);

		[DllImport("wininet.dll", SetLastError = true)]
		private static extern bool FindCloseUrlCache(IntPtr enumHandle);

		[DllImport("wininet.dll", EntryPoint = "DeleteUrlCacheEntryA", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern bool DeleteUrlCacheEntry(string url);

		[DllImport("wininet.dll", EntryPoint = "InternetGetCookieA", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern bool InternetGetCookie(string url, string cookieName, StringBuilder cookieData, ref uint size);

		public static WinInetService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WinInetService();
				}
				return instance;
			}
		}

		public void ClearCacheItems(bool clearFiles, bool clearCookies)
		{
			if (clearFiles)
			{
				DeleteEntries(null, null);
			}
			if (clearCookies)
			{
				DeleteEntries("cookie:", null);
			}
		}

		public void ClearCookiesForHost(string host)
		{
			// The match is by substring, so "@example.com" also matches an entry for
			// "@example.com.au".
			DeleteEntries("cookie:", "@" + host);
		}

		public string ReadCookieHeader(string url)
		{
			uint size = 0;
			// With no buffer and a size of 0, this call only reports the size needed. A size of 0
			// afterwards means there is nothing to read, and the method gives null.
			InternetGetCookie(url, null, null, ref size);
			if (size == 0)
			{
				return null;
			}
			StringBuilder sbCookies = new StringBuilder((int)size);
			return InternetGetCookie(url, null, sbCookies, ref size) ? sbCookies.ToString() : null;
		}

		/// <summary>
		/// Deletes every cache entry the pattern enumerates (null: content, "cookie:": cookies) whose URL holds sUrlPart (null: all).
		/// </summary>
		private static void DeleteEntries(string sPattern, string sUrlPart)
		{
			uint cbEntry = 0;
			IntPtr pEntry = IntPtr.Zero;
			// With no buffer, the first call fails with ERROR_INSUFFICIENT_BUFFER and sets cbEntry
			// to the first entry's size, so the call is repeated with that much memory. Any other
			// failure, such as an empty cache, leaves hEnum zero and skips the loop.
			IntPtr hEnum = FindFirstUrlCacheEntry(sPattern, pEntry, ref cbEntry);
			if (hEnum == IntPtr.Zero && Marshal.GetLastWin32Error() == ErrorInsufficientBuffer)
			{
				pEntry = Marshal.AllocHGlobal((int)cbEntry);
				hEnum = FindFirstUrlCacheEntry(sPattern, pEntry, ref cbEntry);
			}
			// cbAlloc holds the size actually allocated. cbEntry is reset to it before each call
			// because the API overwrites cbEntry.
			uint cbAlloc = cbEntry;
			while (hEnum != IntPtr.Zero)
			{
				// lpszSourceUrlName follows the DWORD dwStructSize, aligned to a pointer.
				string sUrl = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(pEntry, IntPtr.Size));
				if (sUrlPart == null || sUrl.OICContains(sUrlPart))
				{
					DeleteUrlCacheEntry(sUrl);
				}
				cbEntry = cbAlloc;
				if (!FindNextUrlCacheEntry(hEnum, pEntry, ref cbEntry))
				{
					// Any other error, including the end of the enumeration, stops the loop.
					if (Marshal.GetLastWin32Error() != ErrorInsufficientBuffer)
					{
						break;
					}
					// The buffer grows to the size the API reported, and the same entry is fetched
					// once more.
					pEntry = Marshal.ReAllocHGlobal(pEntry, (IntPtr)cbEntry);
					cbAlloc = cbEntry;
					if (!FindNextUrlCacheEntry(hEnum, pEntry, ref cbEntry))
					{
						break;
					}
				}
			}
			// The handle is closed and the buffer freed after the loop, whichever way it ended.
			if (hEnum != IntPtr.Zero)
			{
				FindCloseUrlCache(hEnum);
			}
			if (pEntry != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pEntry);
			}
		}
	}
}
