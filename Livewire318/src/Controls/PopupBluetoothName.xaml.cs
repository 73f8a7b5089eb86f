/*
 * Popup that edits a wireless name made of a fixed prefix and an editable suffix. Showing the
 * control copies Prefix and Suffix into the text elements and opens the inner popup window. Save
 * writes the edited text back to Suffix, runs SettingsChangedCommand, and closes the popup. When
 * the inner popup is hidden the control collapses itself, so the next show raises the visibility
 * change again.
 */
using Livewire318;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupBluetoothName.xaml
    /// </summary>
    public partial class PopupBluetoothName : UserControl
    {
        #region Private fields

        /// <summary>
        /// Captured in the Loaded handlers; null until the template parts have loaded.
        /// </summary>
        private TextBox textBoxSuffix;
        private TextBlock textBlockPrefix;

        #endregion

        #region Public properties

        public static DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix", typeof(string), typeof(PopupBluetoothName), new PropertyMetadata(string.Empty, OnPrefixChanged));
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        public static DependencyProperty SuffixProperty = DependencyProperty.Register("Suffix", typeof(string), typeof(PopupBluetoothName), new PropertyMetadata(string.Empty, OnSuffixChanged));
        public string Suffix
        {
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }

        /// <summary>
        /// Limit on the suffix only; the prefix is not counted. Defaults to 13 characters.
        /// </summary>
        public static DependencyProperty MaximumLengthProperty = DependencyProperty.Register("MaximumLength", typeof(int), typeof(PopupBluetoothName), new PropertyMetadata(13, OnMaximumLengthChanged));
        public int MaximumLength
        {
            get { return (int)GetValue(MaximumLengthProperty); }
            set { SetValue(MaximumLengthProperty, value); }
        }

        /// <summary>
        /// Optional command; Save skips it when it is null.
        /// </summary>
        public static readonly DependencyProperty SettingsChangedCommandProperty =
            DependencyProperty.Register("SettingsChangedCommand", typeof(ICommand), typeof(PopupBluetoothName),
            new UIPropertyMetadata(null));

        public ICommand SettingsChangedCommand
        {
            set { SetValue(SettingsChangedCommandProperty, value); }
            get { return (ICommand)GetValue(SettingsChangedCommandProperty); }
        }

        #endregion

        #region Constructor

        public PopupBluetoothName()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods
        private void textBlockPrefix_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockPrefix = sender as TextBlock;
        }

        private void textBoxSuffix_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxSuffix = sender as TextBox;
            // Applies a limit that may have been set before the box existed, since
            // OnMaximumLengthChanged skips a null box.
            textBoxSuffix.MaxLength = MaximumLength;
        }

        /// <summary>
        /// Reacts only to becoming visible; every show reloads the texts from Prefix and Suffix and
        /// discards any unsaved edit.
        /// </summary>
        private void BluetoothNamePopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                UpdateDisplay();
                popupBluetoothName.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void popupBluetoothName_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Collapsing the outer control when the inner window closes resets it, so setting it
            // visible again raises the event that reopens the popup.
            if (popupBluetoothName.IsVisible == false)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private static void OnSuffixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Update visuals
            ((PopupBluetoothName)d).UpdateDisplay();
        }

        private static void OnPrefixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Update visuals
            ((PopupBluetoothName)d).UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // The text parts load after this control, so their fields are tested; values set
            // earlier are applied on the next show.
            if (textBlockPrefix != null && textBoxSuffix != null)
            {
                textBlockPrefix.Text = Prefix;
                textBoxSuffix.Text = Suffix;
            }
        }

        private static void OnMaximumLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupBluetoothName bluetoothName = (PopupBluetoothName)d;
            // A change made before the text box loads is picked up by textBoxSuffix_Loaded.
            if (bluetoothName.textBoxSuffix != null)
            {
                bluetoothName.textBoxSuffix.MaxLength = bluetoothName.MaximumLength;
            }
        }

        private void popupBluetoothName_OnClickedButtonSave(object sender, RoutedEventArgs e)
        {
            // Suffix is set before the command runs, so the command can read the new name through
            // the binding.
            this.Suffix = textBoxSuffix.Text;
            if (SettingsChangedCommand != null)
            {
                // The string parameter tells the command which setting changed.
                SettingsChangedCommand.Execute("BluetoothNameSave");
            }

            popupBluetoothName.CloseWindow();
        }

        private void popupBluetoothName_OnClickedButtonCancel(object sender, RoutedEventArgs e)
        {
            // Cancel leaves Suffix untouched; the typed text is replaced on the next show.
            popupBluetoothName.CloseWindow();
        }

        private void textBoxName_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Puts the cursor in the suffix box when it appears, so the user can type at once.
            if (textBoxSuffix != null && textBoxSuffix.IsVisible)
            {
                textBoxSuffix.Focus();
            }
        }
        #endregion
    }
}
