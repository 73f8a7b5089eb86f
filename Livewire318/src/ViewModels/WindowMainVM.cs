#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using SylaLix.CustomTypes;

using Livewire318.Base;
using Livewire318.CustomTypes;
using Livewire318.Models;
using Livewire318.Properties;
using Livewire318.Utilities;
using Livewire318.ViewModels;
using Livewire318.Views;

#endregion

namespace Livewire318.ViewModels
{
    /// <summary>
    /// Every setter in this class calls the inherited RaisePropertyChanged with the property name
    /// as a literal string, so renaming a property means changing that string too or its bindings
    /// stop updating.
    /// </summary>
    class WindowMainVM : PropertyChangedNotifier
    {
        #region < Declarations >

        #region < Bindings >

        #region < UserAccess > Readonly...

        private ApplicationState _LivewireState;
        /// <summary>
        /// Holds the current application mode. Most mode changes set LivewireState.Value rather
        /// than this property, so this setter only notifies when InitialiseApplicationState swaps
        /// in a new object.
        /// </summary>
        public ApplicationState LivewireState
        {
            get
            {
                return _LivewireState;
            }
            set
            {
                _LivewireState = value;
                RaisePropertyChanged("LivewireState");
            }
        }

        private string _LivewireStateDescription;
        /// <summary>
        /// Text for the Busy display; each caller sets this and LivewireStateAction before it
        /// switches LivewireState.Value to Busy.
        /// </summary>
        public string LivewireStateDescription
        {
            get
            {
                return _LivewireStateDescription;
            }
            set
            {
                _LivewireStateDescription = value;
                RaisePropertyChanged("LivewireStateDescription");
            }
        }

        private string _LivewireStateAction;
        public string LivewireStateAction
        {
            get
            {
                return _LivewireStateAction;
            }
            set
            {
                _LivewireStateAction = value;
                RaisePropertyChanged("LivewireStateAction");
            }
        }

        #endregion

        #region < CurrentView >

        private Page _CurrentView = new Page();
        /// <summary>
        /// Starts as an empty Page and ignores null, so the frame always has some page; Disconnect
        /// resets it to a fresh empty Page and a connection sets one of the two cached setup pages.
        /// </summary>
        public Page CurrentView
        {
            get
            {
                return _CurrentView;
            }
            set
            {
                if (value != null)
                {
                    _CurrentView = value;
                    RaisePropertyChanged("CurrentView");
                }
            }
        }

        #endregion

        #region < Status Bar >

        private string _statusBarOutputText = string.Empty;
        /// <summary>
        /// Last message for the user; each write replaces the previous text, so two writes in a row
        /// leave only the second visible.
        /// </summary>
        public string StatusBarOutputText
        {
            get
            {
                return _statusBarOutputText;
            }
            set
            {
                _statusBarOutputText = value;
                RaisePropertyChanged("StatusBarOutputText");
            }
        }

        private string _statusBarInfoText = string.Empty;
        public string StatusBarInfoText
        {
            get
            {
                return _statusBarInfoText;
            }
            set
            {
                _statusBarInfoText = value;
                RaisePropertyChanged("StatusBarInfoText");
            }
        }

        private SolidColorBrush _statusBarInfoColor = new SolidColorBrush(Colors.Green);
        /// <summary>
        /// Green while heartbeats arrive; HeartbeatWatchDog_Tick turns it red when it decides the
        /// detector is offline and DetectorHandler_HeartBeatPulseReceived turns it green again.
        /// </summary>
        public SolidColorBrush StatusBarInfoColor
        {
            get
            {
                return _statusBarInfoColor;
            }
            set
            {
                _statusBarInfoColor = value;
                RaisePropertyChanged("StatusBarInfoColor");
            }
        }
        private string _statusBarSettingsText = string.Empty;
        /// <summary>
        /// Filled from GetStatusBarSettingsText after each popup command and after a successful
        /// connection, and cleared on Disconnect.
        /// </summary>
        public string StatusBarSettingsText
        {
            get
            {
                return _statusBarSettingsText;
            }
            set
            {
                _statusBarSettingsText = value;
                RaisePropertyChanged("StatusBarSettingsText");
            }
        }

        #endregion

        #region < BluetoothNames >

        private ObservableCollection<Client> _bluetoothClientList;
        /// <summary>
        /// Has no setter; the list is created at the end of the constructor and only changed
        /// through Add and RemoveAt on the GUI dispatcher inside AttachedDetector_SearchDiscovery.
        /// </summary>
        public ObservableCollection<Client> BluetoothClientList
        {
            get
            {
                return _bluetoothClientList;
            }
        }
        private string _bluetoothNamePrefix = string.Empty;
        /// <summary>
        /// BluetoothNameEdit splits the detector's name into this fixed prefix and the editable
        /// BluetoothNameSuffix, and BluetoothNameSave sends the two joined again.
        /// </summary>
        public string BluetoothNamePrefix
        {
            get
            {
                return _bluetoothNamePrefix;
            }
            set
            {
                _bluetoothNamePrefix = value;
                RaisePropertyChanged("BluetoothNamePrefix");
            }
        }

        private string _bluetoothNameSuffix = string.Empty;
        public string BluetoothNameSuffix
        {
            get
            {
                return _bluetoothNameSuffix;
            }
            set
            {
                _bluetoothNameSuffix = value;
                RaisePropertyChanged("BluetoothNameSuffix");
            }
        }

        private int _bluetoothNameLength = 13;
        /// <summary>
        /// Number of characters the suffix may take out of a 24-character name; 13 holds only until
        /// BluetoothNameEdit computes the real value.
        /// </summary>
        public int BluetoothNameLength
        {
            get
            {
                return _bluetoothNameLength;
            }
            private set
            {
                _bluetoothNameLength = value;
                RaisePropertyChanged("BluetoothNameLength");
            }
        }

        #endregion

        #region < Detector Settings >

        private DetectorSettingsAll _InterfaceSettings;
        /// <summary>
        /// Working copy of the settings that the pages edit. Set it through SetInterfaceSettings so
        /// the slider ranges are recomputed and the change handlers are attached; this setter alone
        /// does neither.
        /// </summary>
        public DetectorSettingsAll InterfaceSettings
        {
            get
            {
                return _InterfaceSettings;
            }
            set
            {
                _InterfaceSettings = value;
                RaisePropertyChanged("InterfaceSettings");
            }
        }

        private bool _settingsChangedAll = false;
        /// <summary>
        /// Written only by CheckSettingsForChanges: true when InterfaceSettings no longer equals
        /// DetectorHandler.CurrentSettings, with the two flags below doing the same per output.
        /// </summary>
        public bool SettingsChangedAll
        {
            get
            {
                return _settingsChangedAll;
            }
            private set
            {
                _settingsChangedAll = value;
                RaisePropertyChanged("SettingsChangedAll");
            }
        }

        private bool _settingsChangedOpto1 = false;
        public bool SettingsChangedOpto1
        {
            get
            {
                return _settingsChangedOpto1;
            }
            private set
            {
                _settingsChangedOpto1 = value;
                RaisePropertyChanged("SettingsChangedOpto1");
            }
        }

        private bool _settingsChangedOpto2 = false;
        public bool SettingsChangedOpto2
        {
            get
            {
                return _settingsChangedOpto2;
            }
            private set
            {
                _settingsChangedOpto2 = value;
                RaisePropertyChanged("SettingsChangedOpto2");
            }
        }

        public bool IgnoreSettingsChange = false;

        #endregion

        #region < Settings Control Ranges >

        private bool _speakerDisabledOpto1 = true;
        /// <summary>
        /// Both speakers start disabled, so no beep plays until the UI clears these flags;
        /// DetectorHandler_OptoStateChanged reads them on each opto event.
        /// </summary>
        public bool SpeakerDisabledOpto1
        {
            get
            {
                return _speakerDisabledOpto1;
            }
            set
            {
                _speakerDisabledOpto1 = value;
                RaisePropertyChanged("SpeakerDisabledOpto1");
            }
        }

        private bool _speakerDisabledOpto2 = true;
        public bool SpeakerDisabledOpto2
        {
            get
            {
                return _speakerDisabledOpto2;
            }
            set
            {
                _speakerDisabledOpto2 = value;
                RaisePropertyChanged("SpeakerDisabledOpto2");
            }
        }

        private int _speedThresholdMinimum = Constants.FullSpeedThresholdMinimumKph;
        /// <summary>
        /// These four limits start at the Full kph values and are rewritten by UpdateControlRanges
        /// from the product type and the current speed unit.
        /// </summary>
        public int SpeedThresholdMinimum
        {
            get
            {
                return _speedThresholdMinimum;
            }
            private set
            {
                _speedThresholdMinimum = value;
                RaisePropertyChanged("SpeedThresholdMinimum");
            }
        }

        private int _speedThresholdMaximum = Constants.FullSpeedThresholdMaximumKph;
        public int SpeedThresholdMaximum
        {
            get
            {
                return _speedThresholdMaximum;
            }
            private set
            {
                _speedThresholdMaximum = value;
                RaisePropertyChanged("SpeedThresholdMaximum");
            }
        }

        private int _rangeMinimum = Constants.FullRangeMinimumMetres;
        public int RangeMinimum
        {
            get
            {
                return _rangeMinimum;
            }
            private set
            {
                _rangeMinimum = value;
                RaisePropertyChanged("RangeMinimum");
            }
        }

        private int _rangeMaximum = Constants.FullRangeMaximumMetres;
        public int RangeMaximum
        {
            get
            {
                return _rangeMaximum;
            }
            private set
            {
                _rangeMaximum = value;
                RaisePropertyChanged("RangeMaximum");
            }
        }
        #endregion

        #region < Searching >

        private bool? _searchRunning = false;
        /// <summary>
        /// Three states: true while a search runs, false after SearchComplete, and null while
        /// Bluetooth could not be set up and WaitForBluetoothDongle is polling in the background.
        /// </summary>
        public bool? SearchRunning
        {
            get
            {
                return _searchRunning;
            }
            set
            {
                _searchRunning = value;
                RaisePropertyChanged("SearchRunning");
            }
        }

        #endregion

        #region < Optos & Feedback >

