/*
 * Fills in the abstract engine for a platform without native support. Lookup-style members fail
 * softly, returning false with zero or empty outputs and the unsupported message. Members that
 * must act, such as OpenSession, ProcessBytes and WriteTrace, throw NotSupportedException instead.
 */
using System;
using App.Network;

namespace PlatformSupport
{
	internal abstract class UnsupportedPlatform : PlatformBase, IProxyEngine
	{
		public override bool TryResolve(int port, bool includeIPv6, out int processId, out string error)
		{
			processId = 0;
			error = UnsupportedMessages.UnsupportedPlatformMessage;
			return false;
		}

		public override bool TryReadSetting(int port, out string processName, out int processId, out string error)
		{
			processName = string.Empty;
			processId = 0;
			error = UnsupportedMessages.UnsupportedPlatformMessage;
			return false;
		}

		public override bool HighResolutionTimersEnabled => false;

		public override bool ConfigureProxy(bool enable)
		{
			return false;
		}

		/// <summary>
		/// Returns the throwing helper, so the failure appears only when one of its methods is
		/// called, not when this property is read.
		/// </summary>
		public override IProxyHelper ProxyHelper => NullProxyHelper.Instance;

		public override ISessionScope OpenSession(bool firstFlag, string name, bool secondFlag, bool thirdFlag)
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		public override byte[] ProcessBytes(byte[] data)
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		/// <summary>
		/// Echoes the caller's fallback unchanged, e.g. GetSetting(42, "unknown") yields "unknown".
		/// </summary>
		public override string GetSetting(int processId, string defaultValue)
		{
			return defaultValue;
		}

		public override void WriteTrace(string value)
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		public override bool TryGetTimestamp(out ulong timestamp)
		{
			timestamp = 0uL;
			return false;
		}
	}
}
