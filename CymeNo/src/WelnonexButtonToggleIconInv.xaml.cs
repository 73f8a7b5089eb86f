/*
 * Presents a borderless button whose face is a named DrawingBrush icon above a caption, and flips
 * a logical IsToggled flag on each press. A press on the inner Button runs button_Clicked, which
 * inverts IsToggled and raises OnClicked; the Button itself executes the bound ClickedCommand with
 * ClickedCommandParameter. Property-changed callbacks apply Icon and Text changes: Icon is
 * translated into the private CurrentIcon brush the icon rectangle binds to, and Text has literal
 * backslash-r pairs replaced by carriage returns, with Loaded repeating both updates. The
 * control's own template never reacts to IsToggled; it is state for outside bindings and handlers.
 */
using System;
// Using System.Windows namespace for user interface components
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CymeNo
{
    /// <summary>
    /// A custom ui for a toggle button (not physically toggle, but logically) 
    /// without a border. Uses inverted icon and mobile-style on-clicked . 
    /// Typically square.
    /// </summary>
    public partial class WelnonexButtonToggleIconInv : UserControl
    {
        /// <summary>
        /// Creates the custom ui control itself.
        /// </summary>
        public WelnonexButtonToggleIconInv()
        {
            // Builds the inner Button, icon rectangle and caption from the XAML; CurrentIcon stays
            // null until an Icon change or Loaded runs UpdateIcon.
            InitializeComponent();
        }

        /// <summary>
        /// Handle the loading event to process the property changes
        /// </summary>
        /// <param name="sender">the object expieriencing that which allowst he event to be infoked</param>
        /// <param name="e">the details of the event</param>
        private void WelnonexButtonToggleIconInv_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, process the text to replace to \r instead fo 
            // \\r (for new lines in text)
            UpdateText();

            // Update the model icon (incase it was set before the IU loaded)
            UpdateIcon();
        }

        /// <summary>
        /// Toggles the state and raises the clicked event when the built-in 
        /// button is clicked
        /// </summary>
        /// <param name="sender">the object that set off the routed event</param>
        /// <param name="e">the arguments that originated the routed event</param>
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            // The Button raises Click before it executes its bound command, so ClickedCommand and
            // OnClicked handlers both see the already flipped value. For example, false becomes
            // true on the first press.
            this.IsToggled = !this.IsToggled;

            // Raise the event to subscribers
            this.RaiseEvent(new RoutedEventArgs(WelnonexButtonToggleIconInv.OnClickedEvent));
        }

        /// <summary>
        /// Icon choices. None, the default, and any value without a case in UpdateIcon map to no
        /// icon.
        /// </summary>
        public enum IconBrushes { None, Speaker }

        /// <summary>
        /// The icon to use on the button
        /// </summary>
        public IconBrushes Icon
        {
            get { return (IconBrushes)GetValue(IconProperty); }
            // XAML and bindings set IconProperty directly and skip this setter, so for them the
            // change callback is what keeps CurrentIcon current. Here UpdateIcon can run twice,
            // which only repeats the same assignment.
            set 
            { 
                SetValue(IconProperty, value);

                // When set, update the custom property to display the correct icon
                UpdateIcon();
            }
        }

        /// <summary>
        /// No default is given, so Icon starts at None, and the callback fires only when a
        /// different value is stored.
        /// </summary>
        public static DependencyProperty IconProperty =
                    DependencyProperty.Register("Icon", typeof(IconBrushes),
                    typeof(WelnonexButtonToggleIconInv), new PropertyMetadata(OnIconPropertyChanged));

        /// <summary>
        /// The text to display below the button. Use \r for breaking newlines.
        /// </summary>
        public String Text
        {
            // Starts null. Any set value is rewritten by UpdateText through the change callback,
            // so reading Text back returns the converted string.
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The xaml relies on a dependency property for setting all values, this property allows xaml to use 
        /// the Text property.
        /// </summary>
        /// <remarks>A dependency object is an object containing dependency properties</remarks>
        public static DependencyProperty TextProperty =
                    DependencyProperty.Register("Text", typeof(String),
                    typeof(WelnonexButtonToggleIconInv), new PropertyMetadata(OnTextPropertyChanged));

        /// <summary>
        /// The current icon to use by accessing the undrlying brush.
        /// </summary>
        /// <remarks>This is used to manage the binding between the backend and 
        /// the xaml</remarks>
        private DrawingBrush CurrentIcon
        {
            // Null means the icon rectangle gets no fill.
            get { return (DrawingBrush)GetValue(CurrentIconProperty); }
            set { SetValue(CurrentIconProperty, value); }
        }

        /// <summary>
        /// Used to manage the binding between the front and back ends for the 
        /// custom variable CurrentIcon
        /// </summary>
        private static DependencyProperty CurrentIconProperty =
            DependencyProperty.Register("CurrentIcon", typeof(DrawingBrush),
                typeof(WelnonexButtonToggleIconInv), new PropertyMetadata());



        /// <summary>
        /// Get or set whether the button is toggled
        /// </summary>
        /// <value>Represents whether this button is toggled.</value>
        public Boolean IsToggled
        {
            // Flipped by every press and settable from code or a binding; a set from code raises
            // neither OnClicked nor ClickedCommand.
            get { return (Boolean)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        /// <summary>
        /// An accessor used to set the toggle property implicitly through the dependency property.
        /// </summary>
        public static DependencyProperty IsToggledProperty =
                    DependencyProperty.Register("IsToggled", typeof(Boolean),
                    typeof(WelnonexButtonToggleIconInv), new PropertyMetadata(false));

        /// <summary>
        /// Provides the storage for when the on click event is raised
        /// </summary>
        public static readonly RoutedEvent OnClickedEvent =
            EventManager.RegisterRoutedEvent("OnClicked",
                RoutingStrategy.Direct, typeof(RoutedEventHandler), 
                typeof(WelnonexButtonToggleIconInv));

        /// <summary>
        /// A wrapper for the OnClicked routed event
        /// </summary>
        public event RoutedEventHandler OnClicked
        {
            // Direct routing: only handlers attached to this control instance run, and they run
            // after IsToggled has been flipped.
            add { AddHandler(OnClickedEvent, value); }
            remove { RemoveHandler(OnClickedEvent, value); }
        }

        /// <summary>
        /// Provides the storage for when the command is raised
        /// </summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/system.windows.dependencyproperty.aspx"/>
        /// <example>
        /// <code>
        /// class MyClass(public int someNumber; public string someString){}
        /// DependencyProperty myProperty = DependencyProperty.Register("myProperty",
        /// typeof(double), typeof(myClassName), new FrameworkPropertyMetadata(0.0));
        /// </code>
        /// </example>
        public static readonly DependencyProperty ClickedCommandProperty =
            DependencyProperty.Register("ClickedCommand", typeof(ICommand),
                typeof(WelnonexButtonToggleIconInv), (new UIPropertyMetadata((PropertyChangedCallback)null)));

        /// <summary>
        /// A command to call when the button is clicked
        /// </summary>
        /// <see cref="https://docs.microsoft.com/en-us/dotnet/framework/wpf/advanced/commanding-overview"/>
        public ICommand ClickedCommand
        {
            // Bound to the inner Button's Command, so the Button also follows the command's
            // CanExecute to enable or disable itself.
            get { return (ICommand)GetValue(ClickedCommandProperty); }
            set { SetValue(ClickedCommandProperty, value); }
        }

        /// <summary>
        /// Provides the storage for when the command is raised
        /// </summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/system.windows.dependencyproperty.aspx"/>
        /// <example>
        /// <code>
        /// class MyClass(public int someNumber;public string someString;)
        /// DependencyProperty myProperty = DependencyProperty.Register("myProperty",
        /// typeof(double), typeof(myClassName), new FrameworkPropertyMetadata(0.0));
        /// </code>
        /// </example>
        public static readonly DependencyProperty ClickedCommandParameterProperty =
            DependencyProperty.Register("ClickedCommandParameter", typeof(object),
                typeof(WelnonexButtonToggleIconInv), (new UIPropertyMetadata((PropertyChangedCallback)null)));

        /// <summary>
        /// A parameter to pass to the OnClicked command
        /// </summary>
        public Object ClickedCommandParameter
        {
            // Passed unchanged to both CanExecute and Execute of ClickedCommand through the
            // Button's CommandParameter binding; null by default.
            get { return GetValue(ClickedCommandParameterProperty); }
            set { SetValue(ClickedCommandParameterProperty, value); }
        }







        #region Methods that update the UI

        /// <summary>
        /// Update the UI to have the appropriate text.
        /// </summary>
        /// <param name="d">The passed off object rep the current state of the model.</param>
        /// <param name="e">The details of the property change.</param>
        private static void OnTextPropertyChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // Fires for every stored change to Text, including the one UpdateText itself makes.
            WelnonexButtonToggleIconInv control = (WelnonexButtonToggleIconInv)d;
            control.UpdateText();
        }

        /// <summary>
        /// Called when the icon property is changed, so update the icon in the UI
        /// </summary>
        private static void OnIconPropertyChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // Runs as soon as Icon changes, which may be before the control is loaded; Loaded
            // repeats the lookup.
            WelnonexButtonToggleIconInv control = (WelnonexButtonToggleIconInv)d;
            control.UpdateIcon();
        }

        /// <summary>
        /// Update the assigned icon to the correct XAML resource
        /// </summary>
        private void UpdateIcon()
        {
            // Each case looks a brush up by key through FindResource, which searches this
            // control's resources, then its ancestors' and the application's, and throws if the
            // key is found nowhere.
            switch (this.Icon)
            {
                case IconBrushes.Speaker:
                    this.CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvSpeaker");
                    break;
                // No icon
                default:
                    // Clearing the brush leaves the rectangle unpainted, so a switch back to None
                    // removes an earlier icon.
                    this.CurrentIcon = null;
                    break;
            }
        }

        /// <summary>
        /// Update the text, replaces a literal \r with an actual new line
        /// </summary>
        private void UpdateText()
        {
            // Null text is left alone. Setting Text here re-enters OnTextPropertyChanged once;
            // that pass finds no backslash-r left and the result equals the stored string, so no
            // further change fires. For example, a XAML value of Mute\rAll (backslash then r)
            // becomes Mute, a carriage return and All, shown on two lines.
            if (this.Text != null)
                this.Text = this.Text.Replace("\\r", "\r");
        }

        #endregion
    }
}
