/*
 * Backs a terminal window for talking to a detector directly. Construction starts a worker that
 * asks the unit for quiet output. Only when that finishes does it hook the raw-message event,
 * decouple the detector's normal message handling and start a one-second timer that trims the
 * shown lines. Typed commands go straight to SendCommand. The closing command undoes these steps
 * and then requests verbose output on another worker; a close before setup has finished is carried
 * out when it finishes.
 */
using ComsLibrary;
using static ComsLibrary.Connection;
using Livewire318.Base;
using Livewire318.CustomTypes;
using Livewire318.Models;
using Livewire318.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Livewire318.ViewModels
{
    class WindowTerminalVM : PropertyChangedNotifier
    {
        #region Private Fields
        private RelayCommand _UserInputCommand;
        private RelayCommand _WindowClosingCommand;
        public ObservableCollection<JaltaVia.TerminalLine> _TerminalData;
        /// <summary>
        /// Maximum number of lines kept after each trim; the buffer can grow past it between timer
        /// ticks.
        /// </summary>
        public int _BufferLength = 40;

        Detector DetectorHandler;
        /// <summary>
        /// Kept so the closing command can detach the same handler it attached.
        /// </summary>
        ComsEventHandler RXevent;
        DispatcherTimer BufferTrimmer;
        bool CloseRequested;
        #endregion

        #region Public Properties

        public ICommand UserInputCommand
        {
            get
            {
                if (_UserInputCommand == null)
                {
                    _UserInputCommand = new RelayCommand(ProcessUserInputCommand);
                }

                return _UserInputCommand;
            }
        }


        public ICommand WindowClosingCommand
        {
            get
            {
                if(_WindowClosingCommand == null)
                {
                    _WindowClosingCommand = new RelayCommand(ProcessWindowClosingCommand);
                }

                return _WindowClosingCommand;
            }
        }

        public ObservableCollection<JaltaVia.TerminalLine> TerminalData
        {
            get { return _TerminalData; }
            set { _TerminalData = value; }
        }

        public Int32 BufferLength
        {
            get { return _BufferLength; }
            set { _BufferLength = value; }
        }                

        #endregion

        #region Constructors

        public WindowTerminalVM(Detector CurrentDetector)
        {
            DetectorHandler = CurrentDetector;

            TerminalData = new ObservableCollection<JaltaVia.TerminalLine>();

            SetupDetectorDataHandling();
        }

        /// <summary>
        /// The quiet-mode outcome is only written to the terminal; the handler and timer are
        /// attached in either case.
        /// </summary>
        private void SetupDetectorDataHandling()
        {
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (s, e) =>
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;
                TerminalData.Add(new JaltaVia.TerminalLine("Quiet Mode: Initialising..."));
                
                if(DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet))
                {
                    TerminalData.Add(new JaltaVia.TerminalLine("Quiet Mode: Achieved - Target information disabled..."));
                }
                else
                {
                    TerminalData.Add(new JaltaVia.TerminalLine("Quiet Mode: Failed - Target information still enabled..."));
                }
            };

            bw.RunWorkerCompleted += (s, e) =>
            {
                // Attached only after the mode change finishes. DecoupleMessageHandler is then
                // set, and ClearAllMessages is called once the handler is in place.
                RXevent = new ComsEventHandler(DetectorHandler_MessageReceived);
                DetectorHandler.RawMessageReceiver += RXevent;
                DetectorHandler.DecoupleMessageHandler = true;
                DetectorHandler.ClearAllMessages();

                // A DispatcherTimer ticks on the GUI thread, so the trimming of the bound
                // collection happens there.
                BufferTrimmer = new DispatcherTimer();
                BufferTrimmer.Interval = new TimeSpan(0, 0, 0, 1);
                BufferTrimmer.Tick += new EventHandler(BufferTrimmer_Tick);
                BufferTrimmer.Start();

                if (CloseRequested)
                {
                    ProcessWindowClosingCommand(null);
                }
            };

            bw.RunWorkerAsync();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Removes from the front, oldest first: with 45 lines and a limit of 40, the first 5 go.
        /// </summary>
        private void BufferTrimmer_Tick(object sender, EventArgs e)
        {
            while (TerminalData.Count > BufferLength)
            {
                TerminalData.RemoveAt(0);
            }
        }

        /// <summary>
        /// param must be the typed string. Trailing carriage returns are stripped, so STATUS\r\r
        /// becomes STATUS. A failed send only raises an alert.
        /// </summary>
        private void ProcessUserInputCommand(object param)
        {            
            String Message = param as String;
            Message = Message.TrimEnd('\r');
            
            if (!DetectorHandler.SendCommand(Message))
            {
                Alert MessageAlert = new Alert("Communication Failure", "Command could not be sent.");
                Mediator.Instance.SendMessage("MessageBox Window", MessageAlert);
            }
            
        }
        /// <summary>
        /// BufferTrimmer and RXevent are assigned only in the setup worker's completion handler, so
        /// a close before then is noted and run from there. The timer is stopped, the detector
        /// flushed, normal handling re-coupled and the handler detached, all before verbose mode is
        /// requested.
        /// </summary>
        private void ProcessWindowClosingCommand(object param)
        {
            if (BufferTrimmer == null)
            {
                CloseRequested = true;
                return;
            }

            //Enable target reporting again            
            BufferTrimmer.Stop();
            DetectorHandler.Flush();
            DetectorHandler.DecoupleMessageHandler = false;
            DetectorHandler.RawMessageReceiver -= RXevent;

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (s, e) =>
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;
                TerminalData.Add(new JaltaVia.TerminalLine("Verbose Mode: Initialising..."));

                if (DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose))
                {
                    TerminalData.Add(new JaltaVia.TerminalLine("Verbose Mode: Achieved - Target information enabled..."));
                }
                else
                {
                    TerminalData.Add(new JaltaVia.TerminalLine("Verbose Mode: Failed - Target information still disabled..."));
                }
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Each event adds every entry currently in AllMessagesReceived as a new terminal line.
        /// </summary>
        void DetectorHandler_MessageReceived(object sender, EventArgs e)
        {
            try
            {
                foreach(String Message in DetectorHandler.AllMessagesReceived)
                {
                    TerminalData.Add(new JaltaVia.TerminalLine(Message));
                }
            }
            catch
            {
                //Likely a problem with accessing background thread element from another thread. Ignore.
            }   
        }
        #endregion
    }
}
