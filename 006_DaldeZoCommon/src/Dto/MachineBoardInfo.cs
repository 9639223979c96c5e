/*
 * Holds one board record: identifiers, lot, four timestamps, marking text, thickness, a cancel
 * flag and an update time. It notifies listeners of each real change. Every setter compares the
 * incoming value with its backing field, returns early when they match, and otherwise stores it
 * and calls OnPropertyChanged. As a result, PropertyChanged fires only on an actual change and
 * never on a repeated assignment.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DaldeZo.Common.Dto
{
    public sealed class MachineBoardInfo : INotifyPropertyChanged
    {
        private string _id;
        private int _sequenceNumber;
        private string _lotId;
        private string _lotNumber;
        private DateTime _entryTime;
        private DateTime _triggerStartTime;
        private DateTime _triggerEndTime;
        private DateTime _leaveTime;
        private string _markingContent;
        private float _thickness;
        private bool _canceled;
        private DateTime _updateTime;

        public string Id
        {
            get => _id;
            set
            {
                // String == compares by value, ordinally; null equals null, so setting null twice
                // raises the event at most once.
                if (value == _id) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public int SequenceNumber
        {
            get => _sequenceNumber;
            set
            {
                if (value == _sequenceNumber) return;
                _sequenceNumber = value;
                OnPropertyChanged();
            }
        }

        public string LotId
        {
            get => _lotId;
            set
            {
                if (value == _lotId) return;
                _lotId = value;
                OnPropertyChanged();
            }
        }

        public string LotNumber
        {
            get => _lotNumber;
            set
            {
                if (value == _lotNumber) return;
                _lotNumber = value;
                OnPropertyChanged();
            }
        }

        public DateTime EntryTime
        {
            get => _entryTime;
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind, so a Utc and a Local value
                // with the same ticks count as unchanged and raise no event.
                if (value.Equals(_entryTime)) return;
                _entryTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime TriggerStartTime
        {
            get => _triggerStartTime;
            set
            {
                if (value.Equals(_triggerStartTime)) return;
                _triggerStartTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime TriggerEndTime
        {
            get => _triggerEndTime;
            set
            {
                if (value.Equals(_triggerEndTime)) return;
                _triggerEndTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime LeaveTime
        {
            get => _leaveTime;
            set
            {
                if (value.Equals(_leaveTime)) return;
                _leaveTime = value;
                OnPropertyChanged();
            }
        }

        public string MarkingContent
        {
            get => _markingContent;
            set
            {
                if (value == _markingContent) return;
                _markingContent = value;
                OnPropertyChanged();
            }
        }

        public float Thickness
        {
            get => _thickness;
            set
            {
                // float.Equals treats NaN as equal to NaN, unlike ==, so assigning NaN to a field
                // already holding NaN raises no event.
                if (value.Equals(_thickness)) return;
                _thickness = value;
                OnPropertyChanged();
            }
        }

        public bool Canceled
        {
            get => _canceled;
            set
            {
                if (value == _canceled) return;
                _canceled = value;
                OnPropertyChanged();
            }
        }

        public DateTime UpdateTime
        {
            get => _updateTime;
            set
            {
                if (value.Equals(_updateTime)) return;
                _updateTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stays null until a listener subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName makes the compiler pass the calling property's name, so each setter
        /// reports its own property without a string literal.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call does nothing when there are no subscribers and reads the
            // delegate only once before invoking.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
