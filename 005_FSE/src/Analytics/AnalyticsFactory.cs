/*
 * Holds one process-wide analytics object, chosen once when the singleton is built: the real
 * tracker if CONFIG.IsAnalyticsEnabled is set, otherwise a no-op.
 */
namespace FSE.Analytics
{
	sealed class AnalyticsFactory
	{
		private static readonly AnalyticsFactory instance = new AnalyticsFactory();

		private AnalyticsFactory()
		{
			this.Analytics = CONFIG.IsAnalyticsEnabled ? FseAnalytics.Instance : new EmptyAnalytics();
		}

		internal static AnalyticsFactory Instance => instance;

		internal IAnalytics Analytics { get; private set; }
	}
}
