// STAND-IN for the usage-tracker library the program and the script editor report to
// (namespace Fiddler.Analytics). It sends nothing over the network: a tracker only keeps, in
// memory, what it was told.
using System;
using System.Collections.Generic;
using System.Net;

namespace Fiddler.Analytics
{
    public interface ICompositeTracker
    {
        void Start(bool sendAppView);

        void Stop();

        void TrackException(Exception exception, bool isFatal);

        void TrackFeature(string category, string action, string label);

        void TrackFeatureValue(string category, string action, string label, long value);
    }

    public class GATracker : ICompositeTracker
    {
        private readonly List<string> records = new List<string>();

        public GATracker(string measurementId, string apiSecret, string appName, string version, IWebProxy proxy)
        {
        }

        private void Keep(string format, params object[] args)
        {
            lock (records)
            {
                records.Add(string.Format(format, args));
            }
        }

        public void Start(bool sendAppView)
        {
            Keep("start {0}", sendAppView ? "appview" : string.Empty);
        }

        public void Stop()
        {
            Keep("stop");
        }

        public void TrackException(Exception exception, bool isFatal)
        {
            Keep("exception {0}{1}", exception.GetType().Name, isFatal ? " fatal" : string.Empty);
        }

        public void TrackFeature(string category, string action, string label)
        {
            Keep("feature {0}/{1}/{2}", category, action, label);
        }

        public void TrackFeatureValue(string category, string action, string label, long value)
        {
            Keep("value {0}/{1}/{2}={3}", category, action, label, value);
        }
    }

    public class TrackerBuilder
    {
        private static readonly TrackerBuilder instance = new TrackerBuilder();

        private string trackingId, appName, version;

        private IWebProxy proxy;

        public static TrackerBuilder Instance
        {
            get { return instance; }
        }

        public TrackerBuilder AddGoogleAnalytics(string trackingId, string appName, string version, double sampleFrequency, IWebProxy proxy)
        {
            this.trackingId = trackingId;
            this.appName = appName;
            this.version = version;
            this.proxy = proxy;
            return this;
        }

        public ICompositeTracker Build()
        {
            return new GATracker(trackingId, null, appName, version, proxy);
        }
    }
}
