using System;
using System.Reflection;
using System.Timers;
using Microsoft.OfficeLabs.Diagnostics;
using Crocuts.Properties;
using Crocuts.Sqm.DataPoints;

namespace Crocuts.Sqm
{
    // Manages all SQM Session Management & Upload
    // All values go into the SqmSessionManager singleton class which represents one SQM session.

    /// <summary>
    /// Manages all SQM Session Management & Upload
    /// </summary>
    public class SqmSessionManager : IDisposable
    {
        // SQM application id.
        private const uint SqmApplicationId = 11;

        // SQM Session
        private const string SqmSessionId = "CrocutsSqmSession";

        // SQM Application name
        private const string SqmApplicationName = "Crocuts";

        // Default/Shared SQM Manager
        private static SqmSessionManager defaultSessionManager;

        // Held while the session is read or written, and while the upload timer replaces it
        private static readonly object sessionLock = new object();

        /// <summary>
        ///  Initializes static members of the <see cref="SqmSessionManager"/> class.
        /// </summary>
        static SqmSessionManager()
        {
            // Recording is on by default. Only AddToStream reads this flag.
            Enabled = true;
        }

        #region constructors
        /// <summary>
        /// Initializes a new instance of the SqmSessionManager class.
        /// </summary>
        private SqmSessionManager()
        {
            // Three cases. After more than 365 days, the stamp is reset to now and a fresh session
            // starts without uploading. When at least one interval has passed, the upload also
            // starts the new session. Otherwise a session simply starts. For example, with a 1-day
            // interval and a last upload 3 days ago, an upload happens now.
            TimeSpan timeSinceLastUpload = DateTime.Now - Crocuts.Properties.Settings.Default.SqmLastUpload;

            if (timeSinceLastUpload.TotalDays > 365)
            {
                Crocuts.Properties.Settings.Default.SqmLastUpload = DateTime.Now;
                this.StartNewSQMSession();
            }
            else if (timeSinceLastUpload >= Crocuts.Properties.Settings.Default.SqmUploadInterval)
            {
                this.UploadSqmPointsToServer();
            }
            else
            {
                this.StartNewSQMSession();
            }

            // The timer is set up in every case, so a later upload happens every interval after
            // construction.
            this.SetUpSQMTimer();
        }

