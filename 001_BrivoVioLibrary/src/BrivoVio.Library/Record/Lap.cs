/*
 * Holds one recorded lap. Timing data is set once through the constructor, and a few UI-editable
 * members raise PropertyChanged for data binding. Only IsOutput, IsParadeLap, LapNumber and
 * OutputChangedCommand notify, and only when the new value differs. IsBestRecord and
 * IsBestTopSpeed are plain properties with no change notice. Finish times and formatted text are
 * computed on each read from StartDate and LapTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BrivoVio.Library.Record
{
    public class Lap : INotifyPropertyChanged
    {
        //手動設定可能なプロパティの場合はコメントを入れておく

        private bool _isOutput;
        private bool _isParadeLap;
        private int _lapNumber;
        private ICommand _outputChangedCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument; the
        /// null-conditional call skips raising the event when nothing has subscribed.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Lap(
            bool isParadeLap, 
            int startIndex, int endIndex, int lapNumber, DateTimeOffset startDate,
            TimeSpan lapTime, double topSpeed, double length, IReadOnlyList<Sector> sectors)
        {
            // Going through the public setters raises PropertyChanged here as well, but no handler
            // can be attached yet. IsOutput is never set here and starts false.
            this.IsParadeLap = isParadeLap;

            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.LapNumber = lapNumber;
            this.StartDate = startDate;
            
            this.LapTime = lapTime;
            this.TopSpeed = topSpeed;
            // The length argument is stored as Distance.
            this.Distance = length;

            this.Sectors = sectors;
        }

        /// <summary>
        /// Resultに出力するかどうか。UIからプロパティに導く感じ
        /// </summary>
        public bool IsOutput
        {
            get { return this._isOutput; }
            set
            {
                // Equal values return early, so bound views are not told about a change that did
                // not happen.
                if (value == this._isOutput)
                    return;

                this._isOutput = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsParadeLap
        {
            get { return this._isParadeLap; }
            set
            {
                if (value == this._isParadeLap)
                    return;

                this._isParadeLap = value;
                this.RaisePropertyChanged();
            }
        }

        public int LapNumber
        {
            get { return this._lapNumber; }
            set
            {
                if (value == this._lapNumber)
                    return;

                this._lapNumber = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand OutputChangedCommand
        {
            get { return this._outputChangedCommand; }
            set
            {
                // For this interface type, == compares references, so only a different command
                // object raises the event.
                if (value == this._outputChangedCommand)
                    return;

                this._outputChangedCommand = value;
                this.RaisePropertyChanged();
            }
        }

        public int StartIndex { get; private set; }

        public int EndIndex { get; private set; }

        public DateTimeOffset StartDate { get; private set; }

        public DateTimeOffset StartDateToLocal => this.StartDate.ToLocalTime();

        public TimeSpan LapTime { get; private set; }

        /// <summary>
        /// Below one hour minutes lead, so 83.456 s gives "01:23.456"; an hour or more adds the
        /// hour, so 1 h 2 m 3.4 s gives "1:02:03.400".
        /// </summary>
        public string FormattedLapTime 
            => this.LapTime.ToString(
                this.LapTime.TotalHours < 1 ? @"mm\:ss\.fff" : @"h\:mm\:ss\.fff", 
                CultureInfo.InvariantCulture);

        /// <summary>
        /// Computed on every read, so it always matches the current StartDate and LapTime.
        /// </summary>
        public DateTimeOffset FinishDate => this.StartDate + this.LapTime;

        public DateTimeOffset FinishDateToLocal => this.FinishDate.ToLocalTime();

        public double TopSpeed { get; private set; }

        public double Distance { get; private set; }

        public IReadOnlyList<Sector> Sectors { get; private set; }

        public bool IsBestRecord { get; set; }

        public bool IsBestTopSpeed { get; set; }
    }
}
