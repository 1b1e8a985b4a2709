/*
 * Holds the event-log state that derived view models share: a record collection, the count, the
 * oldest and latest indexes, and how many records to fetch. The three commands for scanning,
 * fetching and wiping are abstract, so derived classes supply how the log is read from the device.
 * The setters are protected, so only derived classes update the count and indexes, and each setter
 * raises a change notification only when the value actually changes.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using common.ServicePort.common;
using common.ServicePort.Messages;
using common.Utilities;
using common.wpf.Commands;

namespace common.wpf.ViewModels
{
    public abstract class EventlogViewModelBase : Gs01ViewModelBase
    {
        private int? _eventLogCount;
        private int? _eventLogOldestIndex;
        /// <summary>
        /// This field is protected, unlike its siblings, so a derived class can change it directly.
        /// A direct write bypasses EventLogLatestIndex and raises no PropertyChanged.
        /// </summary>
        protected int? _eventLogLatestIndex;
        private int _recordsToFetch;

        protected EventlogViewModelBase(IMessenger messenger = null, IGs01Creator creator = null) : base(messenger, creator)
        {
            EventLogRecords = new ObservableUICollection<eventlog_record_t>();
            // The default goes through the property, so it raises PropertyChanged during
            // construction.
            RecordsToFetch = 5;
        }

        public ObservableUICollection<eventlog_record_t> EventLogRecords { get; protected set; }


        /// <summary>
        /// Null until a derived class sets it. That happens after a scan, and the two indexes below
        /// behave the same way.
        /// </summary>
        public int? EventLogCount
        {
            get { return _eventLogCount; }

            protected set
            {
                // The nullable comparison treats two nulls as equal, and null never equals a
                // number, so clearing a known value does notify.
                if (value == _eventLogCount)
                    return;
                _eventLogCount = value;
                RaisePropertyChanged();
            }
        }

        public int? EventLogOldestIndex
        {
            get { return _eventLogOldestIndex; }

            protected set
            {
                if (value == _eventLogOldestIndex)
                    return;
                _eventLogOldestIndex = value;
                RaisePropertyChanged();
            }
        }

        public int? EventLogLatestIndex
        {
            get { return _eventLogLatestIndex; }

            protected set
            {
                if (value == _eventLogLatestIndex)
                    return;
                _eventLogLatestIndex = value;
                RaisePropertyChanged();
            }
        }

        public int RecordsToFetch
        {
            get { return _recordsToFetch; }
            set
            {
                if (value == _recordsToFetch) return;
                _recordsToFetch = value;
                RaisePropertyChanged();
            }
        }


        public abstract AsyncCommand ScanEventLogCommand { get; }
        public abstract AsyncCommand FetchEventLogRecordCommand { get; }
        public abstract ICommand WipeEventLogCommand { get; }
        public virtual EventlogViewModelBase DesignTimeData { get; protected set; }
    }
}
