/*
 * Shows a panel of detector commands and turns each click or selection into a string token, which
 * it sends through SettingsChangedCommand for the owner to execute. The panel never changes its
 * own state properties. The owner sets SpeedUnit, FrontLed, RadarChannelSelection and
 * CurrentFirmwareVersion from outside, and each change callback relabels, reselects or enables the
 * cached controls. Those controls are cached in their Loaded handlers, so every callback waits
 * until the control is loaded. The user control and its inner popup window keep their visibility
 * in step: closing the popup hides the control, and showing the control again reopens the popup.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Livewire318.CustomTypes;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupCommands.xaml
    /// </summary>
    public partial class PopupCommands : UserControl
    {
        /// <summary>
        /// Defaults to kph; the speed button reads this value to choose which change request it
        /// sends.
        /// </summary>
        public static DependencyProperty SpeedUnitProperty = DependencyProperty.Register("SpeedUnit", typeof(SpeedUnits), typeof(PopupCommands), new PropertyMetadata(new SpeedUnits(SpeedUnits.Options.kph), OnSpeedUnitChanged));
        public SpeedUnits SpeedUnit
        {
            get { return (SpeedUnits)GetValue(SpeedUnitProperty); }
            set { SetValue(SpeedUnitProperty, value); }
        }

        /// <summary>
        /// Defaults to Off; the change callback maps Off, On and Detect to combo box items 0, 1 and
        /// 2.
        /// </summary>
        public static DependencyProperty FrontLedProperty = DependencyProperty.Register("FrontLed", typeof(LEDState), typeof(PopupCommands), new PropertyMetadata(new LEDState(LEDState.LEDStates.Off), OnFrontLedChanged));
        public LEDState FrontLed
        {
            get { return (LEDState)GetValue(FrontLedProperty); }
            set { SetValue(FrontLedProperty, value); }
        }

        /// <summary>
        /// Defaults to Channel1; the channel button always requests the other of the two channels.
        /// </summary>
        public static DependencyProperty RadarChannelSelectionProperty = DependencyProperty.Register("RadarChannelSelection", typeof(RadarChannel), typeof(PopupCommands), new PropertyMetadata(new RadarChannel(RadarChannel.RadarChannels.Channel1), OnRadarChannelSelectionChanged));
        public RadarChannel RadarChannelSelection
        {
            get { return (RadarChannel)GetValue(RadarChannelSelectionProperty); }
            set { SetValue(RadarChannelSelectionProperty, value); }
        }

        /// <summary>
        /// The change callback compares this string against one fixed version value to enable or
        /// disable the channel and firmware buttons.
        /// </summary>
        public static DependencyProperty CurrentFirmwareVersionProperty = DependencyProperty.Register("CurrentFirmwareVersion", typeof(string), typeof(PopupCommands), new PropertyMetadata("MI-151-X", OnCurrentFirmwareVersionChanged));
        public string CurrentFirmwareVersion
        {
            get { return GetValue(CurrentFirmwareVersionProperty).ToString(); }
            set { SetValue(CurrentFirmwareVersionProperty, value); }
        }

        /// <summary>
        /// Set by the Loaded handlers below and null until those events fire, so the change
        /// callbacks only touch them once the control is loaded.
        /// </summary>
        private Button buttonSpeedUnits;
        private ComboBox comboBoxFrontLed;
        private Button buttonRadarChannelSelection;
        private Button buttonFirmwareUpload;

        public PopupCommands()
        {
            InitializeComponent();
        }

        private void ButtonSpeedUnit_Loaded(object sender, RoutedEventArgs e)
        {
            buttonSpeedUnits = (Button)sender;
        }

        private void ComboBoxFrontLed_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxFrontLed = (ComboBox)sender;
        }

        private void ButtonRadarChannelSelection_Loaded(object sender, RoutedEventArgs e)
        {
            buttonRadarChannelSelection = (Button)sender;
        }

        private void ButtonFirmwareUpload_Loaded(object sender, RoutedEventArgs e)
        {
            buttonFirmwareUpload = (Button)sender;
        }

        #region on dependency property have changed
        private static void OnSpeedUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupCommands control = (PopupCommands)d;

            // A change made before loading updates nothing here, and the label keeps its XAML text
            // until the next change after loading.
            if (control.IsLoaded)
            {
                if (control.SpeedUnit.Value == SpeedUnits.Options.kph)
                {
                    control.buttonSpeedUnits.Content = "Change to mph";
                }
                else
                {
                    control.buttonSpeedUnits.Content = "Change to km/h";
                }
            }
        }

        private static void OnFrontLedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupCommands control = (PopupCommands)d;

            if (control.IsLoaded)
            {
                // Setting SelectedIndex raises ComboBoxFrontLed_SelectionChanged whenever the
                // index actually changes, so the matching FrontLed token is also sent through the
                // command. For example, setting FrontLed to Detect while item 0 is selected moves
                // the selection to index 2 and sends FrontLedDetect.
                switch (control.FrontLed.Value)
                {
                    case LEDState.LEDStates.Off:
                        control.comboBoxFrontLed.SelectedIndex = 0;
                        break;

                    case LEDState.LEDStates.On:
                        control.comboBoxFrontLed.SelectedIndex = 1;
                        break;

                    case LEDState.LEDStates.Detect:
                        control.comboBoxFrontLed.SelectedIndex = 2;
                        break;
                }
            }
        }

        private static void OnRadarChannelSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupCommands control = (PopupCommands)d;

            if (control.IsLoaded)
            {
                switch (control.RadarChannelSelection.Value)
                {
                    case RadarChannel.RadarChannels.Channel1:
                        control.buttonRadarChannelSelection.Content = "Change to Channel 2";
                        break;

                    case RadarChannel.RadarChannels.Channel2:
                        control.buttonRadarChannelSelection.Content = "Change to Channel 1";
                        break;
                }
            }
        }

        private static void OnCurrentFirmwareVersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupCommands control = (PopupCommands)d;

            if (control.IsLoaded)
            {
                // This is an exact, case-sensitive match: only this one version disables both
                // buttons, and any other value, including the default, enables them.
                if (control.CurrentFirmwareVersion == "MI-151-1")
                {
                    control.buttonRadarChannelSelection.IsEnabled = false;
                    control.buttonFirmwareUpload.IsEnabled = false;
                }
                else
                {
                    control.buttonRadarChannelSelection.IsEnabled = true;
                    control.buttonFirmwareUpload.IsEnabled = true;
                }
            }
        }
        #endregion

        #region UI Event Handlers
        private void CommandsPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the show direction is handled here; hiding is driven by the inner popup below.
            if (IsVisible)
            {
                this.popupCommands.Visibility = Visibility.Visible;
            }
        }

        private void popupCommands_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closing the inner popup hides this whole control, so making the control visible
            // again reopens the popup through CommandsPopup_IsVisibleChanged.
            if (!this.popupCommands.IsVisible)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        private void CommandsPopup_OnClickedButtonClose(object sender, RoutedEventArgs e)
        {
            // The closing token is sent first and the popup then closes; with no command bound,
            // the popup still closes.
            if (SettingsChangedCommand != null)
            {
                SettingsChangedCommand.Execute("PopupCommandClosing");
            }

            this.popupCommands.CloseWindow();
        }
        #endregion

        #region On Command Button Clicks
        private void buttonSpeedUnit_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsChangedCommand != null)
            {
                // Requests the opposite of the current unit and leaves SpeedUnit unchanged, so the
                // label only flips when the owner sets SpeedUnit. For example, kph sends
                // SpeedUnitChangeToMph.
                if (this.SpeedUnit.Value == SpeedUnits.Options.kph)
                {
                    SettingsChangedCommand.Execute("SpeedUnitChangeToMph");
                }
                else
                {
                    SettingsChangedCommand.Execute("SpeedUnitChangeToKph");
                }
            }
        }

        private void ComboBoxFrontLed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox control = (ComboBox)sender;

            if (SettingsChangedCommand != null)
            {
                // Index -1 (no selection) matches no case, so nothing is sent.
                switch (control.SelectedIndex)
                {
                    case 0:
                        SettingsChangedCommand.Execute("FrontLedOff");
                        break;

                    case 1:
                        SettingsChangedCommand.Execute("FrontLedOn");
                        break;

                    case 2:
                        SettingsChangedCommand.Execute("FrontLedDetect");
                        break;
                }
            }
        }


        /// <summary>
        /// Reboot, Bluetooth name, factory defaults and firmware upload each send a fixed token
        /// with no state check. OnCurrentFirmwareVersionChanged may disable the firmware button.
        /// </summary>
        private void ButtonReboot_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsChangedCommand != null)
            {
                SettingsChangedCommand.Execute("RebootDetector");
            }
        }
        private void ButtonChannel_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsChangedCommand != null)
            {
                // Requests the channel that is not current; RadarChannelSelection only changes
                // from outside, and that change then relabels the button.
                switch (this.RadarChannelSelection.Value)
                {
                    case RadarChannel.RadarChannels.Channel1:
                        SettingsChangedCommand.Execute("RadarChannel2");
                        break;

                    case RadarChannel.RadarChannels.Channel2:
                        SettingsChangedCommand.Execute("RadarChannel1");
                        break;
                }
            }
        }

        private void ButtonBluetoothName_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsChangedCommand != null)
            {
                SettingsChangedCommand.Execute("BluetoothNameEdit");
            }
        }

        private void ButtonFactoryDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsChangedCommand != null)
            {
                SettingsChangedCommand.Execute("FactoryDefaults");
            }
        }

        private void ButtonUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsChangedCommand != null)
            {
                SettingsChangedCommand.Execute("UploadFirmware");
            }
        }
        #endregion

        #region Command Handling for Communication between main window and this control
        /// <summary>
        /// Receives every token this panel produces as the Execute parameter; while it is null,
        /// clicks and selections send nothing.
        /// </summary>
        public static readonly DependencyProperty SettingsChangedCommandProperty =
            DependencyProperty.Register("SettingsChangedCommand", typeof(ICommand), typeof(PopupCommands), new UIPropertyMetadata(null));

        public ICommand SettingsChangedCommand
        {
            get { return (ICommand)GetValue(SettingsChangedCommandProperty); }
            set { SetValue(SettingsChangedCommandProperty, value); }
        }
        #endregion
    }
}
