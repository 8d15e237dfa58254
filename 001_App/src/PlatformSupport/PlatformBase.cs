/*
 * Defines the common shape of a platform engine: subclasses supply the abstract operations, while
 * this base owns the three logging events and sends RaiseDebugSpew, RaiseError and RaiseLog
 * through one helper that wraps the text in LogEventArgs. TrustRootCertificate and CheckEnabled
 * throw unless a subclass overrides them.
 */
using System;
using App.Network;

namespace PlatformSupport
{
	internal abstract class PlatformBase : IProxyEngine
	{
		public abstract bool HighResolutionTimersEnabled { get; }

		public abstract IProxyHelper ProxyHelper { get; }

		public event EventHandler<LogEventArgs> DebugSpew;

		public event EventHandler<LogEventArgs> Error;

		public event EventHandler<LogEventArgs> Log;

		public abstract ISessionScope OpenSession(bool firstFlag, string name, bool secondFlag, bool thirdFlag);

		public abstract byte[] ProcessBytes(byte[] data);

		public abstract string GetSetting(int processId, string defaultValue);

		public abstract void WriteTrace(string value);

		public abstract bool ConfigureProxy(bool enable);

		public abstract bool TryGetTimestamp(out ulong timestamp);

		public abstract bool TryReadSetting(int port, out string processName, out int processId, out string error);

		public abstract bool TryResolve(int port, bool includeIPv6, out int processId, out string error);

		public virtual void TrustRootCertificate()
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		public virtual bool CheckEnabled()
		{
			throw new NotSupportedException(UnsupportedMessages.UnsupportedPlatformMessage);
		}

		internal void RaiseDebugSpew(string message)
		{
			RaiseEvent(DebugSpew, message);
		}

		internal void RaiseError(string message)
		{
			RaiseEvent(Error, message);
		}

		internal void RaiseLog(string message)
		{
			RaiseEvent(Log, message);
		}

		/// <summary>
		/// The event's current delegate arrives as an argument, so the null check and the call use
		/// the same snapshot, and a handler removed in between cannot cause a null dereference;
		/// with no subscribers the message is simply dropped.
		/// </summary>
		private void RaiseEvent(EventHandler<LogEventArgs> handler, string message)
		{
			if (handler != null)
			{
				handler(this, new LogEventArgs(message));
			}
		}
	}
}
