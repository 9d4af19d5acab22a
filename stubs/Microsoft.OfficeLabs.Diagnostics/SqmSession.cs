// Stand-in for the usage-data (SQM) client library, which cannot be had: a small working
// replacement with only the members that Crocuts calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Microsoft.OfficeLabs.Diagnostics
{
    public class SqmUploadCompletedEventArgs : EventArgs
    {
        public SqmUploadCompletedEventArgs(bool sucess)
        {
            Sucess = sucess;
        }

        /// <summary>
        /// True only when the server answered the upload with success.
        /// </summary>
        public bool Sucess { get; private set; }
    }

    /// <summary>
    /// Records data points under a session id and uploads them as plain text by HTTP POST.
    /// </summary>
    public class SqmSession : IDisposable
    {
        private readonly string sessionId;
        private readonly string applicationName;
        private readonly Dictionary<uint, SqmDataPoint> dataPoints;
        private uint appId;
        private uint appVersion;
        private uint appBuild;

        internal SqmSession(string sessionId, string applicationName, Dictionary<uint, SqmDataPoint> dataPoints)
        {
            this.sessionId = sessionId;
            this.applicationName = applicationName;
            this.dataPoints = dataPoints;
        }

        public event EventHandler<SqmUploadCompletedEventArgs> UploadCompleted;

        public Guid MachineId { get; set; }

        public Guid UserId { get; set; }

        public string UploadUrl { get; set; }

        /// <summary>
        /// The data point of that id, or null when none was added.
        /// </summary>
        public SqmDataPoint this[uint id]
        {
            get
            {
                lock (dataPoints)
                {
                    SqmDataPoint dataPoint;
                    dataPoints.TryGetValue(id, out dataPoint);
                    return dataPoint;
                }
            }
        }

        /// <summary>
        /// Adds the data points not held yet; those held keep their values.
        /// </summary>
        public void AddDataPoints(SqmDataPointCreationParameter[] parameters)
        {
            lock (dataPoints)
            {
                foreach (SqmDataPointCreationParameter parameter in parameters)
                {
                    if (!dataPoints.ContainsKey(parameter.Id))
                    {
                        dataPoints.Add(parameter.Id, new SqmDataPoint());
                    }
                }
            }
        }

        public void SetAppId(uint id)
        {
            appId = id;
        }

        public void SetAppVersion(uint version, uint build)
        {
            appVersion = version;
            appBuild = build;
        }

        /// <summary>
        /// Posts the session's header and values to UploadUrl in the background, then raises
        /// UploadCompleted. The stream values sent are removed only when the upload succeeds.
        /// </summary>
        public void UploadAsync()
        {
            var body = new StringBuilder();
            body.AppendLine("Session=" + sessionId);
            body.AppendLine("Application=" + applicationName);
            body.AppendLine("AppId=" + appId);
            body.AppendLine("AppVersion=" + appVersion + "." + appBuild);
            body.AppendLine("MachineId=" + MachineId);
            body.AppendLine("UserId=" + UserId);
            var sent = new Dictionary<SqmDataPoint, int>();
            lock (dataPoints)
            {
                foreach (KeyValuePair<uint, SqmDataPoint> pair in dataPoints.OrderBy(pair => pair.Key))
                {
                    sent.Add(pair.Value, pair.Value.StreamCount);
                    body.AppendLine(pair.Key + "=" + pair.Value);
                }
            }

            string url = UploadUrl;
            ThreadPool.QueueUserWorkItem(state =>
            {
                bool success = false;
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "text/plain; charset=utf-8";
                        client.UploadData(url, "POST", Encoding.UTF8.GetBytes(body.ToString()));
                        success = true;
                    }
                }
                catch (Exception)
                {
                    // No server, a bad address or an error status: the values stay for the next upload.
                }

                if (success)
                {
                    foreach (KeyValuePair<SqmDataPoint, int> pair in sent)
                    {
                        pair.Key.RemoveUploaded(pair.Value);
                    }
                }

                var handler = UploadCompleted;
                if (handler != null)
                {
                    handler(this, new SqmUploadCompletedEventArgs(success));
                }
            });
        }

        /// <summary>
        /// Nothing to release: what the session recorded stays with its session id.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
