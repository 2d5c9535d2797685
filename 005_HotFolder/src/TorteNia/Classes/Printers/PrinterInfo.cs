/*
 * Holds the state of one printer: properties whose setters store the value and then raise
 * PropertyChanged with the property's name, alongside public fields that carry counters, status
 * words and job details with no notification. The setters for RemainingMedia, LifeCounter and
 * CounterM turn negative input into zero before storing it. Listeners subscribe to PropertyChanged
 * and re-read the named property, and the event fires on every notifying set, even when the new
 * value equals the old one.
 */
using System;
using System.ComponentModel;
using TorteNia.Classes.Printers.Definitions;

namespace TorteNia.Classes.Printers
{
    public class PrinterInfo : INotifyPropertyChanged
    {
        private string _Name;
        private int _RemainingMedia;
        private PrinterStatus _Status;
        private string _SerialNumber;
        private int _PaperType;
        private int _LifeCounter;
        private string _FirmwareVer;
        private string _ColorDataVer;
        private DateTime _LastPrinterStatusChange;
        private int _CounterM;

        /// <summary>
        /// Plain public fields: writing to these raises no PropertyChanged event, so anything
        /// watching them sees new values only when it reads them again.
        /// </summary>
        public bool CutMode2x6Supported;
        public bool finishTypeSupprtedByVersion;
        public int Handle;
        public int Type;
        public UInt32 RawStatus;
        public UInt32 Tossed;
        public int BaseStatus;
        public UInt32 TowerStatus;
        public PrinterTypes PrinterType;
        public string MediaLotNo;
        public string SensorInfo;
        public int CounterL;
        public int CounterA;
        public int CounterB;
        public int AppCounterL;
        public int RealLifeCounter;
        public DateTime Time;
        public int StuckJob;
        public int ordernum;
        public int lineitemproduct;
        public int UnitID;
        public bool Standalone;
        public int MediaSize;
        public int Multiprint;
        public int Multiprintcount;
        public int Position;
        public int overcoat;
        public bool isDuplex;
        public string temp;
        public string humidity;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                PropChanged("Name");
            }
        }

        public int RemainingMedia
        {
            get { return _RemainingMedia; }
            set
            {
                // The raw value is stored first and then corrected, so a write of -5 leaves 0; the
                // event fires after that correction, so listeners never read a negative count.
                _RemainingMedia = value;
                if (_RemainingMedia < 0)
                {
                    _RemainingMedia = 0;
                }
                PropChanged("RemainingMedia");
            }
        }

        public PrinterStatus Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                PropChanged("Status");
            }
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                _SerialNumber = value;
                PropChanged("SerialNumber");
            }
        }

        public int PaperType
        {
            get { return _PaperType; }
            set
            {
                _PaperType = value;
                PropChanged("PaperType");
            }
        }

        public int LifeCounter
        {
            get { return _LifeCounter; }
            set
            {
                // Same correction as RemainingMedia: a negative count is stored as 0 before the
                // event is raised.
                _LifeCounter = value;
                if (_LifeCounter < 0)
                {
                    _LifeCounter = 0;
                }
                PropChanged("LifeCounter");
            }
        }

        public string FirmwareVer
        {
            get { return _FirmwareVer; }
            set
            {
                _FirmwareVer = value;
                PropChanged("FirmwareVer");
            }
        }

        public string ColorDataVer
        {
            get { return _ColorDataVer; }
            set
            {
                _ColorDataVer = value;
                PropChanged("ColorDataVer");
            }
        }

        public DateTime LastPrinterStatusChange
        {
            get { return _LastPrinterStatusChange; }
            set
            {
                _LastPrinterStatusChange = value;
                PropChanged("LastPrinterStatusChange");
            }
        }

        public int CounterM
        {
            get { return _CounterM; }
            set
            {
                // Negative input is stored as 0, and this setter raises no PropertyChanged event,
                // so listeners are not told when the value changes.
                _CounterM = value;
                if (_CounterM < 0)
                {
                    _CounterM = 0;
                }
            }
        }

        /// <summary>
        /// Raised by each notifying setter with the property name as a string; that string has to
        /// match the property name exactly for a listener to match it to the property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void PropChanged(string name)
        {
            // With no subscribers the delegate is null, so this check keeps a set from throwing
            // before anything has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
