/*
 * Hands out the engine for the process: GetEngine returns the WindowsPlatform2 singleton on every
 * call, so all callers share one instance and its logging events.
 */
using App.Network;
using WindowsPlatform;

namespace PlatformSupport
{
	internal sealed class PlatformProvider : IEngineFactory
	{
		private static PlatformProvider instance;

		private PlatformProvider()
		{
		}

		public static PlatformProvider Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlatformProvider();
				}
				return instance;
			}
		}

		public IProxyEngine GetEngine()
		{
			return WindowsPlatform2.Instance;
		}
	}
}
