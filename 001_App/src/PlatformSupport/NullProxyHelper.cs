/*
 * Supplies one shared IProxyHelper whose every operation throws NotSupportedException with the
 * unsupported-platform message, so any attempt to use proxy features on such a platform fails at
 * the call.
 */
using System;
using App.Network;

namespace PlatformSupport
{
	internal class NullProxyHelper : IProxyHelper
	{
		private static NullProxyHelper instance;

		private NullProxyHelper()
		{
		}

		/// <summary>
		/// Created on first access and reused afterwards; the constructor is private, so this
		/// property is the only way to obtain an instance.
		/// </summary>
		public static NullProxyHelper Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new NullProxyHelper();
				}
				return instance;
			}
		}

		public void Initialize()
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		public string GetVersion()
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		public void Reset()
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		public void SetProxy(string first, string second)
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}
	}
}
