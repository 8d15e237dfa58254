/*
 * Routes the application's usage-analytics calls to a tracker built for Google Analytics, and
 * hides that tracker's own traffic from the captured sessions. Each public call becomes an
 * operation object that Call runs at once if the tracker exists, or queues otherwise. The tracker
 * is built either in the constructor, when Fiddler has already started, or on the first
 * FiddlerBoot event. That event handler then replays the queue in order under the same lock. A
 * separate handler on RequestHeadersAvailable ignores requests to the analytics host made by
 * Fiddler itself or by its scripting engine.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Fiddler;
using Fiddler.Analytics;

namespace UsageTracking
{
    internal sealed class AnalyticsGateway : IAnalytics
    {
        #region Singleton

        /// <summary>
        /// The single instance; its constructor decides once whether to build the tracker now or to
        /// wait for boot.
        /// </summary>
        private static readonly IAnalytics Analytics = new AnalyticsGateway();

        internal static IAnalytics Instance
        {
            get { return Analytics; }
        }

        #endregion

        #region Constructors and Destructors

        private AnalyticsGateway()
        {
            // ExecutionAndPublication makes BuildTracker run at most once, even if several threads
            // read Value.
            this.lazyCompositeTracker = new Lazy<ICompositeTracker>(this.BuildTracker, LazyThreadSafetyMode.ExecutionAndPublication);

            if (FiddlerApplication.IsStarted())
            {
                this.compositeTracker = this.lazyCompositeTracker.Value;
            }
            else
            {
                // The queue is created only on this path. When Fiddler has already started, the
                // tracker exists before Call can be reached, so Call never reaches Enqueue and the
                // null queue is never touched.
                this.actionQueue = new Queue<TrackingOperation>();
                FiddlerApplication.FiddlerBoot += this.OnFirstBoot;
            }

            // Subscribed on both paths, so filtering works whether or not the tracker exists yet.
            FiddlerApplication.RequestHeadersAvailable += this.RequestHeadersAvailableHandler;
        }

        #endregion

        #region Action Queue

        private void Call(TrackingOperation operation)
        {
            // The lock keeps a call from running between the tracker's creation and the queue's drain.
            lock (this.lazyCompositeTracker)
            {
                // The Lazy value is created only in the constructor or in OnFirstBoot, and both
                // assign compositeTracker before another call can see the value. So Execute can
                // read that field directly.
                if (this.lazyCompositeTracker.IsValueCreated)
                {
                    operation.Execute();
                }
                else
                {
                    this.actionQueue.Enqueue(operation);
                }
            }
        }

        private void OnFirstBoot()
        {
            // Unsubscribing first makes the tracker build and queue drain run only once, even if
            // the event fires again.
            FiddlerApplication.FiddlerBoot -= this.OnFirstBoot;

            lock (this.lazyCompositeTracker)
            {
                this.compositeTracker = this.lazyCompositeTracker.Value;
                // Draining while still holding the lock makes new calls from other threads wait,
                // so queued operations all run, in order, before any new one. For example, a
                // TrackFeature queued before boot runs before a Start that arrives during the
                // drain.
                this.ExecuteQueuedActions();
            }
        }

        private void ExecuteQueuedActions()
        {
            while (this.actionQueue.Count > 0)
            {
                var operation = this.actionQueue.Dequeue();
                operation.Execute();
            }
        }

        #endregion

        #region IAnalytics

        public void Start()
        {
            this.Call(new StartOperation(this));
        }

        public void Stop()
        {
            this.Call(new StopOperation(this));
        }

        public void TrackException(Exception exception)
        {
            this.Call(new ExceptionOperation(this, exception));
        }

        public void TrackFeature(string category, string eventAction, string label = null)
        {
            this.Call(new FeatureOperation(this, category, eventAction, label));
        }

        public void TrackFeatureValue(string category, string eventAction, string label, long value)
        {
            this.Call(new FeatureValueOperation(this, category, eventAction, label, value));
        }

        #endregion

        #region Tracker

        private ICompositeTracker BuildTracker()
        {
            IWebProxy proxy = new FiddlerAnalyticsProxy();

            // The version reported is the running Windows Forms product version.
            return TrackerBuilder.Instance.AddGoogleAnalytics(
                trackingId: "UA-000000-00",
                appName: "Fiddler",
                version: System.Windows.Forms.Application.ProductVersion,
                sampleFrequency: 0,
                proxy: proxy
            ).Build();
        }

        #region GA Filter

        /// <summary>
        /// Two cases are filtered, and only requests to the analytics host are ignored. The first
        /// case is sessions from Fiddler's own process. The second is sessions whose process name
        /// is the scripting engine name followed by the separator.
        /// </summary>
        private void RequestHeadersAvailableHandler(Session session)
        {
            // When Fiddler is decrypting HTTPS, we'll remove requests from Fiddler itself.

            if (session.LocalProcess.OICEquals(FiddlerApplication.ProcessName))
            {
                if (this.IsGoogleAnalyticsRequest(session))
                {
                    session.Ignore();
                    return;
                }
            }

            const string FIDDLER_SCRIPTING_ENGINE_NAME = "fse2";
            const string SECOND_PROCESS_SEPARATOR = ":";

            // For "fse2:1234" the last ':' is at index 4, which equals the engine name's length,
            // and the prefix "fse2" matches. For "xfse2:1" the index is 5 and the check fails.
            // With no ':' the index is -1 and the check also fails.
            int endIndex = session.LocalProcess.LastIndexOf(SECOND_PROCESS_SEPARATOR, StringComparison.OrdinalIgnoreCase);

            if (endIndex == FIDDLER_SCRIPTING_ENGINE_NAME.Length &&
                session.LocalProcess.Substring(0, endIndex).OICEquals(FIDDLER_SCRIPTING_ENGINE_NAME))
            {
                if (this.IsGoogleAnalyticsRequest(session))
                {
                    session.Ignore();
                    return;
                }
            }
        }

        private bool IsGoogleAnalyticsRequest(Session session)
        {
            // Only this exact host matches; requests to other hosts from the same processes pass
            // through untouched.
            return session.host.OICEquals(googleAnalyticsHost);
        }

        #endregion

        #endregion

        #region Operations

        /// <summary>
        /// Each operation captures its arguments when the public method is called, so it can run
        /// later against the gateway's tracker once that exists.
        /// </summary>
        private abstract class TrackingOperation
        {
            protected readonly AnalyticsGateway gateway;

            protected TrackingOperation(AnalyticsGateway analytics)
            {
                this.gateway = analytics;
            }

            public abstract void Execute();
        }

        private class StartOperation : TrackingOperation
        {
            public StartOperation(AnalyticsGateway analytics) : base(analytics)
            {
            }

            public override void Execute()
            {
                // The app view is sent only on the first Start after construction or after a Stop.
                // A second Start with no Stop in between sends none.
                bool trackInitialStart = !this.gateway.isFirstStartTracked;
                this.gateway.compositeTracker.Start(sendAppView: trackInitialStart);
                this.gateway.isFirstStartTracked = true;
            }
        }

        private class StopOperation : TrackingOperation
        {
            public StopOperation(AnalyticsGateway analytics) : base(analytics)
            {
            }

            public override void Execute()
            {
                this.gateway.compositeTracker.Stop();
                // Clearing the flag lets the next Start send an app view again.
                this.gateway.isFirstStartTracked = false;
            }
        }

        private class ExceptionOperation : TrackingOperation
        {
            private readonly Exception exception;

            public ExceptionOperation(AnalyticsGateway analytics, Exception exception) : base(analytics)
            {
                this.exception = exception;
            }

            public override void Execute()
            {
                // Exceptions reported through this path are always marked non-fatal.
                this.gateway.compositeTracker.TrackException(this.exception, isFatal: false);
            }
        }

        private class FeatureOperation : TrackingOperation
        {
            protected readonly string category;
            protected readonly string eventAction;
            protected readonly string label;

            public FeatureOperation(AnalyticsGateway analytics, string category, string eventAction, string label) : base(analytics)
            {
                this.category = category;
                this.eventAction = eventAction;
                this.label = label;
            }

            public override void Execute()
            {
                this.gateway.compositeTracker.TrackFeature(this.category, this.eventAction, this.label);
            }
        }

        /// <summary>
        /// Reuses the category, action and label fields of FeatureOperation and adds the numeric
        /// value.
        /// </summary>
        private class FeatureValueOperation : FeatureOperation
        {
            private readonly long value;

            public FeatureValueOperation(AnalyticsGateway analytics, string category, string eventAction, string label, long value)
                : base(analytics, category, eventAction, label)
            {
                this.value = value;
            }

            public override void Execute()
            {
                this.gateway.compositeTracker.TrackFeatureValue(this.category, this.eventAction, this.label, this.value);
            }
        }

        #endregion

        #region Fields

        private readonly Lazy<ICompositeTracker> lazyCompositeTracker;
        private readonly Queue<TrackingOperation> actionQueue;
        private ICompositeTracker compositeTracker;
        /// <summary>
        /// Stays false until a StartOperation runs; StopOperation sets it back to false.
        /// </summary>
        private bool isFirstStartTracked;

        private const string googleAnalyticsHost = "ssl.google-analytics.com";

        #endregion
    }
}
