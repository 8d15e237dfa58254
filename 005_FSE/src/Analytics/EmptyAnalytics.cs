/*
 * Do-nothing IAnalytics that the factory hands out when analytics are disabled, so callers can use
 * every tracking method without first checking whether tracking is on.
 */
using System;

namespace FSE.Analytics
{
	sealed class EmptyAnalytics : IAnalytics
	{
		public void Start()
		{
		}

		public void Stop()
		{
		}

		public void TrackException(Exception exception)
		{
		}

		public void TrackFeature(string category, string eventAction, string label = null)
		{
		}

		public void TrackFeatureValue(string category, string eventAction, string label, long value)
		{
		}
	}
}
