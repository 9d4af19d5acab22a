// Stand-in for the usage-data (SQM) client library, which cannot be had: a small working
// replacement with only the members that Crocuts calls. See README.md.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.OfficeLabs.Diagnostics
{
    /// <summary>
    /// Hands out SQM sessions and the ids that their uploads carry.
    /// </summary>
    public static class Sqm
    {
        // The data points of each session id; a persistent session keeps them until an upload succeeds.
        private static readonly Dictionary<string, Dictionary<uint, SqmDataPoint>> records = new Dictionary<string, Dictionary<uint, SqmDataPoint>>();

        /// <summary>
        /// A stable id of this machine.
        /// </summary>
        public static Guid MachineId
        {
            get { return NameToGuid(Environment.MachineName); }
        }

        /// <summary>
        /// A stable id of this user on this machine.
        /// </summary>
        public static Guid UserId
        {
            get { return NameToGuid(Environment.MachineName + "\\" + Environment.UserName); }
        }

        /// <summary>
        /// A new session for sessionId. A persistent one holds what earlier sessions of that id
        /// recorded and have not uploaded yet; otherwise it starts empty.
        /// </summary>
        public static SqmSession GetSession(string sessionId, string applicationName, bool persistent)
        {
            lock (records)
            {
                Dictionary<uint, SqmDataPoint> dataPoints;
                if (!persistent || !records.TryGetValue(sessionId, out dataPoints))
                {
                    dataPoints = new Dictionary<uint, SqmDataPoint>();
                    records[sessionId] = dataPoints;
                }
                return new SqmSession(sessionId, applicationName, dataPoints);
            }
        }

        private static Guid NameToGuid(string name)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            }
        }
    }
}
