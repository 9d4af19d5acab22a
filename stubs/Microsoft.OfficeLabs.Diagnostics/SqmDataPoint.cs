// Stand-in for the usage-data (SQM) client library, which cannot be had: a small working
// replacement with only the members that Crocuts calls. See README.md.
using System.Collections.Generic;

namespace Microsoft.OfficeLabs.Diagnostics
{
    public enum SqmDataPointType
    {
        CounterOrStream,
        String
    }

    /// <summary>
    /// The id and type of a data point that a session is to hold.
    /// </summary>
    public class SqmDataPointCreationParameter
    {
        public SqmDataPointCreationParameter(uint id, SqmDataPointType type)
        {
            Id = id;
            Type = type;
        }

        public uint Id { get; private set; }

        public SqmDataPointType Type { get; private set; }
    }

    /// <summary>
    /// The values of one data point: a stream appends each value, SetValue replaces them. ToString
    /// lists them, separated by commas, as an upload sends them.
    /// </summary>
    public class SqmDataPoint
    {
        private readonly List<uint> values = new List<uint>();
        private bool isStream;

        /// <summary>
        /// Appends an entry of width values to the stream; the entries here hold one value.
        /// </summary>
        public void AddToStream(uint width, uint value)
        {
            lock (values)
            {
                isStream = true;
                values.Add(value);
            }
        }

        public void SetValue(uint value)
        {
            lock (values)
            {
                values.Clear();
                values.Add(value);
            }
        }

        public override string ToString()
        {
            lock (values)
            {
                return string.Join(",", values);
            }
        }

        /// <summary>
        /// The number of stream values that an upload starting now sends and, once it succeeds,
        /// removes. A value set with SetValue stays.
        /// </summary>
        internal int StreamCount
        {
            get
            {
                lock (values)
                {
                    return isStream ? values.Count : 0;
                }
            }
        }

        internal void RemoveUploaded(int count)
        {
            lock (values)
            {
                values.RemoveRange(0, count);
            }
        }
    }
}
