/*
 * Holds a Start and End integer pair for COM clients and binding, raising PropertyChanged with the
 * property's name each time either one is set.
 */
using System;
using System.ComponentModel;

namespace Crocuts
{
    using System.Runtime.InteropServices;
    [Guid("541A7F0A-95E2-4B25-A46F-A4B9EBCAF15A")]
    [ComVisible(true)]
    public class ArgumentRange : INotifyPropertyChanged
    {
        private int start;
        private int end;

        public ArgumentRange()
        { }

        /// <summary>
        /// Assigns through the setters, but no handler can be attached yet, so no event fires here.
        /// </summary>
        public ArgumentRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Start
        {
            get { return start; }
            set
            {
                start = value;
                // Fires on every set, even when the value is unchanged.
                OnPropertyChanged("Start");
            }
        }

        public int End
        {
            get { return end; }
            set
            {
                end = value;
                OnPropertyChanged("End");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The event field is null until a handler subscribes, so the check avoids a null call.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