        private DetectorFeedback _feedbackOutput1 = new DetectorFeedback();
        /// <summary>
        /// Live display for output 1: opto state and trigger count from opto events, and the last
        /// qualifying target speed, which resetSpeedoSpeed_Tick sets back to 0.
        /// </summary>
        public DetectorFeedback FeedbackOutput1
        {
            get
            {
                return _feedbackOutput1;
            }
            set
            {
                _feedbackOutput1 = value;
                RaisePropertyChanged("FeedbackOutput1");
            }
        }

        private DetectorFeedback _feedbackOutput2 = new DetectorFeedback();
        public DetectorFeedback FeedbackOutput2
        {
            get
            {
                return _feedbackOutput2;
            }
            set
            {
                _feedbackOutput2 = value;
                RaisePropertyChanged("FeedbackOutput2");
            }
        }

        private BinArray _feedbackBinStates;
        /// <summary>
        /// Holds the 25 range bins built by InitialiseFeedbackBinStates; DisplayTarget writes each
        /// target's strength into the matching bin.
        /// </summary>
        public BinArray FeedbackBinStates
        {
            get
            {
                return _feedbackBinStates;
            }
        }

        #region < ValidationWarnings >

        private bool _wrongDirectionTargetInZone1 = false;
        /// <summary>
        /// The four warning flags below are set true by DoesTargetMeetRequirements when a target
        /// inside an output's zone fails the power or direction test; this class only ever sets
        /// them to true.
        /// </summary>
        public bool WrongDirectionTargetInZone1
        {
            get
            {
                return _wrongDirectionTargetInZone1;
            }
            set
            {
                _wrongDirectionTargetInZone1 = value;
                RaisePropertyChanged("WrongDirectionTargetInZone1");
            }
        }

        private bool _wrongDirectionTargetInZone2 = false;
        public bool WrongDirectionTargetInZone2
        {
            get
            {
                return _wrongDirectionTargetInZone2;
            }
            set
            {
                _wrongDirectionTargetInZone2 = value;
                RaisePropertyChanged("WrongDirectionTargetInZone2");
            }
        }

        private bool _underPoweredTargetInZone1 = false;
        public bool UnderPoweredTargetInZone1
        {
            get
            {
                return _underPoweredTargetInZone1;
            }
            set
            {
                _underPoweredTargetInZone1 = value;
                RaisePropertyChanged("UnderPoweredTargetInZone1");
            }
        }

        private bool _underPoweredTargetInZone2 = false;
        public bool UnderPoweredTargetInZone2
        {
            get
            {
                return _underPoweredTargetInZone2;
            }
            set
            {
                _underPoweredTargetInZone2 = value;
                RaisePropertyChanged("UnderPoweredTargetInZone2");
            }
        }

        #endregion

        #endregion

        #region < Commands >

        /// <summary>
        /// Built on first use. Only this command has a CanExecute predicate, and
        /// LivewireState_PropertyChanged calls InvalidateRequerySuggested so WPF re-asks
        /// CanAccessMenuOption whenever the mode changes.
        /// </summary>
        public ICommand MenuCommand
        {
            get
            {
                if (_MenuCommand == null)
                {
                    _MenuCommand = new RelayCommand(ProcessMenuCommand, CanAccessMenuOption);
                }
                return _MenuCommand;
            }
        }

        /// <summary>
        /// The remaining commands are built the same lazy way with no CanExecute predicate, so they
        /// stay enabled in every mode.
        /// </summary>
        public ICommand PopupCommand
        {
            get
            {
                if (_PopupCommand == null)
                {
                    _PopupCommand = new RelayCommand(ProcessPopupCommand);
                }
                return _PopupCommand;
            }
        }

        public ICommand MiscCommand
        {
            get
            {
                if (_MiscCommand == null)
                {
                    _MiscCommand = new RelayCommand(ProcessMiscCommand);
                }
                return _MiscCommand;
            }
        }

        public ICommand LoadedCommand
        {
            get
            {
                if (_LoadedCommand == null)
                {
                    _LoadedCommand = new RelayCommand(ProcessLoadedCommand);
                }
                return _LoadedCommand;
            }
        }

        public ICommand ImportSettingsCommand
        {
            get
            {
                if (_ImportSettingsCommand == null)
                {
                    _ImportSettingsCommand = new RelayCommand(ProcessImportSettingsCommand);
                }
                return _ImportSettingsCommand;
            }
        }

        public ICommand ExportSettingsCommand
        {
            get
            {
                if (_ExportSettingsCommand == null)
                {
                    _ExportSettingsCommand = new RelayCommand(ProcessExportSettingsCommand);
                }
                return _ExportSettingsCommand;
            }
        }

        public ICommand AuthenticatedCommand
        {
            get
            {
                if (_AuthenticatedCommand == null)
                {
                    _AuthenticatedCommand = new RelayCommand(ProcessAuthenticatedCommand);
                }
                return _AuthenticatedCommand;
            }
        }

        public ICommand ConnectCommand
        {
            get
            {
                if (_ConnectCommand == null)
                {
                    _ConnectCommand = new RelayCommand(ProcessConnectCommand);
                }
                return _ConnectCommand;
            }
        }

        public ICommand DirectionFilterCommand
        {
            get
            {
                if (_DirectionFilterCommand == null)
                {
                    _DirectionFilterCommand = new RelayCommand(ProcessDirectionFilterCommand);
                }
                return _DirectionFilterCommand;
            }
        }

        #endregion

        #endregion

        #region < Public Variables >

        /// <summary>
        /// All detector communication goes through this object; it must exist before
        /// SetInterfaceSettings runs, because UpdateControlRanges reads its ProductType.
        /// </summary>
        public Detector DetectorHandler;

        #endregion

        #region < Private Variables >

        #region < RelayCommands >

        private RelayCommand _MenuCommand;
        private RelayCommand _PopupCommand;
        private RelayCommand _MiscCommand;
        private RelayCommand _LoadedCommand;
        private RelayCommand _ImportSettingsCommand;
        private RelayCommand _ExportSettingsCommand;
        private RelayCommand _AuthenticatedCommand;
        private RelayCommand _ConnectCommand;
        private RelayCommand _DirectionFilterCommand;

        #endregion

        #region < SpeakerBeep >

        /// <summary>
        /// Plays the detection sound while an enabled output's opto is on; built in the constructor
        /// from a pack resource.
        /// </summary>
        private DetectionSounder SpeakerBeep;

        #endregion

        #region < Data Collections >

        /// <summary>
        /// Maps "Lite" and "Full" to setup pages created once in the constructor, both with this
        /// view model as DataContext, and reused on every connection.
        /// </summary>
        private Dictionary<string, Page> viewsSetup = new Dictionary<string, Page>();

        #endregion

        #region < Bluetooth Search >

        /// <summary>
        /// Time of the first connection attempt per Bluetooth address. An entry is removed once the
        /// unit proves valid or lacks firmware, so an address that keeps failing keeps its first
        /// timestamp.
        /// </summary>
        private Dictionary<string, DateTime> dictConnectionTry = new Dictionary<string, DateTime>();
        /// <summary>
        /// Captured when the view model is built, so construction must happen on the UI thread;
        /// every Invoke in this class marshals to this dispatcher.
        /// </summary>
        private Dispatcher GuiThread = Dispatcher.CurrentDispatcher;

        #endregion

        #region < Reset Speed on Opto >

        /// <summary>
        /// A displayed speed is zeroed once no qualifying target has refreshed it for 250 ms. With
        /// the 500 ms tick set in the constructor, a speed stays visible for roughly 250 to 750 ms
        /// after its last target.
        /// </summary>
        private const int ResetSpeedDecayTimeMSec = 250;
        private static DateTime ResetSpeedOnOpto1 = DateTime.UtcNow;
        private static DateTime ResetSpeedOnOpto2 = DateTime.UtcNow;
        /// <summary>
        /// This timer and the two timestamps are static and shared by every instance, while each
        /// constructor adds its own Tick handler to it.
        /// </summary>
        private static DispatcherTimer resetSpeedoSpeed = new DispatcherTimer();

        #endregion

        #region < Connection Verification >

        /// <summary>
        /// Static watchdog that ticks every 10 seconds. LastHeartBeatTime is refreshed by
        /// heartbeats and by unformatted messages, and SuspendHeartBeatCheck starts true so no
        /// alert fires before a connection.
        /// </summary>
        private static DispatcherTimer HeartbeatWatchDog = new DispatcherTimer();
        private DateTime LastHeartBeatTime = DateTime.Now;
        private bool SuspendHeartBeatCheck = true;

        #endregion

        #region < Launch Arguments >

        /// <summary>
        /// Settings file path from the command line, kept until the next successful connection
        /// imports it and then cleared.
        /// </summary>
        private string SettingsFilePathPassedAsArgument = string.Empty;

        #endregion

        #endregion

        #endregion

        #region < Constructors >

