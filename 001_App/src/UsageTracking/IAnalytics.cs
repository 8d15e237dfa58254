using System;

namespace UsageTracking
{
    /// <summary>
    /// Usage telemetry as the program reports it (FiddlerApplication.oTelemetry).
    /// </summary>
    internal interface IAnalytics
    {
        void Start();

        void Stop();

        void TrackException(Exception exception);

        void TrackFeature(string category, string eventAction, string label = null);

        void TrackFeatureValue(string category, string eventAction, string label, long value);
    }
}
