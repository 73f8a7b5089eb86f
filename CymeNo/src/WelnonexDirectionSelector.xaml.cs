/*
 * The horizontal direction selector: three radio buttons side by side, kept in step with a
 * Direction value in both directions. A user pick goes through radioDirection_Checked, which maps
 * the button to Direction. The Direction change callback then checks the matching button and raises
 * the SelectionChanged routed event, so a Direction set from code or a binding is heard too.
 * DirectionAvailability decides which directions may be picked.
 */
using System.Windows;
using System.Windows.Controls;

namespace CymeNo
{
    /// <summary>
    /// A control for selecting direction, laid out in a row
    /// </summary>
    public partial class WelnonexDirectionSelector : UserControl
    {
        /// <summary>
        /// The values that can be returned; the same members in the same order as the vertical
        /// selector's, so one value can be read as the other.
        /// </summary>
        public enum Directions { NoDirection, Approaching, Receding, BiDirection }

        /// <summary>
        /// Which directions may be picked: both, only towards (approaching) or only away
        /// (receding).
        /// </summary>
        public enum DirectionAvailabilities { TowardsAway, Towards, Away }

        /// <summary>
        /// The currently selected direction
        /// </summary>
        public Directions Direction
        {
            // NoDirection, the default, leaves every button unchecked.
            get { return (Directions)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Property for using the xaml
        /// </summary>
        public static DependencyProperty DirectionProperty =
                DependencyProperty.Register("Direction", typeof(Directions),
                typeof(WelnonexDirectionSelector), new PropertyMetadata(OnDirectionPropertyChanged));

        /// <summary>
        /// The directions that may be picked
        /// </summary>
        public DirectionAvailabilities DirectionAvailability
        {
            get { return (DirectionAvailabilities)GetValue(DirectionAvailabilityProperty); }
            set { SetValue(DirectionAvailabilityProperty, value); }
        }

        /// <summary>
        /// The xaml dependency property
        /// </summary>
        public static DependencyProperty DirectionAvailabilityProperty =
                DependencyProperty.Register("DirectionAvailability", typeof(DirectionAvailabilities),
                typeof(WelnonexDirectionSelector), new PropertyMetadata(OnDirectionAvailabilityPropertyChanged));

        /// <summary>
        /// Handle the routed event for using the xaml
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexDirectionSelector));

        /// <summary>
        /// A wrapper for the SelectionChanged routed event
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Construct the directions selector
        /// </summary>
        public WelnonexDirectionSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Used to check the right button if the property is changed
        /// </summary>
        private static void OnDirectionPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            WelnonexDirectionSelector control = (WelnonexDirectionSelector)d;

            // When the change came from a button, checking it again is a no-op.
            control.radioApproaching.IsChecked = control.Direction == Directions.Approaching;
            control.radioReceding.IsChecked = control.Direction == Directions.Receding;
            control.radioBiDirection.IsChecked = control.Direction == Directions.BiDirection;

            // Raise the changed event to subscribers
            control.RaiseEvent(new RoutedEventArgs(WelnonexDirectionSelector.SelectionChangedEvent));
        }

        /// <summary>
        /// Enables only the buttons of the directions that may be picked; both directions may
        /// always be picked together when both are available.
        /// </summary>
        private static void OnDirectionAvailabilityPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            WelnonexDirectionSelector control = (WelnonexDirectionSelector)d;

            control.radioApproaching.IsEnabled = control.DirectionAvailability != DirectionAvailabilities.Away;
            control.radioReceding.IsEnabled = control.DirectionAvailability != DirectionAvailabilities.Towards;
            control.radioBiDirection.IsEnabled = control.DirectionAvailability == DirectionAvailabilities.TowardsAway;
        }

        /// <summary>
        /// Update the direction with the newly checked button
        /// </summary>
        private void radioDirection_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == radioApproaching)
                Direction = Directions.Approaching;
            else if (sender == radioReceding)
                Direction = Directions.Receding;
            else
                Direction = Directions.BiDirection;
        }
    }
}
