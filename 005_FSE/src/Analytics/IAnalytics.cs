/*
 * Tracking contract shared by the real tracker and the no-op; Program calls Start before any
 * tracking and Stop at exit.
 */
using System;

namespace FSE.Analytics
{
	internal interface IAnalytics
	{
		void TrackFeature(string category, string eventAction, string label = null);
		void TrackFeatureValue(string category, string eventAction, string label, long value);
		void TrackException(Exception exception);
		void Start();
		void Stop();
	}
}