        /// <summary>
        /// Finalizes an instance of the SqmSessionManager class.
        /// </summary>
        ~SqmSessionManager()
        {
            this.Dispose(false);
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether Sqm is enabled or disabled.
        /// </summary>
        /// <value>A value indicating whether Sqm is enabled or disabled.</value>
        public static bool Enabled { get; set; }

        /// <summary>
        /// Gets the default SqmSessionManager instance.
        /// </summary>
        /// <value>The default SqmSessionManager instance.</value>
        public static SqmSessionManager Default
        {
            get
            {
                // The first access to Default builds the manager, which can start an upload and
                // always starts the timer.
                if (defaultSessionManager == null)
                {
                    defaultSessionManager = new SqmSessionManager();
                }

                return defaultSessionManager;
            }
        }

        /// <summary>
        /// Gets the SQM session.
        /// </summary>
        /// <value>The SQM session.</value>
        public SqmSession Session { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the manager is disposed.
        /// </summary>
        /// <value>A value indicating whether the manager is disposed.</value>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Gets or sets SQM Upload Timer
        /// </summary>
        /// <value>Timer to handle thread.</value>
        private System.Timers.Timer UploadTimer { get; set; }

        /// <summary>
        /// Adds the value "1" to the specified data point value.
        /// For counter data points that previously have no values sets the value to "1".
        /// </summary>
        /// <param name="dataPoint">The specified data point.</param>
        /// <param name="commandId">The value to add.</param>
        public static void AddToStream(DataPoint dataPoint, CommandId commandId)
        {
            // Enabled is tested first, so while recording is disabled Default is never touched and
            // the manager is not created. The indexer yields null for ids not registered in
            // InitializeSQMSession.
            lock (sessionLock)
            {
                if (Enabled && Default.Session[(uint)dataPoint] != null)
                {
                    Default.Session[(uint)dataPoint].AddToStream(1, (uint)commandId);
                }
            }
        }

        /// <summary>
        /// Adds a command to the command id stream.
        /// </summary>
        /// <param name="commandId">The specified command id.</param>
        public static void RecordCommand(CommandId commandId)
        {
            AddToStream(DataPoint.CommandIdStream, commandId);
        }

        /// <summary>
        /// Sets the specified data point value.
        /// For counter data points that previously have no values sets the value to "1".
        /// </summary>
        /// <param name="dataPoint">The specified data point.</param>
        /// <param name="value">The value to set.</param>
        public static void SetValue(DataPoint dataPoint, int value)
        {
            lock (sessionLock)
            {
                if (Default.Session[(uint)dataPoint] != null)
                {
                    // A negative value wraps when cast. For example, -1 becomes 4294967295.
                    Default.Session[(uint)dataPoint].SetValue((uint)value);
                }
            }
        }

        // CLEANUP

        /// <summary>
        /// Dispose Class and SQM Items
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // SQM UPLOAD HELPERS

        /// <summary>
        /// Starts a new SQM session.
        /// </summary>
        private void StartNewSQMSession()
        {
            this.InitializeSQMSession();
            this.SetupDefaultSQMDataPoints();
        }

        /// <summary>
        /// Sets up the initial state for the SQM session.
        /// </summary>
        private void InitializeSQMSession()
        {
            // Only the four ids below are registered. Any other DataPoint reads back as null and
            // is ignored by AddToStream and SetValue.
            this.Session = Microsoft.OfficeLabs.Diagnostics.Sqm.GetSession(SqmSessionId, SqmApplicationName, true);
            SqmDataPointCreationParameter[] dataPointCreationParameters =
            {
                new SqmDataPointCreationParameter((uint)DataPoint.CommandIdStream, SqmDataPointType.CounterOrStream),
                new SqmDataPointCreationParameter((uint)DataPoint.CommandIdStreamAddCount, SqmDataPointType.CounterOrStream),
                new SqmDataPointCreationParameter((uint)DataPoint.CommandIdStreamCount, SqmDataPointType.CounterOrStream),
                new SqmDataPointCreationParameter((uint)DataPoint.ExceptionType, SqmDataPointType.String)
            };

            this.Session.AddDataPoints(dataPointCreationParameters);
        }

        /// <summary>
        /// Sets up the SQM session HeaderInfo
        /// </summary>
        private void SetupSQMSessionHeaderInfo()
        {
            this.Session.SetAppId(SqmApplicationId);
            this.Session.MachineId = Microsoft.OfficeLabs.Diagnostics.Sqm.MachineId;
            this.Session.UserId = Microsoft.OfficeLabs.Diagnostics.Sqm.UserId;

            // App version - Squishes Major, Minor, Build and Revision down to 64bits.
            Version appVersion = System.Reflection.Assembly.GetAssembly(this.GetType()).GetName().Version;

            // Build Major (16 bits) | Minor(16bits)
            uint productVersion = (uint)appVersion.Major;
            productVersion <<= 16;
            productVersion |= (uint)appVersion.Minor;

            // Build the second value - Build(16bits) | Revision(16 bits)
            uint buildAndRevision = (uint)appVersion.Build;
            buildAndRevision <<= 16;
            buildAndRevision |= (uint)appVersion.Revision;

            this.Session.SetAppVersion(productVersion, buildAndRevision);
        }

        /// <summary>
        /// Sets up the default SQM values.
        /// </summary>
        private void SetupDefaultSQMDataPoints()
        {
            this.SetupSQMSessionHeaderInfo();
        }

        /// <summary>
        /// Handles the upload of SQM datapoints to the server.
        /// Manages restarting and closing the session.
        /// </summary>
        private void UploadSqmPointsToServer()
        {
            // The previous session is disposed before its replacement is created. UploadUrl and
            // the handler are set before UploadAsync so completion is not missed.
            lock (sessionLock)
            {
                this.CloseSQMSessions();
                this.StartNewSQMSession();
            }

            this.Session.UploadUrl = Crocuts.Properties.Settings.Default.SqmUploadUrl;

            // The SQM API will handle checking whether SQM is enabled or not.
            this.Session.UploadCompleted += (sender, args) =>
            {
                // Sucess is spelled as the library exposes it. Only a successful upload advances
                // the stamp, so after a failure the constructor's interval check triggers an
                // upload again.
                if (args.Sucess)
                {
                    Crocuts.Properties.Settings.Default.SqmLastUpload = DateTime.Now;
                }
            };

            this.Session.UploadAsync();
        }

        /// <summary>
        /// Sets up time regular timed SQM data uploads.
        /// </summary>
        private void SetUpSQMTimer()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default.
            // The upload therefore runs off the UI thread once per interval.
            this.UploadTimer = new System.Timers.Timer();

            // Hook up the Elapsed event for the timer.
            this.UploadTimer.Elapsed += (source, e) =>
            {
                this.UploadSqmPointsToServer();
            };

            // Interval must be greater than zero and no more than Int32.MaxValue milliseconds, or
            // the assignment throws.
            this.UploadTimer.Interval = Crocuts.Properties.Settings.Default.SqmUploadInterval.TotalMilliseconds;
            this.UploadTimer.Start();
        }

        /// <summary>
        /// Closes all SQM sessions.
        /// </summary>
        private void CloseSQMSessions()
        {
            if (this.Session != null)
            {
                this.Session.Dispose();
            }
        }

        /// <summary>
        /// Implements the dispose logic.
        /// </summary>
        /// <param name="disposing">Specifier whether it should actually dispose or not.</param>
        private void Dispose(bool disposing)
        {
            // From the finalizer, disposing is false and Session and the timer are left alone,
            // since they may already have been finalized.
            if (disposing)
            {
                this.UploadTimer.Dispose();
                this.CloseSQMSessions();
            }

            this.Disposed = true;
        }
    }
}
