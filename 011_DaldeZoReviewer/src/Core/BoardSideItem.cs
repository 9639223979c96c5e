/*
 * Wraps one board side of a lot as a bindable item, seeded from a data object plus a separately
 * supplied lot number. Identity values are fixed at construction. Status, counts, times and export
 * state raise PropertyChanged only when a setter receives a different value. VrsStatus and
 * FinalFlaws are not seeded, so they hold their defaults until assigned.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Protocols.C2S;

namespace DaldeZo.Reviewer.Core
{
    internal class BoardSideItem : INotifyPropertyChanged
    {
        private int _flawCount;
        private DateTime _lastUpdateTime;
        private BoardSideStatus _status;
        private VrsExportStatus _vrsStatus;
        private int _finalFlaws;

        /// <summary>
        /// Values go through the property setters, but no handler can be attached yet, so nothing
        /// is raised here.
        /// </summary>
        public BoardSideItem(BoardSideItemDto data, string lotNumber)
        {
            Id = data.Id;
            Status = data.Status;
            FlawCount = data.FlawCount;
            LastUpdateTime = data.LastUpdateTime;
            SequenceNO = data.SequenceNO;
            LotNumber = lotNumber;
            BoardSide = data.BoardSide;

        }

        /// <summary>
        /// These get-only values are set once in the constructor and never raise change
        /// notifications.
        /// </summary>
        public string LotNumber { get; }

        public string Id { get; }



        public int SequenceNO { get; }

        public BoardSide BoardSide { get; }

        public BoardSideStatus Status
        {
            get => _status;
            set
            {
                // Returning early on an equal value keeps bound views from refreshing when the
                // same status is reassigned.
                if (value == _status)
                    return;
                _status = value;
                OnPropertyChanged();
            }
        }

        public int FlawCount
        {
            get => _flawCount;
            set
            {
                if (value == _flawCount)
                    return;
                _flawCount = value;
                OnPropertyChanged();
            }
        }

        public DateTime LastUpdateTime
        {
            get => _lastUpdateTime;
            set
            {
                // DateTime.Equals compares ticks only, so two times differing only in Kind count
                // as unchanged.
                if (value.Equals(_lastUpdateTime))
                    return;
                _lastUpdateTime = value;
                OnPropertyChanged();
            }
        }

        public VrsExportStatus VrsStatus
        {
            get => _vrsStatus;
            set
            {
                if (value.Equals(_vrsStatus))
                    return;
                _vrsStatus = value;
                OnPropertyChanged();
            }
        }

        public int FinalFlaws
        {
            get => _finalFlaws;
            set
            {
                if (value.Equals(_finalFlaws))
                    return;
                _finalFlaws = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so assigning FlawCount raises the
        /// event with "FlawCount".
        /// </summary>
        protected virtual void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
