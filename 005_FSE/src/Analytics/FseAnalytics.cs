/*
 * Singleton IAnalytics that forwards every call to one composite tracker built in the private
 * constructor. Its only state of its own is the started flag, which lets Start tell the tracker
 * whether this is the first start since construction or since the last Stop.
 */
using Fiddler.Analytics;
using System;

namespace FSE.Analytics
{
	sealed class FseAnalytics : IAnalytics
	{
		private static readonly FseAnalytics instance = new FseAnalytics();

		private readonly ICompositeTracker compositeTrackerGA4;
		private bool started;

		private FseAnalytics()
		{
			compositeTrackerGA4 = new GATracker("YOUR_MEASUREMENT_ID", "YOUR_API_SECRET", "FiddlerScript Editor", System.Windows.Forms.Application.ProductVersion, null);
		}

		public static IAnalytics Instance => instance;

		public void Start()
		{
			// Calling Start twice passes true and then false; after Stop, the next Start passes
			// true again.
			bool isFirstCall = !this.started;
			compositeTrackerGA4.Start(isFirstCall);
			started = true;
		}

		public void Stop()
		{
			compositeTrackerGA4.Stop();
			started = false;
		}

		public void TrackException(Exception exception)
		{
			compositeTrackerGA4.TrackException(exception, false);
		}

		public void TrackFeature(string category, string eventAction, string label = null)
		{
			compositeTrackerGA4.TrackFeature(category, eventAction, label);
		}

		public void TrackFeatureValue(string category, string eventAction, string label, long value)
		{
			compositeTrackerGA4.TrackFeatureValue(category, eventAction, label, value);
		}
	}
}
