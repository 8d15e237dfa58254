/*
 * Implements each abstract engine member by delegating to a static helper. Port and process
 * lookups go to TcpPortOwnerLookup, process names to ProcessInfo, ticks to TickCounter, and
 * certificate checks to Fiddler.CertMaker. It is a singleton created on first access, and
 * PlatformProvider returns it as the engine.
 */
using PlatformSupport;
using App.Network;

namespace WindowsPlatform
{
	internal class WindowsPlatform2 : PlatformBase, IProxyEngine, ISystemEngine
	{
		private static WindowsPlatform2 instance;

		private WindowsPlatform2()
		{
		}

		public static WindowsPlatform2 Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WindowsPlatform2();
				}
				return instance;
			}
		}

		public override bool TryResolve(int port, bool includeIPv6, out int processId, out string error)
		{
			return TcpPortOwnerLookup.LookupPortOwner(port, includeIPv6, out processId, out error);
		}

		public override bool TryReadSetting(int port, out string processName, out int processId, out string error)
		{
			return TcpPortOwnerLookup.LookupProcessOwner(port, out processName, out processId, out error);
		}

		public override bool HighResolutionTimersEnabled
		{
			get
			{
				return HighResolutionTimers.EnableHighResolutionTimers;
			}
		}

		/// <summary>
		/// Writes the requested value into HighResolutionTimers.EnableHighResolutionTimers and then
		/// reads it back. It returns false when the stored value differs from the request, so
		/// callers learn whether the setting took effect.
		/// </summary>
		public override bool ConfigureProxy(bool enable)
		{
			HighResolutionTimers.EnableHighResolutionTimers = enable;
			return HighResolutionTimers.EnableHighResolutionTimers == enable;
		}

		public override IProxyHelper ProxyHelper
		{
			get
			{
				return WindowsProxyHelper.Instance;
			}
		}

		/// <summary>
		/// Not declared on PlatformBase, so callers can reach it only through a reference typed to
		/// this class.
		/// </summary>
		public ICacheManager WinINetHelper => WinInetService.Instance;

		public override ISessionScope OpenSession(bool firstFlag, string name, bool secondFlag, bool thirdFlag)
		{
			return new ProxyConfiguration(firstFlag, name, secondFlag, thirdFlag);
		}

		public override byte[] ProcessBytes(byte[] data)
		{
			return ByteTransformer.Transform(data);
		}

		public override string GetSetting(int processId, string defaultValue)
		{
			return ProcessInfo.GetProcessName(processId, defaultValue);
		}

		public override void WriteTrace(string value)
		{
			ProxyBypassSetter.Apply(value);
		}

		public override bool TryGetTimestamp(out ulong timestamp)
		{
			return TickCounter.TryGetTickCount(out timestamp);
		}

		/// <summary>
		/// Returns true at once when rootCertIsTrusted does; only otherwise is
		/// rootCertIsMachineTrusted consulted, and its answer is returned.
		/// </summary>
		public override bool CheckEnabled()
		{
			if (!Fiddler.CertMaker.rootCertIsTrusted())
			{
				return Fiddler.CertMaker.rootCertIsMachineTrusted();
			}
			return true;
		}

		public override void TrustRootCertificate()
		{
			Fiddler.CertMaker.trustRootCert();
		}
	}
}
