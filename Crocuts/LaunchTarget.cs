using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Crocuts
{
    /// <summary>
    /// Crocuts component representing the systems Launch Targets
    /// </summary>
    [ComVisible(true)]
    [Guid("416FD61B-D623-43E5-94C6-F3AC18CA66AC")]
    public class LaunchTarget : INotifyPropertyChanged
    {
        /// <summary>
        /// Regex used to split command and argument
        /// </summary>
        private static readonly Regex CommandSplitter = new Regex(@"^[""]{1}(?<command>[^""]+)""{1}\s?(?<argument>.+)|^(?<command>[\S]+)\s+(?<argument>.+)", RegexOptions.Compiled);

        /// <summary>
        /// DataFormat string
        /// </summary>
        private string dataFormat;

        /// <summary>
        /// ArgumenRange object
        /// </summary>
        private ArgumentRange argumentRange;

        /// <summary>
        /// Note as string
        /// </summary>
        private string note;

        /// <summary>
        /// Command string
        /// </summary>
        private string command;

        /// <summary>
        /// Internal PropertyChangedEventHandler
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Initializes a new instance of the LaunchTarget class.
        /// </summary>
        public LaunchTarget()
        {
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks the instance on add and remove, because combining or removing a
            // delegate on the field is not atomic and concurrent subscribers could otherwise be
            // lost.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { propertyChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { propertyChanged -= value; }
        }

        #region bindable properties

        /// <summary>
        /// Gets or sets a string containing a command that can be used to launch the related application.
        /// </summary>
        /// <value>A string containing a command that can be used to launch the related application.</value>
        public string Command
        {
            get
            {
                return this.command;
            }

            set
            {
                this.command = value;
                this.OnPropertyChanged("Command");
            }
        }

        /// <summary>
        /// Gets or sets the data format.
        /// </summary>
        /// <value>The data format.</value>
        public string DataFormat
        {
            get
            {
                return this.dataFormat;
            }

            set
            {
                this.dataFormat = value;
                this.OnPropertyChanged("DataFormat");
            }
        }

        /// <summary>
        /// Gets or sets a range of character containing the fixed portion of command used to pass arguments to the launched application.
        /// </summary>
        /// <value>A range of character containing the fixed portion of command used to pass arguments to the launched application.</value>
        public ArgumentRange ArgumentRange
        {
            get
            {
                return this.argumentRange;
            }

            set
            {
                this.argumentRange = value;
                this.OnPropertyChanged("ArgumentRange");
            }
        }

        /// <summary>
        /// Gets or sets a string that contains description of the LaunchTarget.
        /// </summary>
        /// <value>A string that contains description of the LaunchTarget.</value>
        public string Note
        {
            get
            {
                return this.note;
            }

            set
            {
                this.note = value;
                this.OnPropertyChanged("Note");
            }
        }

        /// <summary>
        /// Gets an image associated with the launch target.
        /// </summary>
        /// <value>An image associated with the launch target.</value>
        [XmlIgnore]
        public BitmapFrame Icon
        {
            // Nothing is cached, so every read of Icon or SmallIcon runs GetIcon again.
            get
            {
                return this.GetIcon(true);
            }
        }

        /// <summary>
        /// Gets a small image associated with the launch target.
        /// </summary>
        /// <value>A small image associated with the launch target.</value>
        [XmlIgnore]
        public BitmapFrame SmallIcon
        {
            get
            {
                return this.GetIcon(false);
            }
        }
        #endregion

        /// <summary>
        /// Launch the command with default arguments
        /// </summary>
        public void Execute()
        {
            this.Execute(string.Empty);
        }

        /// <summary>
        /// Launch the command with the given argument
        /// </summary>
        /// <param name="argument">Argument for command launch</param>
        [SecurityPermission(SecurityAction.LinkDemand)]
        public void Execute(string argument)
        {
            string command = this.Command;

            // if custom parameter passed as parameter
            if (!string.IsNullOrEmpty(argument))
            {
                // The argument replaces the characters from Start up to End. For example, Command
                // "app.exe %1 -x" with Start 8 and End 10 gives "app.exe " + argument + " -x".
                // Substring throws unless 0 <= Start <= End <= Command.Length.
                string start = this.Command.Substring(0, this.ArgumentRange.Start);
                string end = this.Command.Substring(this.ArgumentRange.End, this.Command.Length - this.ArgumentRange.End);

                // compute final command line
                command = start + argument + end;
            }

            ProcessStartInfo si = new ProcessStartInfo();
            // Shell execute lets FileName be a document, URL or other associated item, not only an
            // executable.
            si.UseShellExecute = true;
            si.FileName = command;
            Process p;

            try
            {
                // we test the command using the current settings. It can throw if the command is invalid (not existing file or not MIME type)
                p = Process.Start(si);
            }
            catch (Exception)
            {
                // split the command line into the command and its argument and try again
                Match match = CommandSplitter.Match(command);
                // A quoted command such as "\"C:\Program Files\a.exe\" -v" splits into C:\Program
                // Files\a.exe and -v. Otherwise the split is at the first whitespace. A single
                // token with no argument does not match, so the first exception is rethrown. An
                // exception from the second start is not caught here.
                if (match.Success)
                {
                    si.FileName = match.Groups["command"].Value;
                    si.Arguments = match.Groups["argument"].Value;
                    p = Process.Start(si);
                }
                else
                {
                    // rethrow the exception to other subscribers
                    throw;
                }
            }

            // Process.Start returns null when no new process was created, for example when the
            // item was handed to an already running instance.
            if (p != null)
            {
                try
                {
                    // don't wait more than 2 seconds for menu to be ready
                    p.WaitForInputIdle(2000);
                }
                catch (InvalidOperationException)
                {
                    // some process don't allow us to know if they are ready
                }
                p.Dispose();
            }
            else
            {
                // more or less arbitrary but seems important to get the preview correctly take screenshot
                System.Threading.Thread.Sleep(1500);
            }

            // This is reached only after a start that did not throw, so failed launches are never
            // recorded.
            Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.LaunchTargetLaunched);
        }

        /// <summary>
        /// Gets an icon associated with a command
        /// </summary>
        /// <param name="large">Whether to return a large returns a small size icon</param>
        /// <returns>The icon associated with the command</returns>
        private BitmapFrame GetIcon(bool large)
        {
            Uri uri;
            try
            {
                // does it look like an url
                uri = new Uri(Command);
                // Relative paths and other strings that are not absolute URIs throw and fall to
                // the default icon. A local path parses as a file URI with a Basic host. A UNC
                // path has a DNS host and IsUnc set. IP-address hosts fall to the default case.
                switch (uri.HostNameType)
                {
                    case UriHostNameType.Basic:
                        return ShellIconHelper.GetAssociatedIcon(uri, large);
                    case UriHostNameType.Dns:
                        if (uri.IsUnc)
                        {
                            return ShellIconHelper.GetAssociatedIcon(uri, large);
                        }

                        // The web icon may arrive later. The callback raises both names so
                        // bindings read the getters again, which call GetIcon once more.
                        return WebIconHelper.GetWebIcon(uri, large, (sender, e) =>
                        {
                            OnPropertyChanged("Icon");
                            OnPropertyChanged("SmallIcon");
                        });
                    default:
                        return ShellIconHelper.DefaultIcon;
                }
            }
            catch (Exception)
            {
                return ShellIconHelper.DefaultIcon;
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">The property changed</param>
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised.
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
