/*
 * Keeps a Direction value and a three-item combo box in step in both directions. A user pick goes
 * through comboDirection_SelectionChanged, which maps the index to Direction. The Direction change
 * callback then sets the same index back, raises the SelectionChanged routed event and runs
 * CommandValueChanged with the new direction. A Direction set from code or a binding takes the
 * same callback path, so subscribers hear of every change whatever its source. The three tooltip
 * properties supply each item's shown text and its tooltip through the XAML bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CymeNo
{
    /// <summary>
    /// A control for selecting direction
    /// </summary>
    /// <remarks>can use with WPF, looking to expand to SL</remarks>
    public partial class WelnonexDirectionSelectorVert : UserControl
    {
        /// <summary>
        /// The values that can be resturned
        /// </summary>
        public enum Directions { NoDirection, Approaching, Receding, BiDirection }

        /// <summary>
        /// The currently selected direction
        /// </summary>
        public Directions Direction
        {
            // The metadata gives no default, so Direction starts at NoDirection, which agrees with
            // the combo box's initial empty selection (index -1).
            get { return (Directions)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Property for using the xaml
        /// </summary>
        public static DependencyProperty DirectionProperty =
                DependencyProperty.Register("Direction", typeof(Directions),
                typeof(WelnonexDirectionSelectorVert), new PropertyMetadata(OnDirectionPropertyChanged));

        /// <summary>
        /// The tooltip to display on approaching
        /// </summary>
        public String TooltipApproaching
        {
            // Defaults to "Approaching" from the metadata; through the XAML bindings it is both
            // the first item's text and its tooltip.
            get { return (String)GetValue(TooltipApproachingProperty); }
            set { SetValue(TooltipApproachingProperty, value); }
        }

        /// <summary>
        /// The xaml dependency property
        /// </summary>
        public static DependencyProperty TooltipApproachingProperty =
           DependencyProperty.Register("TooltipApproaching", typeof(String),
           typeof(WelnonexDirectionSelectorVert), new PropertyMetadata("Approaching"));

        /// <summary>
        /// The tooltip to display on receding
        /// </summary>
        public String TooltipReceding
        {
            get { return (String)GetValue(TooltipRecedingProperty); }
            set { SetValue(TooltipRecedingProperty, value); }
        }

        /// <summary>
        /// The xaml dependency property
        /// </summary>
        public static DependencyProperty TooltipRecedingProperty =
            DependencyProperty.Register("TooltipReceding", typeof(String),
            typeof(WelnonexDirectionSelectorVert), new PropertyMetadata("Receding"));

        /// <summary>
        /// The tooltip to display on bidirection
        /// </summary>
        public String TooltipBidirectional
        {
            get { return (String)GetValue(TooltipBidirectionalProperty); }
            set { SetValue(TooltipBidirectionalProperty, value); }
        }

        /// <summary>
        /// The xaml dependency property
        /// </summary>
        public static DependencyProperty TooltipBidirectionalProperty =
            DependencyProperty.Register("TooltipBidirectional", typeof(String),
            typeof(WelnonexDirectionSelectorVert), new PropertyMetadata("Bi-directional"));
        

        /// <summary>
        /// Handle the routed event for using the xaml
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexDirectionSelectorVert));

        /// <summary>
        /// A wrapper for the SelectionChanged routed event
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            // Registered with a Direct strategy, so only handlers attached to this control
            // instance receive it; it never bubbles to ancestors.
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <remarks>Documentation on MSDN</remarks>
        public static readonly DependencyProperty CommandValueChangedProperty =
            DependencyProperty.Register("CommandValueChanged", typeof(ICommand),
            typeof(WelnonexDirectionSelectorVert), new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Handle the command for using the xaml
        /// </summary>
        public ICommand CommandValueChanged
        {
            // Null by default, in which case the change callback skips it; when set, Execute
            // receives the new Directions value as its parameter.
            get { return (ICommand)GetValue(CommandValueChangedProperty); }
            set { SetValue(CommandValueChangedProperty, value); }
        }

        /// <summary>
        /// Construct the directions selector
        /// </summary>
        public WelnonexDirectionSelectorVert()
        {
            // Builds comboDirection from the XAML; the Direction change callback dereferences it.
            InitializeComponent();
        }

        /// <summary>
        /// Used to select the right item if property is changed
        /// </summary>
        private static void OnDirectionPropertyChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // The callback runs only when the stored value actually changes, so setting Direction
            // to its current value raises neither the event nor the command.
            WelnonexDirectionSelectorVert control = (WelnonexDirectionSelectorVert)d;

            // When the change came from the combo box itself, writing the index back is a no-op
            // because the index already matches, so no second selection event follows. For a
            // change from code, it moves the visible selection.
            switch (control.Direction)
            {
                case Directions.NoDirection:
                    // Index -1 clears the selection. The combo box then reports SelectionChanged,
                    // which maps back to NoDirection; that value is already stored, so no loop
                    // follows.
                    control.comboDirection.SelectedIndex = -1;
                    break;
                
                case Directions.Approaching:
                    control.comboDirection.SelectedIndex = 0;
                    break;
                
                case Directions.Receding:
                    control.comboDirection.SelectedIndex = 1;
                    break;
                
                case Directions.BiDirection:
                    control.comboDirection.SelectedIndex = 2;
                    break;
            }

            // Raise the changed event to subscribers
            control.RaiseEvent(new RoutedEventArgs(WelnonexDirectionSelectorVert.SelectionChangedEvent));

            // Raise the command event
            if (control.CommandValueChanged != null)
                control.CommandValueChanged.Execute(control.Direction);
        }

        /// <summary>
        /// Update the direction with the new selected index
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">The event details</param>
        /// <remarks>The combo box gets notified when something gets 
        /// highlighted, no worries</remarks>
        private void comboDirection_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // This index-to-direction map must mirror the switch in OnDirectionPropertyChanged and
            // the item order in the XAML: 0 Approaching, 1 Receding, 2 BiDirection. Any other
            // index leaves Direction unchanged.
            switch (comboDirection.SelectedIndex)
            {
                case -1:
                    Direction = Directions.NoDirection;
                    break;
                case 0:
                    Direction = Directions.Approaching;
                    break;
                
                case 1:
                    Direction = Directions.Receding;
                    break;
                
                case 2:
                    Direction = Directions.BiDirection;
                    break;
            }
        }
    }
}
