/*
 * Popup for choosing a found unit from a filtered list, while a spinner and a message show the
 * search state. Each Loaded handler records its element, and once all three exist the control
 * raises Rendered and applies the current state. While the control is visible, a one-second timer
 * refreshes the filtered view on the UI thread so that list changes and the name filter show up.
 * Connect passes the selected unit to DeviceSelectedCommand.
 */
using Livewire318;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Timers;
using System.Windows.Threading;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupConnection.xaml
    /// </summary>
    public partial class PopupConnection : UserControl
    {
        #region Private fields

        private ListBox listBoxDevices;
        private WelnonexSpinner.Spinner spinnerSearchRunning;
        private TextBlock textBlockNoHardwareMessage;
        /// <summary>
        /// View over ListSource that carries the name filter; the list box shows this view and not
        /// the collection itself.
        /// </summary>
        private ICollectionView FilteredListSource;
        /// <summary>
        /// Captured on the UI thread in the constructor so the timer callback can marshal back to
        /// it.
        /// </summary>
        private Dispatcher GuiDispatcher;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        private Timer timerListRefresh;

        #endregion

        #region Public properties

        public static readonly DependencyProperty ListSourceProperty = DependencyProperty.Register("ListSource",
            typeof(System.Collections.IEnumerable), typeof(PopupConnection), new UIPropertyMetadata());

        public System.Collections.IEnumerable ListSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ListSourceProperty); }
            set { SetValue(ListSourceProperty, value); }
        }

        public static DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(CustomTypes.Client), typeof(PopupConnection), new PropertyMetadata());
        public CustomTypes.Client SelectedDevice
        {
            get { return (CustomTypes.Client)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        /// <summary>
        /// Three states: true means a search is running (spinner on), false means idle (spinner
        /// off), null means no hardware (message shown).
        /// </summary>
        public static DependencyProperty SearchRunningProperty = DependencyProperty.Register("SearchRunning", typeof(bool?), typeof(PopupConnection), new PropertyMetadata(OnRunningStateChanged));
        public bool? SearchRunning
        {
            get { return (bool?)GetValue(SearchRunningProperty); }
            set { SetValue(SearchRunningProperty, value); }
        }

        public static readonly DependencyProperty DeviceSelectedCommandProperty =
            DependencyProperty.Register("DeviceSelectedCommand", typeof(ICommand), typeof(PopupConnection),
            new UIPropertyMetadata(null));
        public ICommand DeviceSelectedCommand
        {
            set { SetValue(DeviceSelectedCommandProperty, value); }
            get { return (ICommand)GetValue(DeviceSelectedCommandProperty); }
        }

        /// <summary>
        /// Raised once the list box, spinner and message have all loaded, so listeners know the
        /// popup's parts exist.
        /// </summary>
        public static readonly RoutedEvent RenderedEvent = EventManager.RegisterRoutedEvent("Rendered",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupConnection));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Rendered
        {
            add { AddHandler(RenderedEvent, value); }
            remove { RemoveHandler(RenderedEvent, value); }
        }
        #endregion

        #region Constructor

        public PopupConnection()
        {
            InitializeComponent();
            GuiDispatcher = Dispatcher;
            timerListRefresh = new Timer();
            // AutoReset repeats the tick every 1000 ms until the timer is stopped; it is not
            // started here.
            timerListRefresh.AutoReset = true;
            timerListRefresh.Interval = 1000;
            timerListRefresh.Elapsed += new ElapsedEventHandler(timerListRefresh_Elapsed);
        }

        #endregion

        #region Private methods


        private void Spinner_Loaded(object sender, RoutedEventArgs e)
        {
            spinnerSearchRunning = sender as WelnonexSpinner.Spinner;
            // The spinner starts stopped; UpdateDisplay starts it when SearchRunning is true.
            spinnerSearchRunning.Stop();
            RenderedCheck();
        }


        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockNoHardwareMessage = (TextBlock)sender;
            RenderedCheck();
        }


        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            listBoxDevices = (ListBox)sender;
            if (listBoxDevices != null)
            {
                // GetDefaultView returns the view shared by every binding to this collection that
                // uses the default view, so the filter affects them too.
                FilteredListSource = CollectionViewSource.GetDefaultView(ListSource);
                FilteredListSource.Filter = delegate(object item)
                {
                    CustomTypes.Client client = item as CustomTypes.Client;
                    // With the checkbox ticked, only units whose Name contains "WELNONEX"
                    // (case-sensitive) stay in the list; unticked, every item passes.
                    return (!popupConnection.CheckboxChecked || client.Name.Contains("WELNONEX"));
                };
                listBoxDevices.ItemsSource = FilteredListSource;
            }

            RenderedCheck();
        }

        private void ConnectionPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                UpdateDisplay();
                popupConnection.Visibility = System.Windows.Visibility.Visible;
                // The refresh timer runs only while the popup is shown.
                timerListRefresh.Start();
            }
        }

        private void popupConnection_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (popupConnection.IsVisible == false)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                // Stopping here means closing the popup ends the periodic refreshes.
                timerListRefresh.Stop();
            }
        }

        private static void OnRunningStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Update visuals
            ((PopupConnection)d).UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // Before load the three element fields can still be null, so the state is applied
            // later through RenderedCheck.
            if (IsLoaded)
            {
                if (SearchRunning == true)
                {
                    textBlockNoHardwareMessage.Visibility = System.Windows.Visibility.Hidden;
                    spinnerSearchRunning.Start();
                }
                else if (SearchRunning == false)
                {
                    textBlockNoHardwareMessage.Visibility = System.Windows.Visibility.Hidden;
                    spinnerSearchRunning.Stop();
                }
                else
                {
                    textBlockNoHardwareMessage.Visibility = System.Windows.Visibility.Visible;
                    spinnerSearchRunning.Stop();
                }
            }
        }

        /// <summary>
        /// The selection is made from the filtered view, so only items passing the filter can be
        /// chosen.
        /// </summary>
        private void ConnectionPopup_OnClickedButtonConnect(object sender, RoutedEventArgs e)
        {
            if (listBoxDevices.SelectedItem != null)
            {
                SelectedDevice = (CustomTypes.Client)listBoxDevices.SelectedItem;
                // SelectedDevice is set first, so the command and any binding to SelectedDevice
                // see the same unit.
                DeviceSelectedCommand.Execute(SelectedDevice);
            }
            else
            {
                MessageBox.Show("Device Not Selected", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ConnectionPopup_OnClickedButtonExit(object sender, RoutedEventArgs e)
        {
            // Exit ends the whole application, not just the popup.
            Application.Current.Shutdown();
        }

        private void popupConnection_OnClickedCheckBox(object sender, RoutedEventArgs e)
        {
            if (FilteredListSource != null)
            {
                // Re-runs the filter when the checkbox is toggled, instead of waiting for the next
                // timer tick.
                FilteredListSource.Refresh();
            }
        }

        private void RenderedCheck()
        {
            // Every Loaded handler calls this, and only the call after the last of the three
            // elements has loaded passes the check.
            if (listBoxDevices != null && spinnerSearchRunning != null && textBlockNoHardwareMessage != null)
            {
                RaiseEvent(new RoutedEventArgs(RenderedEvent));
                // Applies a SearchRunning value that was set before the elements existed.
                UpdateDisplay();
            }
        }

        private void timerListRefresh_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (FilteredListSource != null)
            {
                // Invoke blocks the timer thread until the UI thread has refreshed the view; the
                // view must be touched on its own thread.
                GuiDispatcher.Invoke(new Action(() => { FilteredListSource.Refresh(); }));
            }
        }
        #endregion
    }
}