        /// <summary>
        /// Order matters here: DetectorHandler is created before SetInterfaceSettings because
        /// UpdateControlRanges reads its ProductType, and both timers start at once while the
        /// watchdog stays suspended until a connection.
        /// </summary>
        public WindowMainVM()
        {
            #region < Initialise Speed Reset Timer >

            resetSpeedoSpeed.Tick += new EventHandler(resetSpeedoSpeed_Tick);
            resetSpeedoSpeed.Interval = new TimeSpan(0, 0, 0, 0, 500);
            resetSpeedoSpeed.Start();

            #endregion

            #region < Initialise Heart Beat Watch Dog >

            HeartbeatWatchDog.Tick += new EventHandler(HeartbeatWatchDog_Tick);
            HeartbeatWatchDog.Interval = new TimeSpan(0, 0, 0, 10);
            HeartbeatWatchDog.Start();

            #endregion

            #region < Initialise Speaker Beep >

            //Load the beep wav
            var uri = new Uri("pack://application:,,,/Livewire318;component/Resources/DetectSound.wav");

            // The detection sound is loaded from the application's embedded resources through a
            // pack URI.
            SpeakerBeep = new DetectionSounder(uri);

            #endregion

            #region < Initialise Detector Model View >

            DetectorHandler = new Detector();
            // Detector events are wired once here and stay attached for the life of the view
            // model; the search and connection events are attached later in FindDetectors.
            DetectorHandler.OptoMessageReceiver += new ConnectionManager.ComsEventHandler(DetectorHandler_OptoStateChanged);
            DetectorHandler.TargetMessageReceiver += new ConnectionManager.ComsEventHandler(DetectorHandler_TargetMessageReceived);
            DetectorHandler.HeartBeatPulseReceived += new Action(DetectorHandler_HeartBeatPulseReceived);
            DetectorHandler.UnformattedMessageReceived += new Action(DetectorHandler_UnformattedMessageReceived);

            #endregion

            // Starts with a default settings object; before any connection ProductType is not
            // Full, so UpdateControlRanges applies the Lite ranges.
            SetInterfaceSettings(new DetectorSettingsAll());

            //Create View for the UserControls
            PageSetupLite SetupLite = new PageSetupLite();
            // Both pages are built once here and reused on every connection, so page state
            // survives a disconnect and reconnect.
            PageSetupFull SetupFull = new PageSetupFull();
            SetupLite.DataContext = this;
            SetupFull.DataContext = this;
            viewsSetup.Add("Lite", SetupLite);
            viewsSetup.Add("Full", SetupFull);

            //Initialise Livewire UserAccess & Feedback Bins
            InitialiseFeedbackBinStates();
            // Terminal access is reset to false on each start, so the user authenticates once per
            // run.
            InitialiseUserAccess();

            //Initialise Bluetooth Client List (For detectors that have been found)
            _bluetoothClientList = new ObservableCollection<Client>();
        }

        #endregion

        #region < Properties >

        /// <summary>
        /// Replaces the working settings, recomputes the slider ranges, then subscribes
        /// InterfaceSettings_PropertyChanged to the settings and to both outputs so an edit
        /// anywhere triggers the change check.
        /// </summary>
        private void SetInterfaceSettings(DetectorSettingsAll SettingsObject)
        {
            InterfaceSettings = SettingsObject;
            UpdateControlRanges();
            InterfaceSettings.PropertyChanged += new PropertyChangedEventHandler(InterfaceSettings_PropertyChanged);
            InterfaceSettings.Output1.PropertyChanged += new PropertyChangedEventHandler(InterfaceSettings_PropertyChanged);
            InterfaceSettings.Output2.PropertyChanged += new PropertyChangedEventHandler(InterfaceSettings_PropertyChanged);
        }

        /// <summary>
        /// Any ProductType other than Full, including none before a connection, takes the Lite
        /// branch. The speed limits follow the current speed unit, while the range limits are
        /// always in metres.
        /// </summary>
        private void UpdateControlRanges()
        {
            if (DetectorHandler.ProductType == Detector.DetectorType.Full)
            {
                if (InterfaceSettings.SpeedUnit.Value == SpeedUnits.Options.kph)
                {
                    SpeedThresholdMinimum = Constants.FullSpeedThresholdMinimumKph;
                    SpeedThresholdMaximum = Constants.FullSpeedThresholdMaximumKph;
                }
                else
                {
                    SpeedThresholdMinimum = Constants.FullSpeedThresholdMinimumMph;
                    SpeedThresholdMaximum = Constants.FullSpeedThresholdMaximumMph;
                }

                RangeMinimum = Constants.FullRangeMinimumMetres;
                RangeMaximum = Constants.FullRangeMaximumMetres;
            }
            else
            {
                if (InterfaceSettings.SpeedUnit.Value == SpeedUnits.Options.kph)
                {
                    SpeedThresholdMinimum = Constants.LiteSpeedThresholdMinimumKph;
                    SpeedThresholdMaximum = Constants.LiteSpeedThresholdMaximumKph;
                }
                else
                {
                    SpeedThresholdMinimum = Constants.LiteSpeedThresholdMinimumMph;
                    SpeedThresholdMaximum = Constants.LiteSpeedThresholdMaximumMph;
                }

                RangeMinimum = Constants.LiteRangeMinimumMetres;
                RangeMaximum = Constants.LiteRangeMaximumMetres;

                // If either end of output 1's zone lies beyond the Lite maximum range, for example
                // a zone carried over from Full settings, both ends are reset to the Lite defaults
                // so they fit the Lite slider.
                if (InterfaceSettings.Output1.ZoneStart > Constants.LiteRangeMaximumMetres || InterfaceSettings.Output1.ZoneEnd > Constants.LiteRangeMaximumMetres)
                {
                    InterfaceSettings.Output1.ZoneStart = Constants.LiteDefaultOpto1ZoneStart;
                    InterfaceSettings.Output1.ZoneEnd = Constants.LiteDefaultOpto1ZoneEnd;
                }
            }
        }

        #endregion

        #region < PrivateMethods >

        #region < Initialise >

        /// <summary>
        /// Builds bins numbered 1 to 25 with a null strength, meaning no target shown yet;
        /// DisplayTarget accepts only those numbers.
        /// </summary>
        private void InitialiseFeedbackBinStates()
        {
            _feedbackBinStates = new BinArray();
            for (int i = 0; i < 25; i++)
            {
                Bin NewBin = new Bin();
                NewBin.BinNumber = (i + 1);
                NewBin.StrengthPercentage = null;
                _feedbackBinStates.Add(NewBin);
            }
        }

        private void InitialiseUserAccess()
        {
            // Kept in the application-wide Properties so the grant set by
            // ProcessAuthenticatedCommand is seen by ProcessMenuCommand on later Terminal
            // requests.
            Application.Current.Properties["AccessGranted_Terminal"] = false;
        }

        #endregion

