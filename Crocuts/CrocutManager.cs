/*
 * Keeps the crocut list in step with an XML file in the working folder. The constructor loads the
 * file, watches it for outside writes, and then writes the list back one second after the last
 * change to the list or its items. Load moves a legacy file across, seeds a missing file from the
 * defaults, and merges what it reads into the list in memory by name. A file whose version
 * differs, or that fails to read or merge, is renamed aside, with a log when there is an
 * exception, and Load runs again. With a dispatcher, merges and saves run on its thread.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;

namespace Crocuts
{
    [ProgId("Crocuts.CrocutManager")]
    [Guid("CF3649FA-8E56-4EE8-A5A1-F071D7060FDA")]
    [ComVisible(true)]
    public class CrocutManager : IDisposable
    {
        private CrocutFile crocutFile = new CrocutFile();
        private System.IO.FileSystemWatcher crocutFileWatcher;
        private Dispatcher dispatcher;
        private Timer saveTimer;
        /// <summary>
        /// One serializer serves every read and write of CrocutFile.
        /// </summary>
        private XmlSerializer serializer = new XmlSerializer(typeof(CrocutFile));

        public CrocutManager()
        {
            // Runs before the handlers below are attached, so the first load schedules no save and
            // records no adds. It also runs first because Load may replace crocutFile, and
            // handlers attached earlier would sit on the discarded collection. The dispatcher is
            // still null here even when one is passed, so this first merge runs on the
            // constructing thread.
            Load();
            WatchCrocutFile();
            Crocuts.CollectionChanged += new NotifyCollectionChangedEventHandler(Crocuts_CollectionChanged);
            Crocuts.CollectionItemChanged += new NotifyCollectionChangedEventHandler(Crocuts_CollectionChanged);
            // AutoReset false makes each Start fire once. Elapsed runs on a pool thread, which is
            // why Save marshals to the dispatcher.
            saveTimer = new Timer(1000);
            saveTimer.AutoReset = false;
            saveTimer.Elapsed += new ElapsedEventHandler((sender, e) => Save());
        }

        public CrocutManager(Dispatcher dispatcher)
            : this()
        {
            // Set only after this() has finished, so only later loads and saves use the
            // dispatcher.
            this.dispatcher = dispatcher;            
        }

        /// <summary>
        /// Still flushes a pending save and saves Settings, but leaves the watcher alone.
        /// </summary>
        ~CrocutManager()
        {
            Dispose(false);
        }

        public CrocutCollection Crocuts
        {
            get { return crocutFile.Crocuts; }
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public Crocut Find(string name)
        {
            return Find(Crocuts, name);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private Crocut Find(CrocutCollection crocuts, string name)
        {
            foreach (Crocut crocut in crocuts)
            {
                // Case-insensitive and first match wins, so "Calc" finds "calc"; null when nothing
                // matches.
                if (crocut.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return crocut;
                }
            }
            return null;
        }

        /// <summary>
        /// Also handles item changes, which are routed here. Stopping and restarting the timer
        /// pushes the save back: edits at 0, 400 and 900 ms produce a single save at about 1900 ms.
        /// </summary>
        void Crocuts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (saveTimer.Enabled)
            {
                saveTimer.Stop();
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Add and Remove record one command per item by its type; other types and
                    // actions record nothing.
                    foreach (Crocut crocut in e.NewItems)
                    {
                        switch(crocut.Type)
                        {
                            case CrocutType.Shortcut:
                                Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.ShortcutAdded);
                                break;
                            case CrocutType.Function:
                                Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.FunctionAdded);
                                break;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Crocut crocut in e.OldItems)
                    {
                        switch (crocut.Type)
                        {
                            case CrocutType.Shortcut:
                                Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.ShortcutDeleted);
                                break;
                            case CrocutType.Function:
                                Sqm.SqmSessionManager.RecordCommand(Sqm.DataPoints.CommandId.FunctionDeleted);
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }

            saveTimer.Start();
        }

        private void WatchCrocutFile()
        {
            crocutFileWatcher = new FileSystemWatcher();
            crocutFileWatcher.Path = Properties.Settings.WorkingFolder;
            crocutFileWatcher.Filter = Properties.Settings.XmlFileName;
            // Only write or creation time changes trigger a reload; the handler runs on a pool
            // thread.
            crocutFileWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            crocutFileWatcher.Changed += new FileSystemEventHandler((sender, e) =>
                {
                    // The pending save is dropped and run right after the reload instead, so the
                    // timer cannot write while Load merges.
                    var saveTimerRunning = saveTimer.Enabled;
                    if (saveTimer.Enabled)
                    {
                        saveTimer.Stop();
                    }

                    // Load may itself save or rename the file, and switching the watcher off keeps
                    // those writes from firing this handler again.
                    crocutFileWatcher.EnableRaisingEvents = false;
                    Load();
                    crocutFileWatcher.EnableRaisingEvents = true;

                    if (saveTimerRunning)
                    {
                        Save();
                    }

                });            
            crocutFileWatcher.EnableRaisingEvents = true;
        }
        
        private void Load()
        {
            //Migrate to the new storage location
            if (File.Exists(Properties.Settings.LegacyXmlFile) && !File.Exists(Properties.Settings.XmlFile))
            {
                // The legacy file is moved only when no file exists at the new location, creating
                // the folder first if needed.
                if (!Directory.Exists(Properties.Settings.WorkingFolder))
                {
                    Directory.CreateDirectory(Properties.Settings.WorkingFolder);
                }
                File.Move(Properties.Settings.LegacyXmlFile, Properties.Settings.XmlFile);
            }

            // With no file, the first Load copies the defaults next to the entry assembly; else the
            // current list is written. The read below then has a file to open.
            if (!File.Exists(Properties.Settings.XmlFile))
            {
                if (crocutFileWatcher == null && File.Exists(Properties.Settings.DefaultXmlFile))
                {
                    using (var reader = XmlReader.Create(Properties.Settings.DefaultXmlFile))
                    {
                        crocutFile = serializer.Deserialize(reader) as CrocutFile;
                    }
                }
                Save();
            }

            // Turned off so the adds and removes made by merging record no commands; the finally
            // block turns it back on even if renaming throws.
            Sqm.SqmSessionManager.Enabled = false;
            try
            {

                try
                {                
                    CrocutFile loadedFile;
                    using (var reader = XmlReader.Create(Properties.Settings.XmlFile))
                    {
                        loadedFile = serializer.Deserialize(reader) as CrocutFile;
                    }

                    // The file's version string must equal the assembly version exactly, older or
                    // newer. On a mismatch the file is set aside without a log, and the next Load
                    // finds no file and writes a fresh one.
                    if (!loadedFile.Version.Equals(Assembly.GetAssembly(typeof(CrocutCollection)).GetName().Version.ToString()))
                    {
                        RenameXmlFile();
                    }
                    else
                    {
                        if (dispatcher == null)
                        {
                            ReloadCrocuts(loadedFile);
                        }
                        else
                        {
                            Exception mergeException = null;
                            // Invoke waits for the merge to finish. A merge failure is caught on
                            // the dispatcher thread and brought back here, so it is logged like a
                            // failed read.
                            dispatcher.Invoke(DispatcherPriority.Normal, (EventHandler)delegate
                            {
                                try
                                {
                                    ReloadCrocuts(loadedFile);
                                }
                                catch (Exception mergeFailure)
                                {
                                    mergeException = mergeFailure;
                                }

                            }, null, null);
                            if (mergeException != null)
                            {
                                RenameXmlFile(mergeException);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches a missing or malformed file, a null result from the cast, or a
                    // failed merge when there is no dispatcher; each is set aside with its log.
                    RenameXmlFile(e);
                }
            }
            finally
            {
                Sqm.SqmSessionManager.Enabled = true;
            }
        }

        /// <summary>
        /// Merges by name in two passes, so unchanged crocuts keep their objects and bindings. For
        /// example, memory [A, B] and file [B', C], with B' differing from B: the first pass gives
        /// [A, B', C], and the second removes A, leaving [B', C]. A replaced crocut moves to the
        /// end because it is removed and then added.
        /// </summary>
        private void ReloadCrocuts(CrocutFile loadedFile)
        {            
            Crocut crocut;
            foreach (Crocut loadedCrocut in loadedFile.Crocuts)
            {
                crocut = Find(loadedCrocut.Name);
                if (crocut == null)
                {
                    Crocuts.Add(loadedCrocut);
                }
                else if (!CrocutComparer.Default.Equals(loadedCrocut, crocut))
                {
                    Crocuts.Remove(crocut);
                    Crocuts.Add(loadedCrocut);
                }
            }

            // Items are collected before removal, since removing from Crocuts while enumerating it
            // would throw.
            CrocutCollection removedCrocuts = new CrocutCollection();
            foreach (Crocut appCrocut in Crocuts)
            {                
                crocut = Find(loadedFile.Crocuts, appCrocut.Name);
                if (crocut == null)
                {
                    removedCrocuts.Add(appCrocut);
                }
            }
            foreach (Crocut removedCrocut in removedCrocuts)
            {
                Crocuts.Remove(removedCrocut);
            }
        }

        /// <summary>
        /// May be called on the timer thread, the watcher thread or the caller's thread. With a
        /// dispatcher it runs on the dispatcher's thread, so no edit there changes the list mid-write.
        /// </summary>
        private void Save()
        {
            // Invoke blocks until the dispatcher has run the save, then this call returns without
            // writing a second time.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(DispatcherPriority.Normal, (EventHandler)delegate { Save(); }, null, null);
                return;
            }

            if (!Directory.Exists(Properties.Settings.WorkingFolder))
            {
                Directory.CreateDirectory(Properties.Settings.WorkingFolder);
            }

            UpdateCrocutTypeDataPoints();

            int targetCount = 0;
            foreach (Crocut crocut in Crocuts)
            {
                targetCount += crocut.Targets.Count;
            }
            Sqm.SqmSessionManager.SetValue(Sqm.DataPoints.DataPoint.NumberOfTargets, targetCount);
            
            // The watcher is null during the constructor's first load. Otherwise it is switched
            // off so this write does not count as an outside change, and the finally block
            // switches it back on even when the write fails.
            if (crocutFileWatcher != null)
            {
                crocutFileWatcher.EnableRaisingEvents = false;
            }

            try
            {
                using (var writer = XmlWriter.Create(Properties.Settings.XmlFile))
                {
                    serializer.Serialize(writer, crocutFile);
                }
            }            
            catch (Exception e)
            {
                // A failed write sets the file aside with a log; RenameXmlFile then runs Load,
                // which writes the list to a new file.
                RenameXmlFile(e);
            }
            finally
            {
                if (crocutFileWatcher != null)
                {
                    crocutFileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Counts crocuts by type; a type other than Shortcut or Function counts in neither total.
        /// </summary>
        private void UpdateCrocutTypeDataPoints()
        {
            int numberOfShortcuts = 0;
            int numberOfFunctions = 0;
            foreach (Crocut crocut in Crocuts)
            {
                switch (crocut.Type)
                {
                    case CrocutType.Shortcut:
                        numberOfShortcuts++;
                        break;
                    case CrocutType.Function:
                        numberOfFunctions++;
                        break;
                    default:
                        break;
                }
            }

            Sqm.SqmSessionManager.SetValue(Sqm.DataPoints.DataPoint.NumberOfShortcuts, numberOfShortcuts);
            Sqm.SqmSessionManager.SetValue(Sqm.DataPoints.DataPoint.NumberOfFunctions, numberOfFunctions);
        }

        private void RenameXmlFile()
        {
            RenameXmlFile(null);
        }

        private void RenameXmlFile( Exception e)
        {
            FileInfo xmlFileInfo = new FileInfo(Properties.Settings.XmlFile);                        
            // Crocuts.xml becomes Crocuts-yyyyMMddHHmmss.xml in the same folder, and its log is
            // that name plus ".log".
            string destFilename = xmlFileInfo.Directory.FullName + "\\" + xmlFileInfo.Name.Substring(0, xmlFileInfo.Name.LastIndexOf(xmlFileInfo.Extension)) + "-" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture.DateTimeFormat) + xmlFileInfo.Extension;
            xmlFileInfo.MoveTo(destFilename);
            if (e != null)
            {
                // The log holds the exception's ToString text, including its stack trace.
                using (var writer = File.CreateText(destFilename + ".log"))
                {
                    writer.Write(e);
                    writer.Flush();
                    writer.Close();
                }
            }
            // The first Load starts again from an empty list, which Load seeds from the defaults or
            // writes. Later the list in memory, with its handlers and bound views, is kept and
            // written to a new file, so a failed save loses no crocut.
            if (crocutFileWatcher == null)
            {
                crocutFile = new CrocutFile();
            }
            Load();
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set only on an explicit Dispose, not from the finalizer.
                IsDisposed = true;
            }

            // A pending save runs now instead of being lost when the timer is disposed.
            if (saveTimer != null && saveTimer.Enabled)
            {
                saveTimer.Stop();
                saveTimer.Dispose();
                Save();
            }

            // A disposed manager reloads and saves no more, so a later write of the file cannot
            // reach its list.
            if (disposing && crocutFileWatcher != null)
            {
                crocutFileWatcher.Dispose();
                saveTimer.Dispose();
            }

            // Settings are saved on both paths, the finalizer included.
            Properties.Settings.Default.Save();
        }
    }
}
