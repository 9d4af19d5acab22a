/*
 * A named entry of Type Shortcut or Function that owns a list of launch targets and a list of
 * recent arguments. Execute runs each target in turn, passing the argument only for functions and
 * moving that argument to the front of RecentArguments, then updates LaunchCount and Launched and
 * records a command. Changes to the scalar properties, to the Targets list, to its items and to
 * RecentArguments all come out as PropertyChanged, and each event raised while a handler is
 * attached also stamps Modified. Icon, SmallIcon and InternalName are derived and kept out of the
 * XML.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Crocuts
{
    [ProgId("Crocuts.Crocut")]
    [Guid("DFDB4997-2C76-4B51-8ED4-8E5F2440E101")]
    [ComVisible(true)]
    public class Crocut : INotifyPropertyChanged
    {
        private CrocutType type;
        private string name;
        private DateTime created;
        private DateTime modified;
        private DateTime launched;
        private int launchCount;
        private string note;
        private string argumentDescription;
        /// <summary>
        /// Lock for the interface's event accessors only; raising the event takes no lock.
        /// </summary>
        private object syncObject = new object();
                
        public Crocut()
        {            
            Targets = new ObservableItemCollection<LaunchTarget>();
            // Adds and removes change the Targets property; item changes are handled separately
            // because only they can change the icons.
            Targets.CollectionChanged += new NotifyCollectionChangedEventHandler(Targets_CollectionChanged);
            Targets.CollectionItemChanged += new NotifyCollectionChangedEventHandler(Targets_CollectionItemChanged);
            RecentArguments = new ObservableCollection<string>();
            RecentArguments.CollectionChanged += new NotifyCollectionChangedEventHandler(RecentArguments_CollectionChanged);
            // XmlSerializer builds the object through this constructor and then sets the stored
            // Created attribute, so this value only lasts for new crocuts.
            Created = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribers that reach the event through INotifyPropertyChanged, as WPF binding does,
        /// add and remove under syncObject; both paths feed the same public event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                lock (syncObject)
                {
                    PropertyChanged += value;
                }
            }
            remove
            {
                lock (syncObject)
                {
                    PropertyChanged -= value;
                }
            }
        }

        #region Public Properties
        [System.Xml.Serialization.XmlAttribute]
        public CrocutType Type
        {
            get { return type; }
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
        }

        [XmlIgnore]
        public string InternalName
        {
            get 
            {
                // Functions carry a trailing dot: Name "calc" with Type Function gives "calc.",
                // and with Type Shortcut gives "calc".
                return Type == CrocutType.Function ? Name + "." : Name;
            }
            set
            {
                // Setting "calc." gives Name "calc" and Type Function, and "calc..." also gives
                // "calc" because TrimEnd strips every trailing dot; a null value throws at
                // EndsWith.
                if (value.EndsWith("."))
                {
                    Name = value.TrimEnd(new char[] { '.' });
                    Type = CrocutType.Function;
                }
                else
                {
                    Name = value;
                    Type = CrocutType.Shortcut;
                }                
            }
        }
        
        [System.Xml.Serialization.XmlAttribute]       
        public string Name
        {
            get { return name; }
            set 
            { 
                name = value;
                OnPropertyChanged("Name");
                // InternalName is derived from Name, so bindings to it need the second notice.
                OnPropertyChanged("InternalName");
            }
        }

        [XmlIgnore]
        public BitmapFrame Icon
        {
            // Both icon properties come from the first target and are null when there are no
            // targets.
            get { return GetIcon(true); }                
        }

        [XmlIgnore]
        public BitmapFrame SmallIcon
        {
            get { return GetIcon(false); }
        }

        [System.Xml.Serialization.XmlAttribute]
        public DateTime Created
        {
            get { return created; }
            set 
            { 
                created = value;
                OnPropertyChanged("Created");
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public DateTime Modified
        {
            get { return modified; }
            set
            {
                // Raises no event, so OnPropertyChanged can stamp it without recursing.
                modified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public DateTime Launched
        {
            get { return launched; }
            set 
            {
                launched = value;
                OnPropertyChanged("Launched");
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public int LaunchCount
        {
            get { return launchCount; }
            set 
            {
                launchCount = value;
                OnPropertyChanged("LaunchCount");
            }
        }

        public ObservableItemCollection<LaunchTarget> Targets
        {
            get;
            set;
        }

        public string Note
        {
            get { return note; }
            set 
            { 
                note = value;
                OnPropertyChanged("Note");
            }
        }
        
        [System.Xml.Serialization.XmlAttribute] 
        public string ArgumentDescription
        {
            get { return argumentDescription; }
            set 
            { 
                argumentDescription = value;
                OnPropertyChanged("ArgumentDescription");
            }
        }

        public ObservableCollection<string> RecentArguments
        {
            get;
            set;
        }

        #endregion
        
        public void Execute()
        {
            // A Function launched this way passes String.Empty, which then enters RecentArguments
            // like any other argument.
            Execute(String.Empty);
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand)]
        public void Execute(string argument)
        {
            // Created up front to gather one failure per target, so a failing target does not stop
            // the rest from running.
            var failedException = new ShortcutLaunchFailedException("Failed to launch shortcut.");
            foreach (LaunchTarget target in Targets)
            {
                try
                {
                    switch (Type)
                    { 
                        case CrocutType.Shortcut:
                            // Shortcuts ignore the argument.
                            target.Execute();
                            break;
                        case CrocutType.Function:
                            target.Execute(argument);

                            // Insert the argument at the front of the recent list, ensuring
                            // that there is no duplication.
                            int oldIndex = -1;
                            // Runs once per target, so with several targets the same argument is
                            // found again at index 0 and stays there. The match is an ordinal,
                            // case-sensitive Equals. For example, [a, b, c] with "c" becomes [c,
                            // a, b], and with "d" it becomes [d, a, b, c]; the list has no cap.
                            for (int i = 0; i < RecentArguments.Count; i++)
                            {
                                if (RecentArguments[i].Equals(argument))
                                {
                                    oldIndex = i;
                                    break;
                                }
                            }

                            if (oldIndex < 0)
                            {
                                RecentArguments.Insert(0, argument);
                            }
                            else
                            {
                                RecentArguments.Move(oldIndex, 0);
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    failedException.InnerExceptions.Add(e);
                }
            }

            // Counted and stamped even when every target failed or the list is empty, and before
            // any failure is thrown.
            LaunchCount++;
            Launched = DateTime.Now;

            switch (Type)
            {
                case CrocutType.Function:
                    Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.FunctionLaunched);
                    break;
                case CrocutType.Shortcut:
                    Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.ShortcutLaunched);
                    break;
                default:
                    break;
            }

            if (failedException.InnerExceptions.Count > 0)
            {
                // Thrown only after all targets were tried, with each caught exception in
                // InnerExceptions.
                throw failedException;
            }
        }

        void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // One command is recorded per event, not per item; Replace, Move and Reset record
            // nothing but still raise "Targets".
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.LaunchTargetAdded);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.LaunchTargetDeleted);
                    break;
                default:
                    break;
            }

            OnPropertyChanged("Targets");
        }

        private BitmapFrame GetIcon(bool large)
        {
            if (Targets.Count > 0)
            {
                return large ? Targets[0].Icon : Targets[0].SmallIcon;
            }
            return null;            
        }

        void RecentArguments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("RecentArguments");
        }

        /// <summary>
        /// A target item changing can alter the first target's icon, so both icon properties are
        /// refreshed without checking which item changed.
        /// </summary>
        private void Targets_CollectionItemChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Icon");
            OnPropertyChanged("SmallIcon");
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Modified is stamped only when a handler is attached, so edits made before anything
            // subscribes, such as during deserialization, leave it untouched.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                Modified = DateTime.Now;
            }
        }
    }
}
