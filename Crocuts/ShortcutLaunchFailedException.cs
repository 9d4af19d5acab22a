/*
 * An exception that gathers several failures in InnerExceptions, alongside the single
 * InnerException of the base class. Every constructor starts the collection empty, so callers can
 * add to it at once, and ToString prints the base text followed by each gathered exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace Crocuts
{
    using System.Runtime.InteropServices;
    [Serializable()]
    [Guid("D0B5DCF7-5C8A-4AAA-A888-ADAA9EA2457C")]
    public class ShortcutLaunchFailedException : Exception
    {
        public ShortcutLaunchFailedException()
            : this(String.Empty)
        { }

        public ShortcutLaunchFailedException(string message)
            : base(message)
        {
            InnerExceptions = new Collection<Exception>();
        }

        public ShortcutLaunchFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
            InnerExceptions = new Collection<Exception>();
        }

        protected ShortcutLaunchFailedException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // GetObjectData stores nothing beyond the base data, so a deserialized instance starts
            // with an empty collection.
            InnerExceptions = new Collection<Exception>();
        }

        public Collection<Exception> InnerExceptions
        {
            get;
            private set;
        }

        /// <summary>
        /// Each gathered exception appears on its own line after the base text, with its full
        /// ToString output.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            foreach (Exception innerException in InnerExceptions)
            {
                sb.AppendLine(innerException.ToString());
            }

            return sb.ToString();
        }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.LinkDemand,
            Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Adds nothing to the serialized data.
            base.GetObjectData(info, context);
        }
    }
}
