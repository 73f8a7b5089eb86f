/*
 * Presents a borderless press button whose face is a named DrawingBrush icon over a caption, with
 * no state of its own between presses. A press on the inner Button runs button_Clicked, which
 * raises OnClicked, while the Button executes the bound ClickedCommand with
 * ClickedCommandParameter. Property-changed callbacks turn Icon into the private CurrentIcon brush
 * the icon rectangle binds to, and rewrite literal backslash-r pairs in Text as carriage returns.
 * Loaded runs both updates again.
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
    /// A custom ui for a button without a border. Uses inverted icon and mobile-style on-clicked
    /// Typically square.
    /// </summary>
    public partial class WelnonexButtonInv : UserControl
    {
        /// <summary>
        /// Creates the custom ui control itself.
        /// </summary>
        public WelnonexButtonInv()
        {
            // Builds the inner Button, rectangle and caption; no icon shows until UpdateIcon
            // assigns CurrentIcon.
            InitializeComponent();
        }

        /// <summary>
        /// Handle the loading event to process the property changes
        /// </summary>
        /// <param name="sender">the object expieriencing that which allowst he event to be infoked</param>
        /// <param name="e">the details of the event</param>
        private void WelnonexButtonInv_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, process the text to replace to \r instead fo 
            // \\r (for new lines in text)
            UpdateText();

            // Update the model icon (incase it was set before the IU loaded)
            UpdateIcon();
        }

        

        /// <summary>
        /// Raises the clicked event when the built-in button is clicked
        /// </summary>
        /// <param name="sender">the object that set off the routed event</param>
        /// <param name="e">the arguments that originated the routed event</param>
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            // Raise the event to subscribers
            this.RaiseEvent(new RoutedEventArgs(WelnonexButtonInv.OnClickedEvent));
        }

        /// <summary>
        /// Icon choices. None is the default and, like any value without a case in UpdateIcon,
        /// shows no icon.
        /// </summary>
        public enum IconBrushes { None, Clear }

        /// <summary>
        /// The icon to use on the button
        /// </summary>
        public IconBrushes Icon
        {
            get { return (IconBrushes)GetValue(IconProperty); }
            // Bindings and XAML write IconProperty without this setter, so they rely on the change
            // callback. A set from code updates the icon from both places with the same result.
            set 
            { 
                SetValue(IconProperty, value);

                // When set, update the custom property to display the correct icon
                UpdateIcon();
            }
        }

        /// <summary>
        /// Registered without a default, so Icon starts at None, and the callback fires only when a
        /// different value is stored.
        /// </summary>
        public static DependencyProperty IconProperty =
                    DependencyProperty.Register("Icon", typeof(IconBrushes),
                    typeof(WelnonexButtonInv), new PropertyMetadata(OnIconPropertyChanged));

        /// <summary>
        /// The text to display below the button. Use \r for breaking newlines.
        /// </summary>
        public String Text
        {
            // Null until set. A stored value passes through UpdateText via the change callback, so
            // Text reads back with real carriage returns in place of backslash-r.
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
                    typeof(WelnonexButtonInv), new PropertyMetadata(OnTextPropertyChanged));

        /// <summary>
        /// The current icon to use by accessing the undrlying brush.
        /// </summary>
        /// <remarks>This is used to manage the binding between the backend and 
        /// the xaml</remarks>
        private DrawingBrush CurrentIcon
        {
            // Private and set only by UpdateIcon; null leaves the icon rectangle without a fill.
            get { return (DrawingBrush)GetValue(CurrentIconProperty); }
            set { SetValue(CurrentIconProperty, value); }
        }

        /// <summary>
        /// Used to manage the binding between the front and back ends for the 
        /// custom variable CurrentIcon
        /// </summary>
        private static DependencyProperty CurrentIconProperty =
            DependencyProperty.Register("CurrentIcon", typeof(DrawingBrush),
                typeof(WelnonexButtonInv), new PropertyMetadata());

        /// <summary>
        /// Provides the storage for when the on click event is raised
        /// </summary>
        public static readonly RoutedEvent OnClickedEvent =
            EventManager.RegisterRoutedEvent("OnClicked",
                RoutingStrategy.Direct, typeof(RoutedEventHandler), 
                typeof(WelnonexButtonInv));

        /// <summary>
        /// A wrapper for the OnClicked routed event
        /// </summary>
        public event RoutedEventHandler OnClicked
        {
            // Raised with Direct routing on every press of the inner Button, so handlers must be
            // attached to this control itself.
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
                typeof(WelnonexButtonInv), (new UIPropertyMetadata((PropertyChangedCallback)null)));

        /// <summary>
        /// A command to call when the button is clicked
        /// </summary>
        /// <see cref="https://docs.microsoft.com/en-us/dotnet/framework/wpf/advanced/commanding-overview"/>
        public ICommand ClickedCommand
        {
            // Wired to the inner Button's Command, so the Button also follows the command's
            // CanExecute for its enabled state. Click and OnClicked run before the command
            // executes.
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
                typeof(WelnonexButtonInv), (new UIPropertyMetadata((PropertyChangedCallback)null)));

        /// <summary>
        /// A parameter to pass to the OnClicked command
        /// </summary>
        public Object ClickedCommandParameter
        {
            // Reaches the command unchanged through the Button's CommandParameter binding; null
            // unless set.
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
            // Also runs for the value UpdateText writes back, which ends the chain as described
            // there.
            WelnonexButtonInv control = (WelnonexButtonInv)d;
            control.UpdateText();
        }

        /// <summary>
        /// Called when the icon property is changed, so update the icon in the UI
        /// </summary>
        private static void OnIconPropertyChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // Fires on any stored change of Icon, possibly before the control is loaded; the
            // Loaded handler repeats the lookup.
            WelnonexButtonInv control = (WelnonexButtonInv)d;
            control.UpdateIcon();
        }

        /// <summary>
        /// Update the assigned icon to the correct XAML resource
        /// </summary>
        private void UpdateIcon()
        {
            // A new icon needs an enum member, a case below and a DrawingBrush resource whose key
            // FindResource can reach from this control.
            switch (this.Icon)
            {
                case IconBrushes.Clear:
                    // FindResource searches this control, its ancestors and the application
                    // resources, and throws when the key is absent from all of them.
                    this.CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvClear");
                    break;
                // No icon
                default:
                    // Setting null clears any earlier icon, so switching back to None blanks the
                    // rectangle.
                    this.CurrentIcon = null;
                    break;
            }
        }

        /// <summary>
        /// Update the text, replaces a literal \r with an actual new line
        /// </summary>
        private void UpdateText()
        {
            // Null is skipped. The assignment re-enters OnTextPropertyChanged once; the second
            // pass finds nothing to replace and stores an equal string, so no further change
            // fires. For example, Clear\rAll typed with a backslash becomes Clear and All on two
            // lines. SetCurrentValue leaves a binding on Text in place.
            if (this.Text != null)
                this.SetCurrentValue(TextProperty, this.Text.Replace("\\r", "\r"));
        }

        #endregion
    }
}