        private void LivewireState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Makes WPF re-run CanAccessMenuOption for the menu items after each mode change.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// SpeedUnit and LED changes are skipped. Every other change, from the settings object or
        /// from either output, reruns the change check, and the sensitivity sliders at their
        /// extremes (maximum at 10, minimum at 1) also post a warning.
        /// </summary>
        private void InterfaceSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SpeedUnit"
                && e.PropertyName != "LED")
            {
                if (e.PropertyName == "SensitivityMax")
                {
                    if (sender is DetectorSettingsOpto)
                    {
                        DetectorSettingsOpto TempChange = sender as DetectorSettingsOpto;
                        if (TempChange.SensitivityMax == 10)
                        {
                            StatusBarOutputText = "Warning: Maximum sensitivity may cause a high false alarm rate.";
                        }
                    }
                }
                else if (e.PropertyName == "SensitivityMin")
                {
                    if (sender is DetectorSettingsOpto)
                    {
                        DetectorSettingsOpto TempChange = sender as DetectorSettingsOpto;
                        if (TempChange.SensitivityMin == 1)
                        {
                            StatusBarOutputText = "Warning: Minimum sensitivity may cause gapping.";
                        }
                    }
                }

                CheckSettingsForChanges();
            }
        }

        private void CheckSettingsForChanges()
        {
            // Depends on the Equals overrides of the settings classes; each flag is true when the
            // working copy differs from what was last read from or written to the detector.
            SettingsChangedAll = !InterfaceSettings.Equals(DetectorHandler.CurrentSettings);
            SettingsChangedOpto1 = !InterfaceSettings.Output1.Equals(DetectorHandler.CurrentSettings.Output1);
            SettingsChangedOpto2 = !InterfaceSettings.Output2.Equals(DetectorHandler.CurrentSettings.Output2);
        }

        #region < Command Implementations >

        #region < Loaded >

        /// <summary>
        /// Scans all command-line arguments and keeps any containing ".lsf", so if several match
        /// the last one wins. The file is only noted here; DetectorHandler_ConnectionComplete
        /// imports it after the next successful connection.
        /// </summary>
        private void ProcessLoadedCommand(object param)
        {
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                if (arg.Contains(".lsf")) //This is the application's path, extracting for our use
                {
                    SettingsFilePathPassedAsArgument = arg;
                }
            }

            if (SettingsFilePathPassedAsArgument != string.Empty)
            {
                StatusBarOutputText = "Settings File Loaded - Detector settings will change after connection";
            }

            InitialiseApplicationState();
        }

        /// <summary>
        /// Creates a new ApplicationState in Connect mode on each call, from Loaded and from
        /// Disconnect, and subscribes the handler to that new object before starting a search.
        /// </summary>
        private void InitialiseApplicationState()
        {
            LivewireState = new ApplicationState(ApplicationState.LivewireModes.Connect);
            LivewireState.PropertyChanged += new PropertyChangedEventHandler(LivewireState_PropertyChanged);

            FindDetectors();
        }

        #endregion

        #region < Misc >

        /// <summary>
        /// Without a state object every item is disabled. In Connect or Busy mode the
        /// detector-dependent items are disabled, and any other name or mode is allowed; for
        /// example "Exit" in Connect mode returns true while "Save" in Busy mode returns false.
        /// </summary>
        private bool CanAccessMenuOption(object parameter)
        {
            string Name = parameter as string;

            if (LivewireState != null)
            {
                if (((LivewireState.Value == ApplicationState.LivewireModes.Connect || LivewireState.Value == ApplicationState.LivewireModes.Busy)
                        && (Name == "Import"
                            || Name == "Terminal"
                            || Name == "Commands"
                            || Name == "Notes"
                            || Name == "Angle"
                            || Name == "Export"
                            || Name == "Save"
                            || Name == "Disconnect")
                    )
                )
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion

        #region < MenuCommand >

        private void ProcessMenuCommand(object param)
        {
            string Name = param as string;

            switch (Name)
            {
                case "Terminal":
                    // The cast relies on InitialiseUserAccess having stored a bool under this key.
                    // Without a grant the UI switches to Authentication mode, and
                    // ProcessAuthenticatedCommand takes it from there.
                    if ((Boolean)Application.Current.Properties["AccessGranted_Terminal"])
                    {
                        OpenWindowTerminal();
                    }
                    else
                    {
                        LivewireState.Value = ApplicationState.LivewireModes.Authentication;
                    }
                    break;

                case "Commands":
                    LivewireState.Value = ApplicationState.LivewireModes.Commands;
                    // Refreshes the firmware version shown by the commands view from the connected
                    // detector.
                    InterfaceSettings.CurrentFirmwareVersion = DetectorHandler.FirmwareVersion;
                    break;

                case "Notes":
                    LivewireState.Value = ApplicationState.LivewireModes.Notes;
                    break;

                case "Angle":
                    LivewireState.Value = ApplicationState.LivewireModes.Angle;
                    break;

                case "Save":
                    DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "The user is trying to save the configuration to the detector.");
                    // Uploads only the output settings on a worker; SaveOutputSettings reports
                    // failure with an alert.
                    SaveOutputSettings();
                    break;

                case "Exit":
                    Application.Current.Shutdown();
                    break;

                case "Disconnect":
                    // The watchdog is suspended before the deliberate disconnect so it does not
                    // report the detector as offline; InitialiseApplicationState then goes back to
                    // Connect mode and searches again.
                    SuspendHeartBeatCheck = true;
                    DetectorHandler.ConfigureSystemHeartBeat(false);
                    DetectorHandler.Disconnect();
                    CurrentView = new Page();
                    StatusBarInfoText = "";
                    StatusBarSettingsText = "";
                    InitialiseApplicationState();
                    break;
            }
        }

        #endregion

        #region < PopupCommand >

        /// <summary>
        /// Most cases upload one parameter first and update InterfaceSettings only when the upload
        /// succeeds, or put the detector's CurrentSettings value back when it fails, so the UI does
        /// not show a value the detector refused.
        /// </summary>
        private void ProcessPopupCommand(object param)
        {
            string Name = param as string;

            switch (Name)
            {
                case "AngleChanged":
                    if (!DetectorHandler.UploadAngleParameter(InterfaceSettings.MountingAngle))
                    {
                        InterfaceSettings.MountingAngle = DetectorHandler.CurrentSettings.MountingAngle;
                        StatusBarOutputText = "Communication Failure: Angle could not be set. Please try again.";
                    }
                    else
                    {
                        StatusBarOutputText = "Warning: Vehicle speeds will be inaccurate if the angle is not correct.";
                    }
                    break;

                case "NotesChanged":
                    if (!DetectorHandler.UploadNotesParameter(InterfaceSettings.Notes))
                    {
                        InterfaceSettings.Notes = DetectorHandler.CurrentSettings.Notes;
                        StatusBarOutputText = "Communication Failure: Notes could not be set. Please try again.";
                    }
                    break;

                case "SpeedUnitChangeToMph":
                    // The unit is changed in the UI only after the detector accepts it;
                    // UpdateInterfaceSpeedUnitsTo then converts the speed thresholds.
                    SpeedUnits NewSpeedUnitM = new SpeedUnits(SpeedUnits.Options.mph);
                    if (DetectorHandler.UploadSpeedUnitParameter(NewSpeedUnitM))
                    {
                        UpdateInterfaceSpeedUnitsTo(NewSpeedUnitM);
                    }
                    break;

                case "SpeedUnitChangeToKph":
                    SpeedUnits NewSpeedUnitK = new SpeedUnits(SpeedUnits.Options.kph);
                    if (DetectorHandler.UploadSpeedUnitParameter(NewSpeedUnitK))
                    {
                        UpdateInterfaceSpeedUnitsTo(NewSpeedUnitK);
                    }
                    break;

                case "FrontLedOff":
                    LEDState FrontLedOff = new LEDState(LEDState.LEDStates.Off);
                    if (DetectorHandler.UploadFrontLedParameter(FrontLedOff))
                    {
                        InterfaceSettings.FrontLED = FrontLedOff;
                    }
                    break;

                case "FrontLedOn":
                    LEDState FrontLedOn = new LEDState(LEDState.LEDStates.On);
                    if (DetectorHandler.UploadFrontLedParameter(FrontLedOn))
                    {
                        InterfaceSettings.FrontLED = FrontLedOn;
                    }
                    break;

                case "FrontLedDetect":
                    LEDState FrontLedDet = new LEDState(LEDState.LEDStates.Detect);
                    if (DetectorHandler.UploadFrontLedParameter(FrontLedDet))
                    {
                        InterfaceSettings.FrontLED = FrontLedDet;
                    }
                    break;

                // Reads the current name on a worker and switches to BluetoothName mode only if
                // the read succeeds.
                case "BluetoothNameEdit":
                    BluetoothNameEdit();
                    break;

                case "BluetoothNameSave":
                    BluetoothNameSave();
                    break;

                case "UploadFirmware":
                    // The watchdog stays suspended while the uploader runs. A true result reruns
                    // the connection handler as after a fresh connect, which downloads the
                    // parameters again and clears the suspension.
                    SuspendHeartBeatCheck = true;
                    if ((bool)Mediator.Instance.SendMessage("FirmwareUploader Window", DetectorHandler))
                    {
                        DetectorHandler_ConnectionComplete(null, null);
                    };

                    break;

                // Runs the reset on a worker with the Busy display shown. The completed handler
                // runs on the UI thread that started the worker, and it reloads the working copy
                // from the detector's restored settings.
                case "FactoryDefaults":
                    LivewireStateDescription = " Restoring Defaults ";
                    LivewireStateAction = "This may take a few seconds...";
                    LivewireState.Value = ApplicationState.LivewireModes.Busy;

                    BackgroundWorker CommandFactoryReset = new BackgroundWorker();
                    CommandFactoryReset.DoWork += delegate
                    {
                        // Each worker thread gets the application's default culture so any
                        // formatting or parsing done there follows the same rules as the rest of
                        // the program.
                        Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;
                        SuspendHeartBeatCheck = true;
                        DetectorHandler.RestoreDefaults();
                    };

                    CommandFactoryReset.RunWorkerCompleted += delegate
                    {
                        SetInterfaceSettings(DetectorHandler.CurrentSettings.Clone());
                        LivewireState.Value = ApplicationState.LivewireModes.Config;
                        SuspendHeartBeatCheck = false;
                    };

                    CommandFactoryReset.RunWorkerAsync();

                    break;

                // Same worker pattern as the reset, but the settings are not reloaded afterwards;
                // the watchdog resumes when the worker finishes.
                case "RebootDetector":
                    LivewireStateDescription = " Rebooting Detector ";
                    LivewireStateAction = "This may take a few seconds...";
                    LivewireState.Value = ApplicationState.LivewireModes.Busy;

                    BackgroundWorker CommandRebootDetector = new BackgroundWorker();
                    CommandRebootDetector.DoWork += delegate
                    {
                        Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;
                        SuspendHeartBeatCheck = true;
                        DetectorHandler.RebootDetector();
                    };

                    CommandRebootDetector.RunWorkerCompleted += delegate
                    {
                        LivewireState.Value = ApplicationState.LivewireModes.Config;
                        SuspendHeartBeatCheck = false;
                    };

                    CommandRebootDetector.RunWorkerAsync();

                    break;

                case "RadarChannel1":
                    RadarChannel NewRadarChannel1 = new RadarChannel(RadarChannel.RadarChannels.Channel1);
                    if (DetectorHandler.UploadRadarChannelParameter(NewRadarChannel1))
                    {
                        InterfaceSettings.RadarChannelSelection = NewRadarChannel1;
                    }
                    break;

                case "RadarChannel2":
                    RadarChannel NewRadarChannel2 = new RadarChannel(RadarChannel.RadarChannels.Channel2);
                    if (DetectorHandler.UploadRadarChannelParameter(NewRadarChannel2))
                    {
                        InterfaceSettings.RadarChannelSelection = NewRadarChannel2;
                    }
                    break;

                case "CurrentFirmwareVersion":
                    InterfaceSettings.CurrentFirmwareVersion = DetectorHandler.FirmwareVersion;
                    break;

                // Closing a popup changes nothing, but it still reaches the status bar refresh
                // below.
                case "PopupCommandClosing":
                    //Do nothing
                    break;
            }

            // Runs after every popup command, so the radar channel text follows any channel change
            // made above.
            StatusBarSettingsText = GetStatusBarSettingsText();
        }

        #endregion

        #region < MiscCommand >

        /// <summary>
        /// Resets an output's trigger count and clears its shown opto state; the next rising edge
        /// from the detector counts from 1 again.
        /// </summary>
        private void ProcessMiscCommand(object param)
        {
            string Name = param as string;

            switch (Name)
            {
                case "Opto1Clear":
                    FeedbackOutput1.ClearCount();
                    FeedbackOutput1.OptoState = false;
                    break;

                case "Opto2Clear":
                    FeedbackOutput2.ClearCount();
                    FeedbackOutput2.OptoState = false;
                    break;
            }
        }

        #endregion

        #region < ImportSettingsCommand >

        /// <summary>
        /// The file is read with BinaryFormatter, and SettingsFileBinder decides which types the
        /// stream may be bound to. The imported object then becomes the working copy and is sent to
        /// the detector.
        /// </summary>
        private void ProcessImportSettingsCommand(object param)
        {
            DetectorSettingsAll ImportClass;

            using (Stream stream = File.Open((string)param, FileMode.Open))
            {
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Binder = new SettingsFileBinder();
                ImportClass = (DetectorSettingsAll)bformatter.Deserialize(stream);
            }
            SetInterfaceSettings(ImportClass.Clone());
            StatusBarOutputText = "Settings Successfully Imported";
            
            // SaveAllSettings only starts a worker, so the next status text appears before the
            // upload has finished.
            SaveAllSettings();
            StatusBarOutputText = "Imported Settings Downloaded to Detector";
        }

        #endregion

        #region < ExportSettingsCommand >

        /// <summary>
        /// FileMode.Create overwrites an existing file; what is written is the working copy, edits
        /// included, not the values last read from the detector.
        /// </summary>
        private void ProcessExportSettingsCommand(object param)
        {
            Stream stream = File.Open((string)param, FileMode.Create);
            BinaryFormatter bformatter = new BinaryFormatter();
            bformatter.Serialize(stream, InterfaceSettings);
            stream.Close();
            StatusBarOutputText = "Settings Successfully Exported";
        }

        #endregion

        #region < Find Detector >

        /// <summary>
        /// Always returns to Connect mode and drops any current link first. If Bluetooth cannot be
        /// set up, the search is handed to a background thread that waits for the adapter and calls
        /// back here.
        /// </summary>
        private void FindDetectors()
        {
            LivewireState.Value = ApplicationState.LivewireModes.Connect;

            if (DetectorHandler.Connected)
            {
                DetectorHandler.Disconnect();
            }

            if (DetectorHandler.SetupBluetooth())
            {
                // Each search runs again after a disconnect, so the handlers are taken off before
                // they are added and each event reaches them once.
                DetectorHandler.SearchDiscovery -= new ConnectionManager.ComsEventHandler(AttachedDetector_SearchDiscovery);
                DetectorHandler.SearchComplete -= new ComsLibrary.Connection.ComsEventHandler(DetectorHandler_SearchComplete);
                DetectorHandler.ConnectionComplete -= new ComsLibrary.Connection.ComsEventHandler(DetectorHandler_ConnectionComplete);
                DetectorHandler.SearchDiscovery += new ConnectionManager.ComsEventHandler(AttachedDetector_SearchDiscovery);
                DetectorHandler.SearchComplete += new ComsLibrary.Connection.ComsEventHandler(DetectorHandler_SearchComplete);
                DetectorHandler.ConnectionComplete += new ComsLibrary.Connection.ComsEventHandler(DetectorHandler_ConnectionComplete);
                // Results arrive through SearchDiscovery as devices are found and through
                // SearchComplete when the search ends.
                DetectorHandler.SearchStart();
                SearchRunning = true;
            }
            else
            {
                SearchRunning = null;

                // A background thread does not keep the process alive on exit, so the endless wait
                // in WaitForBluetoothDongle cannot block shutdown.
                Thread GetXbtThread = new Thread(WaitForBluetoothDongle);
                GetXbtThread.IsBackground = true;
                GetXbtThread.Start();
            }
        }

        /// <summary>
        /// Polls SetupBluetooth every 100 ms with no time limit, then restarts FindDetectors on the
        /// GUI thread; Invoke waits for it to finish.
        /// </summary>
        private void WaitForBluetoothDongle()
        {
            while (!DetectorHandler.SetupBluetooth())
            {
                Thread.Sleep(100);
            }

            GuiThread.Invoke(() =>
            {
                FindDetectors();
            });
        }

        /// <summary>
        /// Merges the detector's client list into the bound list by Address, updating names of
        /// known devices and adding new ones on the GUI thread, then removes bound entries that the
        /// detector no longer lists.
        /// </summary>
        private void AttachedDetector_SearchDiscovery(object sender, EventArgs e)
        {
            foreach (Client ModelClient in DetectorHandler.Clients)
            {
                bool Found = false;

                foreach (Client BluetoothDevice in BluetoothClientList)
                {
                    #region < Check if device exists in our Library >

                    if (BluetoothDevice.Address == ModelClient.Address)
                    {
                        if (BluetoothDevice.Name != ModelClient.Name)
                        {
                            BluetoothDevice.Name = ModelClient.Name;
                        }
                        Found = true;
                    }
                    #endregion
                }
                if (!Found)
                {
                    #region <new device from model is not in our library, add it to our library... >

                    GuiThread.Invoke(() =>
                    {
                        BluetoothClientList.Add(ModelClient);
                    });

                    #endregion
                }
            }

            // Walks backwards so RemoveAt does not shift entries not yet checked; with 3 entries,
            // i takes 3, 2 and 1 and checks indices 2, 1 and 0. The synchronous Invoke removes
            // index i - 1 before i changes.
            for (int i = BluetoothClientList.Count; i > 0; i--)
            {
                if (!DetectorHandler.Clients.Contains(BluetoothClientList[i - 1]))
                {
                    GuiThread.Invoke(() =>
                    {
                        BluetoothClientList.RemoveAt(i - 1);
                    });
                }
            }
        }

        private void DetectorHandler_SearchComplete(object sender, EventArgs e)
        {
            SearchRunning = false;
        }

        #endregion

        #region < Find Detector Command >

        /// <summary>
        /// The selected Client comes in as the command parameter. The connection runs on a worker,
        /// and its outcome is handled by DetectorHandler_ConnectionComplete through the detector's
        /// event, not by RunWorkerCompleted.
        /// </summary>
        private void ProcessConnectCommand(object param)
        {
            Client SelectedClient = param as Client;

            LivewireStateDescription = " Connecting ";
            LivewireStateAction = "This may take a few seconds...";
            LivewireState.Value = ApplicationState.LivewireModes.Busy;

            BackgroundWorker ConnectionWorker = new BackgroundWorker();
            ConnectionWorker.DoWork += delegate
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;

                // Only the first attempt per address is recorded, so later retries are measured
                // from that first try.
                if (!dictConnectionTry.ContainsKey(SelectedClient.Address))
                {
                    dictConnectionTry.Add(SelectedClient.Address, DateTime.Now);
                }
                DetectorHandler.Connect(SelectedClient);
            };

            ConnectionWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Decides whether the connected unit can be used, downloads its settings and shows the
        /// matching page; if not, it restarts the search. It is also called directly after a
        /// firmware upload.
        /// </summary>
        private void DetectorHandler_ConnectionComplete(object sender, EventArgs e)
        {
            bool ConnectedTo318 = false;

            if (DetectorHandler.Connected)
            {
                Detector.DeviceValidity UnitValidity = DetectorHandler.CheckDetectorDetails();

                if (UnitValidity == Detector.DeviceValidity.Valid)
                {
                    ConnectedTo318 = true;
                    dictConnectionTry.Remove(DetectorHandler.ConnectedClient.Address);
                }
                else if (UnitValidity == Detector.DeviceValidity.MissingFirmware)
                {
                    dictConnectionTry.Remove(DetectorHandler.ConnectedClient.Address);

                    GuiThread.Invoke(() =>
                    {
                        Alert RestoreFirmwareAlert = new Alert("Firmware Missing", "Please Re-Install Firmware.");
                        Mediator.Instance.SendMessage("MessageBox Window", RestoreFirmwareAlert);
                        if ((bool)Mediator.Instance.SendMessage("FirmwareUploader Window", DetectorHandler))
                        {
                            ConnectedTo318 = true;
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    });
                }
                else
                {
                    // An invalid reply soon after the first attempt is treated as a unit still
                    // powering up. Only once more than PowerupConnectionWaitTimeSec seconds have
                    // passed since that first attempt does the user get the factory-reset prompt,
                    // after which validity is checked again.
                    if (dictConnectionTry.ContainsKey(DetectorHandler.ConnectedClient.Address)
                        && DateTime.Now.Subtract(dictConnectionTry[DetectorHandler.ConnectedClient.Address]).TotalSeconds > Constants.PowerupConnectionWaitTimeSec)
                    {
                        ConnectedTo318 = PromptToRestoreFactoryDefaults("Detector is not responding as a valid 318 device. Try powering off, powering on, waiting 1-minute and trying again. ");

                        if (ConnectedTo318)
                        {
                            if (DetectorHandler.CheckDetectorDetails() != Detector.DeviceValidity.Valid)
                            {
                                Alert CorruptNotifier = new Alert("Please contact Northbeam", "Parameters restored to factory defaults, though unit failing validity check. Please contact Northbeam.");
                                Mediator.Instance.SendMessage("MessageBox Window", CorruptNotifier);
                                ConnectedTo318 = false;
                            }
                        }
                        else
                        {
                            Alert RestoreFailure = new Alert("Error", "Parameters could not be restored to factory defaults. Check you are connecting to the intended device or please contact Northbeam.");
                            Mediator.Instance.SendMessage("MessageBox Window", RestoreFailure);
                        }
                    }
                    else
                    {
                        Alert NotReadyAlert = new Alert("Error", "Detector is not responding as a valid 318 device. If you just powered the device, please wait 1-minute and try again. ");
                        Mediator.Instance.SendMessage("MessageBox Window", NotReadyAlert);
                    }
                }
            }

            if (ConnectedTo318)
            {
                LivewireStateDescription = " Downloading Settings ";
                LivewireStateAction = "This may take a few seconds...";
                // The Busy display is shown before the settings download starts.
                LivewireState.Value = ApplicationState.LivewireModes.Busy;
                Console.WriteLine("LivewireState:" + LivewireState.Value);

                try
                {
                    // Quiet mode is set before the full parameter download and Verbose mode is
                    // restored after it. Each failure step offers a factory reset instead of
                    // showing a partly loaded configuration.
                    if (DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet))
                    {
                        if (DetectorHandler.DownloadAllParameters())
                        {
                            DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
                            // The working copy is replaced only after a complete download, so
                            // CheckSettingsForChanges compares against fresh detector values.
                            SetInterfaceSettings(DetectorHandler.CurrentSettings.Clone());

                            if (DetectorHandler.ProductType != null)
                            {
                                LivewireState.Value = ApplicationState.LivewireModes.Config;
                                Console.WriteLine("LivewireState:" + LivewireState.Value);
                                if (DetectorHandler.ProductType == Detector.DetectorType.Full)
                                {
                                    CurrentView = viewsSetup["Full"];
                                    // Ranges are recomputed after the page is chosen, because
                                    // ProductType is only known after the download.
                                    UpdateControlRanges();
                                }
                                else
                                {
                                    CurrentView = viewsSetup["Lite"];
                                    UpdateControlRanges();
                                }

                                //Process launch arguments.
                                if (SettingsFilePathPassedAsArgument != string.Empty)
                                {
                                    // A settings file passed at launch is applied once, on the
                                    // first successful connection, and then forgotten.
                                    ProcessImportSettingsCommand(SettingsFilePathPassedAsArgument);
                                    SettingsFilePathPassedAsArgument = string.Empty;
                                }

                                // Heartbeats from the detector now refresh LastHeartBeatTime; the
                                // watchdog resumes when SuspendHeartBeatCheck is cleared below.
                                DetectorHandler.ConfigureSystemHeartBeat(true);
                                StatusBarInfoText = DetectorHandler.ConnectedClient.Name;
                                StatusBarSettingsText = GetStatusBarSettingsText();
                            }
                            else
                            {
                                PromptToRestoreFactoryDefaults("Failed to get detector model number. May be communication failure, or corrupt settings.");
                            }
                        }
                        else
                        {
                            PromptToRestoreFactoryDefaults("Failed to get detector configuration. May be communication failure, or corrupt settings.");
                        }
                    }
                    else
                    {
                        PromptToRestoreFactoryDefaults("Failed to get response when reading detector. May be communication failure, or corrupt settings.");
                    }
                }
                catch (FormatException Problem)
                {
                    #region < Download Settings ERROR >

                    // A FormatException while reading the detector ends the process whatever the
                    // user answers; after a successful reset the user is told to restart first.
                    if (!PromptToRestoreFactoryDefaults(Problem.Message))
                    {
                        Process.GetCurrentProcess().Kill();
                    }
                    else
                    {
                        Alert ResetAlert = new Alert("Restart Livewire", "Restored defaults - please restart Livewire.");
                        Mediator.Instance.SendMessage("MessageBox Window", ResetAlert);
                        Process.GetCurrentProcess().Kill();
                    }

                    #endregion
                }

                SuspendHeartBeatCheck = false;
            }
            else
            {
                #region < Not 318 - Reattempt >
                // The event may arrive on a comms thread, so the new search is started through the
                // GUI dispatcher unless this code is already on that thread.
                if (!GuiThread.CheckAccess())
                {
                    GuiThread.Invoke(() =>
                    {
                        FindDetectors();
                    });
                }
                else
                {
                    FindDetectors();
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns the radar channel of the detector's current settings as text, except for one
        /// firmware version string, for which it returns an empty string.
        /// </summary>
        private string GetStatusBarSettingsText()
        {
            string output = "";

            if (DetectorHandler.FirmwareVersion != "MI-151-1")
            {
                output = DetectorHandler.CurrentSettings.RadarChannelSelection.Value.ToString();
            }

            return output;
        }

        #endregion

        #region < Connection Verification >

        /// <summary>
        /// Every 10 seconds while not suspended, more than 30 seconds without a heartbeat or
        /// unformatted message turns the indicator red and shows one alert; suspending first keeps
        /// the alert from repeating until a heartbeat arrives.
        /// </summary>
        private void HeartbeatWatchDog_Tick(object sender, EventArgs e)
        {
            if (!SuspendHeartBeatCheck)
            {
                if (DateTime.Now.Subtract(LastHeartBeatTime).TotalSeconds > 30)
                {
                    SuspendHeartBeatCheck = true;
                    DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "Detector offline confirmed.");

                    GuiThread.Invoke(() =>
                    {
                        StatusBarInfoColor = new SolidColorBrush(Colors.Red);
                    });

                    Alert HeartBeatAlert = new Alert("Communication Failure", "The detector (" + DetectorHandler.ConnectedClient.Name + ") seems to be offline. Please check whether you are in the coverage range of the detector");
                    Mediator.Instance.SendMessage("MessageBox Window", HeartBeatAlert);
                }
            }
            else
            {
                // While suspended, the last-heard time is set 30 seconds ahead to give a grace
                // period. For example, a suspended tick at 12:00:00 sets it to 12:00:30; if no
                // heartbeat follows, the first alert can come only on a tick after 12:01:00.
                LastHeartBeatTime = DateTime.Now.AddSeconds(30);
            }
        }

        /// <summary>
        /// A heartbeat also clears the suspension, so the watchdog is re-armed after an alert or
        /// after any step that suspended it.
        /// </summary>
        private void DetectorHandler_HeartBeatPulseReceived()
        {
            LastHeartBeatTime = DateTime.Now;
            SuspendHeartBeatCheck = false;
            DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "Detector online confirmed.");

            GuiThread.Invoke(() =>
            {
                if (StatusBarInfoColor != new SolidColorBrush(Colors.Green))
                {
                    StatusBarInfoColor = new SolidColorBrush(Colors.Green);
                }
            });
        }

        private void DetectorHandler_UnformattedMessageReceived()
        {
            // Any unformatted message counts as a sign of life, but unlike a heartbeat it neither
            // clears the suspension nor restores the green indicator.
            LastHeartBeatTime = DateTime.Now;
        }

        #endregion

        #region < User Prompts >

        /// <summary>
        /// Asks the user on a modal Yes/No box that defaults to No. It returns true only when the
        /// user chooses Yes and RestoreDefaults succeeds; No shows a cannot-continue alert, and a
        /// FormatException during the reset ends the process.
        /// </summary>
        private bool PromptToRestoreFactoryDefaults(string question)
        {
            bool Result = false;
            try
            {
                if (MessageBox.Show(question + Environment.NewLine + "Restore factory defaults?", "Restore factory defaults?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Yes click.
                    if (DetectorHandler.RestoreDefaults())
                    {
                        Result = true;
                    }
                }
                else
                {
                    // No click.
                    Alert RestoreDefaultAlert = new Alert("Cannot Continue", "Cannot continue - the device may not be responding, not be compatible or need restoring to factory defaults.");
                    Mediator.Instance.SendMessage("MessageBox Window", RestoreDefaultAlert);
                }
            }
            catch (FormatException Problem)
            {
                Alert NoFactoryDefaults = new Alert("Cannot Continue", "Please contact Northbeam - an unresolvable error occurred while restoring factory defaults. " + Problem.Message);
                Mediator.Instance.SendMessage("MessageBox Window", NoFactoryDefaults);
                Process.GetCurrentProcess().Kill();
            }

            return Result;
        }

        #endregion

        /// <summary>
        /// Works on state changes only and counts rising edges. A count of 999 wraps to 0 on the
        /// next trigger, so the display never exceeds three digits.
        /// </summary>
        private void DetectorHandler_OptoStateChanged(object sender, EventArgs e)
        {
            if (FeedbackOutput1.OptoState != DetectorHandler.OptoState1)
            {
                FeedbackOutput1.OptoState = DetectorHandler.OptoState1;
                
                if (DetectorHandler.OptoState1)
                {
                    if (FeedbackOutput1.OptoCount < 999)
                    {
                        FeedbackOutput1.OptoCount += 1;
                    }
                    else
                    {
                        FeedbackOutput1.OptoCount = 0;
                    }
                }
            }

            if (FeedbackOutput2.OptoState != DetectorHandler.OptoState2)
            {
                FeedbackOutput2.OptoState = DetectorHandler.OptoState2;
                
                if (DetectorHandler.OptoState2)
                {
                    if (FeedbackOutput2.OptoCount < 999)
                    {
                        FeedbackOutput2.OptoCount += 1;
                    }
                    else
                    {
                        FeedbackOutput2.OptoCount = 0;
                    }
                }
            }

            #region <Play or Stop Sounder>

            // With both speakers enabled, either opto sounds the beep; with one enabled, only that
            // opto's state matters; with neither enabled, the beep is stopped.
            if (!SpeakerDisabledOpto1 && !SpeakerDisabledOpto2)
            {
                if (DetectorHandler.OptoState1 || DetectorHandler.OptoState2)
                {
                    SpeakerBeep.Play();
                }
                else
                {
                    SpeakerBeep.Stop();
                }
            }
            else
            {
                if (!SpeakerDisabledOpto1)
                {
                    if (DetectorHandler.OptoState1)
                    {
                        SpeakerBeep.Play();
                    }
                    else
                    {
                        SpeakerBeep.Stop();
                    }
                }
                else
                {
                    if (!SpeakerDisabledOpto2)
                    {
                        if (DetectorHandler.OptoState2)
                        {
                            SpeakerBeep.Play();
                        }
                        else
                        {
                            SpeakerBeep.Stop();
                        }
                    }
                    else
                    {
                        SpeakerBeep.Stop();
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// The sender is the Target itself. The handler logs it, maps its range to a display bin
        /// and its power to a 10 to 100 strength, then checks it against each output, stamping that
        /// output's speed and reset time when it qualifies.
        /// </summary>
        private void DetectorHandler_TargetMessageReceived(object sender, EventArgs e)
        {
            // Module for calculating the DetectorBinConversion
            int Bin = 0;
            int TargetStrengthPercentage = 0;
            int Sensitivity = 0;

            #region < Log Target Settings >

            Target NewTarget = sender as Target;

            string output = string.Format("{0}{1}", "TargetMessageReceived In Values--> ", Environment.NewLine);
            output += (string.Format("{0}{1}", "Dir:", NewTarget.Direction.Value.ToString() + Environment.NewLine));
            output += (string.Format("{0}{1}", "Speed:", (NewTarget.Speed + NewTarget.SpeedUnit.Text + Environment.NewLine)));
            output += (string.Format("{0}{1}", "Power:", NewTarget.Power.ToString() + Environment.NewLine));
            output += (string.Format("{0}{1}", "Range:", NewTarget.RangeInMetres + "m" + Environment.NewLine));
            output += (string.Format("{0}{1}", "Time:", NewTarget.Timestamp.ToString("HH:mm:ss")));

            DebugLog.CommsWriteLine(DebugLog.MessageType.INFO, output);
            #endregion

            #region <Extract Range and Power>

            if (DetectorHandler.ProductType == Detector.DetectorType.Full)
            {
                // Bin is the range divided by the metres per bin, rounded down. For example, if a
                // bin were 2 m wide, a 7.5 m target would land in bin 3, and anything under one
                // bin width gives 0, which DisplayTarget ignores.
                Bin = (int)Math.Floor(NewTarget.RangeInMetres / Constants.FullMetresPerBin);
            }
            else
            {
                Bin = (int)Math.Floor(NewTarget.RangeInMetres / Constants.LiteMetresPerBin);
            }

            TargetStrengthPercentage = DecibelToPercentage(NewTarget.Power);

            // Divide by ten, since there are buckets of 10%
            // e.g. 100 - 90%, 90 - 80% etc
            //
            // From the above 100/10 represents top sensitivity
            //                 90/10 represents 2nd highest sensitivity etc
            Sensitivity = (TargetStrengthPercentage / 10);
            #endregion

            #region <Update Bin Array for Display : Visual Feedback for Targets: Outputs 1 & 2 >

            DisplayTarget(Bin, TargetStrengthPercentage);
            #endregion

            #region <Speed & Opto Outputs >

            if (DoesTargetMeetRequirements(NewTarget, Sensitivity, InterfaceSettings.Output1))
            {
                // The UTC timestamp keeps this output's speed on display until
                // resetSpeedoSpeed_Tick finds it older than ResetSpeedDecayTimeMSec.
                ResetSpeedOnOpto1 = DateTime.UtcNow;
                FeedbackOutput1.Speed = NewTarget.Speed;
                DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "TargetMessageReceived are in-detect on Zone1.");
            }

            if (DoesTargetMeetRequirements(NewTarget, Sensitivity, InterfaceSettings.Output2))
            {
                ResetSpeedOnOpto2 = DateTime.UtcNow;
                FeedbackOutput2.Speed = NewTarget.Speed;
                DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "TargetMessageReceived are in-detect on Zone2.");
            }
            #endregion

            #region <Log Output Values>
            // <Output Values>
            DebugLog.CommsWriteLine(DebugLog.MessageType.INFO,
                                    (string.Format("{0}{1}", "TargetMessageReceived Out Values--> ", Environment.NewLine)) +
                                        (string.Format("{0}{1}", "Bin:", (Bin + Environment.NewLine))) +
                                        (string.Format("{0}{1}", "Strength:", (TargetStrengthPercentage + Environment.NewLine))) +
                                        (string.Format("{0}{1}", "Sensitivity:", (Sensitivity + Environment.NewLine))) +
                                            (string.Format("{0}{1}", "Speed1:", (FeedbackOutput1.Speed + NewTarget.SpeedUnit.Text + Environment.NewLine))) +
                                            (string.Format("{0}{1}", "Speed2:", (FeedbackOutput2.Speed + NewTarget.SpeedUnit.Text)))
                                    );
            #endregion

            // Ensures the speed reset timer is running after each target.
            resetSpeedoSpeed.Start();
        }

        /// <summary>
        /// Returns true only when the target lies inside the output's zone, its power falls between
        /// the two sensitivity thresholds and its direction matches, unless the output accepts both
        /// directions. A failed power or direction test inside the zone also raises that output's
        /// warning flag.
        /// </summary>
        private bool DoesTargetMeetRequirements(Target NewTarget, int TargetStrength, DetectorSettingsOpto Requirements)
        {
            #region <Convert Sensitivity to Percentages>

            bool MeetsRequirements = true;
            // The sensitivity settings are 1-based indices into SensitivityPercentiles, where
            // index 0 is the threshold DecibelToPercentage treats as 100%. SensitivityMin gives
            // the upper power bound and SensitivityMax the lower one, so a setting of 10 reads
            // index 9.
            double MaxRange = DetectorHandler.SensitivityPercentiles[Requirements.SensitivityMin - 1];  //max range higher numbers more sensitive Weakest
            double MinRange = DetectorHandler.SensitivityPercentiles[Requirements.SensitivityMax - 1];  //min range Highest 

            #endregion

            #region <Check Target Strength, SpeedThreshold, Direction & Zone bounds >

            // Checking a target falls within the range of the optos sensitivities
            // Sensitivity Percentiles
            // 100   (MinRange)   
            //  90
            //  80
            //  70
            //  60
            //  50
            //  40
            //  30
            //  20
            //  10   (MaxRange)

            if (NewTarget.RangeInMetres >= Requirements.ZoneEnd && NewTarget.RangeInMetres <= Requirements.ZoneStart)
            {
                // Power must lie between MinRange and MaxRange inclusive; a target stronger than
                // the upper bound fails just like a weaker one.
                if ((NewTarget.Power > MaxRange || NewTarget.Power < MinRange))
                {
                    MeetsRequirements = false;
                    if (Requirements.OptoNumber == 1)
                    {
                        // The new target's details do not match the user required details.
                        UnderPoweredTargetInZone1 = true;
                    }
                    else if (Requirements.OptoNumber == 2)
                    {
                        UnderPoweredTargetInZone2 = true;
                    }

                    DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "DoesTargetMeetRequirements: False and the captured values are " +
                                                                                    "PowerMax:" + MaxRange +
                                                                                    ", PowerMin" + MinRange +
                                                                                    " and TargetPower" + NewTarget.Power);
                }
                if (Requirements.Direction.Value != Direction.Directions.Bidirectional && NewTarget.Direction.Value != Requirements.Direction.Value)
                {
                    MeetsRequirements = false;
                    if (Requirements.OptoNumber == 1)
                    {
                        // The new target's details do not match the user required details.
                        WrongDirectionTargetInZone1 = true;
                    }
                    else if (Requirements.OptoNumber == 2)
                    {
                        WrongDirectionTargetInZone2 = true;
                    }
                }
            }
            else
            {
                MeetsRequirements = false;
            }

            #endregion

            return MeetsRequirements;
        }

        #region < Command Actions >

        /// <summary>
        /// Uploads every group of settings on a worker after switching the detector to Quiet mode.
        /// The individual upload results are not checked, and the detector returns to Verbose mode
        /// and the UI to Config either way.
        /// </summary>
        private void SaveAllSettings()
        {
            BackgroundWorker CommandSaveToDetector = new BackgroundWorker();
            CommandSaveToDetector.DoWork += delegate
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;

                LivewireStateDescription = " Storing Configuration ";
                LivewireStateAction = "This may take a few seconds...";
                LivewireState.Value = ApplicationState.LivewireModes.Busy;
                if (DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet))
                {
                    // If Quiet mode cannot be set, none of these uploads run, but the completed
                    // handler still returns to Config mode.
                    DetectorHandler.UploadNotesParameter(InterfaceSettings.Notes);
                    DetectorHandler.UploadAngleParameter(InterfaceSettings.MountingAngle);
                    DetectorHandler.UploadDirectionParameter(InterfaceSettings.DirectionFilter);
                    DetectorHandler.UploadSpeedUnitParameter(InterfaceSettings.SpeedUnit);
                    DetectorHandler.UploadFrontLedParameter(InterfaceSettings.FrontLED);
                    DetectorHandler.UploadOutputParameters(InterfaceSettings);
                }
            };

            CommandSaveToDetector.RunWorkerCompleted += delegate
            {
                // Comparing the current thread's dispatcher with the captured GUI dispatcher tells
                // whether this code already runs on the UI thread; if not, the work is marshalled
                // there.
                if (Dispatcher.CurrentDispatcher == GuiThread)
                {
                    DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
                    LivewireState.Value = ApplicationState.LivewireModes.Config;
                    CheckSettingsForChanges();
                }
                else
                {
                    GuiThread.Invoke(() =>
                    {
                        DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
                        LivewireState.Value = ApplicationState.LivewireModes.Config;
                        CheckSettingsForChanges();
                    });
                }
            };

            CommandSaveToDetector.RunWorkerAsync();
        }

        /// <summary>
        /// Uploads only the output settings. The worker passes a bool through e.Result, and the
        /// completed handler either restores Verbose mode and rechecks changes, or shows Connection
        /// Lost in Config mode with an alert.
        /// </summary>
        private void SaveOutputSettings()
        {
            BackgroundWorker CommandSaveToDetector = new BackgroundWorker();

            CommandSaveToDetector.DoWork += delegate(Object sender, DoWorkEventArgs e)
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;

                LivewireStateDescription = " Storing Configuration ";
                LivewireStateAction = "This may take a few seconds...";
                LivewireState.Value = ApplicationState.LivewireModes.Busy;

                if (DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet))
                {
                    e.Result = DetectorHandler.UploadOutputParameters(InterfaceSettings);
                }
                else
                {
                    e.Result = false;
                }
            };

            CommandSaveToDetector.RunWorkerCompleted += delegate(Object sender, RunWorkerCompletedEventArgs e)
            {
                // e.Result is always a bool here because both branches of the worker assign one.
                if ((bool)e.Result)
                {
                    // Success
                    DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
                    LivewireState.Value = ApplicationState.LivewireModes.Config;
                    CheckSettingsForChanges();
                }
                else
                {
                    // Failure
                    LivewireStateDescription = "Connection Lost";
                    LivewireState.Value = ApplicationState.LivewireModes.Config;
                    DebugLog.GeneralWriteLine(DebugLog.MessageType.ERROR, "Could not get a response from the detector and possibly lost the connection.");

                    Alert CommunicationAlert = new Alert("Communication Failure", "Could not get a response from the detector.");
                    Mediator.Instance.SendMessage("MessageBox Window", CommunicationAlert);
                }

            };

            CommandSaveToDetector.RunWorkerAsync();
        }

        #endregion

        #region < Direction Filter >

        /// <summary>
        /// Runs synchronously on the calling thread. The upload happens only if Quiet mode is
        /// accepted, a failure puts the detector's value back in the UI, and Verbose mode is
        /// restored after the attempt.
        /// </summary>
        private void ProcessDirectionFilterCommand(object param)
        {
            if (DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet))
            {
                if (!DetectorHandler.UploadDirectionParameter(InterfaceSettings.DirectionFilter))
                {
                    Alert DirectionNotSet = new Alert("Communication Failure", "Could not set detector direction filter.");
                    Mediator.Instance.SendMessage("MessageBox Window", DirectionNotSet);
                    InterfaceSettings.DirectionFilter = DetectorHandler.CurrentSettings.DirectionFilter;
                }
                DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
            }
        }

        #endregion

        #region < Speed Unit >

        /// <summary>
        /// Acts only when the unit really changes. The same new SpeedUnits object goes into both
        /// the detector's CurrentSettings and the working copy, output parameters are read again in
        /// that unit, and the thresholds in the working copy are converted.
        /// </summary>
        private void UpdateInterfaceSpeedUnitsTo(SpeedUnits required)
        {
            if (required.Value == SpeedUnits.Options.kph)
            {
                if (InterfaceSettings.SpeedUnit.Value == SpeedUnits.Options.mph)
                {
                    DetectorHandler.CurrentSettings.SpeedUnit = InterfaceSettings.SpeedUnit = new SpeedUnits(SpeedUnits.Options.kph);
                    // Output 2 is read again only if output 1's read succeeds.
                    if (DetectorHandler.DownloadOptoParameters(1, DetectorHandler.CurrentSettings.SpeedUnit))
                    {
                        DetectorHandler.DownloadOptoParameters(2, DetectorHandler.CurrentSettings.SpeedUnit);
                    }
                    // Only the working copy's LST and HST are converted here; the detector's copy
                    // was just read in the new unit.
                    InterfaceSettings.Output1.LST = SpeedConverter.ConvertToKph(InterfaceSettings.Output1.LST);
                    InterfaceSettings.Output1.HST = SpeedConverter.ConvertToKph(InterfaceSettings.Output1.HST);
                    InterfaceSettings.Output2.LST = SpeedConverter.ConvertToKph(InterfaceSettings.Output2.LST);
                    InterfaceSettings.Output2.HST = SpeedConverter.ConvertToKph(InterfaceSettings.Output2.HST);
                    UpdateControlRanges();
                }
            }
            else
            {
                if (InterfaceSettings.SpeedUnit.Value == SpeedUnits.Options.kph)
                {
                    DetectorHandler.CurrentSettings.SpeedUnit = InterfaceSettings.SpeedUnit = new SpeedUnits(SpeedUnits.Options.mph);
                    if (DetectorHandler.DownloadOptoParameters(1, DetectorHandler.CurrentSettings.SpeedUnit))
                    {
                        DetectorHandler.DownloadOptoParameters(2, DetectorHandler.CurrentSettings.SpeedUnit);
                    }
                    InterfaceSettings.Output1.LST = SpeedConverter.ConvertToMph(InterfaceSettings.Output1.LST);
                    InterfaceSettings.Output1.HST = SpeedConverter.ConvertToMph(InterfaceSettings.Output1.HST);
                    InterfaceSettings.Output2.LST = SpeedConverter.ConvertToMph(InterfaceSettings.Output2.LST);
                    InterfaceSettings.Output2.HST = SpeedConverter.ConvertToMph(InterfaceSettings.Output2.HST);
                    UpdateControlRanges();
                }
            }
        }

        #endregion

        #region < Bluetooth Name >

        /// <summary>
        /// Reads the name on a worker and splits it at hyphens. A name of exactly three parts such
        /// as "xx-yy-zz" becomes prefix "xx-yy-" and suffix "zz", leaving 24 - 6 = 18 characters
        /// for the suffix.
        /// </summary>
        private void BluetoothNameEdit()
        {
            LivewireStateDescription = " Querying Bluetooth Name ";
            LivewireStateAction = "This may take a few seconds...";
            LivewireState.Value = ApplicationState.LivewireModes.Busy;

            BackgroundWorker CommandBluetoothNameEdit = new BackgroundWorker();
            CommandBluetoothNameEdit.DoWork += delegate(Object sender, DoWorkEventArgs e)
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;

                DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet);

                string Output;

                e.Result = DetectorHandler.GetBluetoothName(out Output);

                string[] name = Output.Split('-');

                if (name.Length == 3)
                {
                    BluetoothNamePrefix = name[0] + "-" + name[1] + "-";
                    BluetoothNameSuffix = name[2];

                    // A prefix longer than 18 characters would leave fewer than 6 editable
                    // characters, so in that case the whole name becomes the editable suffix with
                    // the full 24.
                    if (BluetoothNamePrefix.Length <= 18)
                    {
                        BluetoothNameLength = 24 - BluetoothNamePrefix.Length;
                    }
                    else
                    {
                        BluetoothNamePrefix = "";
                        BluetoothNameSuffix = Output;
                        BluetoothNameLength = 24;
                    }
                }
                else
                {
                    BluetoothNamePrefix = "";
                    BluetoothNameSuffix = Output;
                    BluetoothNameLength = 24;
                }
            };

            CommandBluetoothNameEdit.RunWorkerCompleted += delegate(Object sender, RunWorkerCompletedEventArgs e)
            {
                // On failure the UI returns to Config mode with an alert; on success it opens the
                // name editor. The detector goes back to Verbose mode either way.
                if (!(bool)e.Result)
                {
                    Alert NotReadyAlert = new Alert("Communication Failure", "Could not read detector Bluetooth name.");
                    Mediator.Instance.SendMessage("MessageBox Window", NotReadyAlert);
                    LivewireState.Value = ApplicationState.LivewireModes.Config;
                }
                else
                {
                    LivewireState.Value = ApplicationState.LivewireModes.BluetoothName;
                }
                DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
            };

            CommandBluetoothNameEdit.RunWorkerAsync();
        }

        /// <summary>
        /// Sends prefix and suffix joined. On failure the UI stays in the name editor so the user
        /// can try again, and Verbose mode is restored either way.
        /// </summary>
        private void BluetoothNameSave()
        {
            LivewireStateDescription = " Setting Bluetooth Name ";
            LivewireStateAction = "This may take a few seconds...";
            LivewireState.Value = ApplicationState.LivewireModes.Busy;

            BackgroundWorker CommandBluetoothNameSave = new BackgroundWorker();
            CommandBluetoothNameSave.DoWork += delegate(Object sender, DoWorkEventArgs e)
            {
                Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;

                DetectorHandler.SetOutputMode(Detector.DetectorModes.Quiet);

                e.Result = DetectorHandler.SetBluetoothName(BluetoothNamePrefix + BluetoothNameSuffix);
            };

            CommandBluetoothNameSave.RunWorkerCompleted += delegate(Object sender, RunWorkerCompletedEventArgs e)
            {
                if ((bool)e.Result)
                {
                    LivewireState.Value = ApplicationState.LivewireModes.Config;
                }
                else
                {
                    Alert BluetoothNameNotSetAlert = new Alert("Communication Failure", "Could not set detector Bluetooth name.");
                    Mediator.Instance.SendMessage("MessageBox Window", BluetoothNameNotSetAlert);
                    LivewireState.Value = ApplicationState.LivewireModes.BluetoothName;
                }

                DetectorHandler.SetOutputMode(Detector.DetectorModes.Verbose);
            };

            CommandBluetoothNameSave.RunWorkerAsync();
        }

        #endregion

        #region < Authentication >

        /// <summary>
        /// The parameter must be a KeyValuePair of a feature name and a grant result, and the UI
        /// returns to Config mode before it is handled. Only "Terminal" is handled: the grant is
        /// stored for this run and the terminal opens at once when access was granted.
        /// </summary>
        private void ProcessAuthenticatedCommand(object param)
        {
            KeyValuePair<string, bool> AuthResult = (KeyValuePair<string, bool>)param;

            LivewireState.Value = ApplicationState.LivewireModes.Config;

            switch (AuthResult.Key)
            {
                case ("Terminal"):

                    Application.Current.Properties["AccessGranted_Terminal"] = AuthResult.Value;
                    if ((Boolean)Application.Current.Properties["AccessGranted_Terminal"])
                    {
                        OpenWindowTerminal();
                    }

                    break;
            }
        }

        #endregion

        #region < Open Other Windows >

        /// <summary>
        /// The watchdog is suspended only for the duration of the SendMessage call and resumes as
        /// soon as it returns.
        /// </summary>
        private void OpenWindowTerminal()
        {
            SuspendHeartBeatCheck = true;
            Mediator.Instance.SendMessage("Terminal Window", DetectorHandler);
            SuspendHeartBeatCheck = false;
        }
        #endregion

        #endregion

        #region < Target Handler >

        /// <summary>
        /// Maps a power reading onto 10% steps by testing the percentile thresholds from index 0
        /// down. For example, a value below the index 2 threshold but at or above index 3 gives 70,
        /// and anything below index 8 gives 10, so the result is never under 10.
        /// </summary>
        private int DecibelToPercentage(double SignaldB)
        {
            int Percent;

            if (SignaldB >= DetectorHandler.SensitivityPercentiles[0])
            {
                Percent = 100;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[1])
            {
                Percent = 90;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[2])
            {
                Percent = 80;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[3])
            {
                Percent = 70;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[4])
            {
                Percent = 60;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[5])
            {
                Percent = 50;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[6])
            {
                Percent = 40;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[7])
            {
                Percent = 30;
            }
            else if (SignaldB >= DetectorHandler.SensitivityPercentiles[8])
            {
                Percent = 20;
            }
            else
            {
                Percent = 10;
            }

            return Percent;
        }

        /// <summary>
        /// Bin numbers outside 1 to 25, such as 0 for very near targets, are ignored. The bin's
        /// strength is written on the GUI thread, and any error is logged and shown in a message
        /// box.
        /// </summary>
        private void DisplayTarget(int BinNumber, int TargetStrengthPercentage)
        {
            try
            {
                if (BinNumber > 0 && BinNumber <= 25)
                {
                    // Single expects exactly one bin with this number, which
                    // InitialiseFeedbackBinStates ensures by numbering its bins 1 to 25 once each.
                    var CurrentBin = (from b in _feedbackBinStates where b.BinNumber == BinNumber select b).Single();

                    if (GuiThread.CheckAccess())
                    {
                        CurrentBin.StrengthPercentage = TargetStrengthPercentage;
                    }
                    else
                    {
                        GuiThread.Invoke(() =>
                        {
                            CurrentBin.StrengthPercentage = TargetStrengthPercentage;
                        });
                    }
                }
            }
            catch (Exception Error)
            {
                DebugLog.GeneralWriteLine(DebugLog.MessageType.ERROR, Error.Message);                
                MessageBox.Show(Error.Message);
            }
        }

        #endregion

        #region < Fade Speed display >

        /// <summary>
        /// Each tick zeroes any output speed not refreshed by a qualifying target within the last
        /// 250 ms. For example, a speed stamped 300 ms before a tick is cleared, while one stamped
        /// 100 ms before stays until the next tick.
        /// </summary>
        private void resetSpeedoSpeed_Tick(object sender, EventArgs e)
        {
            if (DateTime.UtcNow.Subtract(ResetSpeedOnOpto1) >= TimeSpan.FromMilliseconds(ResetSpeedDecayTimeMSec))
            {
                FeedbackOutput1.Speed = 0;
            }

            if (DateTime.UtcNow.Subtract(ResetSpeedOnOpto2) >= TimeSpan.FromMilliseconds(ResetSpeedDecayTimeMSec))
            {
                FeedbackOutput2.Speed = 0;
            }
        }

        #endregion

        #endregion
    }
}
