/*
 * Provides a framed pop-up panel whose title, icon, scale, two buttons and checkbox are set
 * through dependency properties, and which fades in when shown and fades out before it collapses.
 * Button clicks raise the direct routed events OnClickedButton1 and OnClickedButton2, and any
 * change of CheckboxChecked raises OnClickedCheckBox. At Loaded the fade storyboards are fetched
 * from the template's gridMain resources. After that, a request to hide is intercepted: the panel
 * is set Visible again, the fade-out plays, and its Completed handler does the real collapse. The
 * storyboardFadeOutInitiated flag tells apart the visibility changes caused by this sequence.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Input;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupWindow.xaml
    /// </summary>
    public partial class PopupWindow : UserControl
    {
        //Declare Dependancy Properties
        public static DependencyProperty IconProperty =

            DependencyProperty.Register("Icon", typeof(Brush), typeof(PopupWindow));
        public static DependencyProperty TitleProperty =

            DependencyProperty.Register("Title", typeof(string), typeof(PopupWindow));
        /// <summary>
        /// ScaleX and ScaleY default to 1.0, which leaves the panel at its natural size.
        /// </summary>
        public static DependencyProperty ScaleXProperty =

            DependencyProperty.Register("ScaleX", typeof(double), typeof(PopupWindow), new PropertyMetadata(1.0));
        public static DependencyProperty ScaleYProperty =

            DependencyProperty.Register("ScaleY", typeof(double), typeof(PopupWindow), new PropertyMetadata(1.0));
        /// <summary>
        /// Both button captions default to the placeholders "1" and "2".
        /// </summary>
        public static DependencyProperty Button1TextProperty =

            DependencyProperty.Register("Button1Text", typeof(string), typeof(PopupWindow), new PropertyMetadata("1"));
        public static DependencyProperty Button2TextProperty =

            DependencyProperty.Register("Button2Text", typeof(string), typeof(PopupWindow), new PropertyMetadata("2"));

        public static DependencyProperty Button1VisibilityProperty =

            DependencyProperty.Register("Button1Visibility", typeof(Visibility), typeof(PopupWindow), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty Button2VisibilityProperty =

            DependencyProperty.Register("Button2Visibility", typeof(Visibility), typeof(PopupWindow), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Unlike the buttons, the checkbox defaults to Hidden, which keeps its layout space while
        /// not drawing it.
        /// </summary>
        public static DependencyProperty CheckboxVisibilityProperty =

            DependencyProperty.Register("CheckboxVisibility", typeof(Visibility), typeof(PopupWindow), new PropertyMetadata(Visibility.Hidden));

        public static DependencyProperty CheckboxTextProperty =
            DependencyProperty.Register("CheckboxText", typeof(string), typeof(PopupWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The callback fires on every change of the value, including one set from code, not only
        /// on a user click.
        /// </summary>
        public static DependencyProperty CheckboxCheckedProperty =
            DependencyProperty.Register("CheckboxChecked", typeof(bool), typeof(PopupWindow), new PropertyMetadata(false, new PropertyChangedCallback(CheckBoxStateChanged)));

        //Define Dependancy properties with extended set and get 
        public Brush Icon
        {
            get { return (Brush)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public string Button1Text
        {
            get { return (string)GetValue(Button1TextProperty); }
            set { SetValue(Button1TextProperty, value); }
        }

        public string Button2Text
        {
            get { return (string)GetValue(Button2TextProperty); }
            set { SetValue(Button2TextProperty, value); }
        }

        public Visibility Button1Visibility
        {
            get { return (Visibility)GetValue(Button1VisibilityProperty); }
            set { SetValue(Button1VisibilityProperty, value); }
        }

        public Visibility Button2Visibility
        {
            get { return (Visibility)GetValue(Button2VisibilityProperty); }
            set { SetValue(Button2VisibilityProperty, value); }
        }
        public Visibility CheckboxVisibility
        {
            get { return (Visibility)GetValue(CheckboxVisibilityProperty); }
            set { SetValue(CheckboxVisibilityProperty, value); }
        }

        public string CheckboxText
        {
            get { return (string)GetValue(CheckboxTextProperty); }
            set { SetValue(CheckboxTextProperty, value); }
        }

        public bool CheckboxChecked
        {
            get { return (bool)GetValue(CheckboxCheckedProperty); }
            set { SetValue(CheckboxCheckedProperty, value); }
        }

        //Declare Routed Events
        public static readonly RoutedEvent OnClickedButton1Event = EventManager.RegisterRoutedEvent(
           "OnClickedButton1", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupWindow));
        /// <summary>
        /// Direct routing means only handlers attached to this PopupWindow receive these events;
        /// they do not bubble to parent elements.
        /// </summary>
        public static readonly RoutedEvent OnClickedButton2Event = EventManager.RegisterRoutedEvent(
           "OnClickedButton2", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupWindow));
        public static readonly RoutedEvent OnClickedCheckBoxEvent = EventManager.RegisterRoutedEvent(
           "OnClickedCheckBox", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupWindow));

        /// <summary>
        /// Forwarding add and remove to AddHandler and RemoveHandler lets XAML attach handlers to
        /// these events by attribute like ordinary routed events.
        /// </summary>
        public event RoutedEventHandler OnClickedButton1
        {
            add
            {
                base.AddHandler(OnClickedButton1Event, value);
            }
            remove
            {
                base.RemoveHandler(OnClickedButton1Event, value);
            }
        }
        public event RoutedEventHandler OnClickedButton2
        {
            add
            {
                base.AddHandler(OnClickedButton2Event, value);
            }
            remove
            {
                base.RemoveHandler(OnClickedButton2Event, value);
            }
        }

        public event RoutedEventHandler OnClickedCheckBox
        {
            add
            {
                base.AddHandler(OnClickedCheckBoxEvent, value);
            }
            remove
            {
                base.RemoveHandler(OnClickedCheckBoxEvent, value);
            }
        }

        //Declare Routed Command
        public static readonly DependencyProperty ClickedCommandProperty =
            DependencyProperty.Register("ClickedCommand",
                                        typeof(ICommand),
                                        typeof(PopupWindow),
                                        new UIPropertyMetadata(null));

        public ICommand ClickedCommand
        {
            get { return (ICommand)GetValue(ClickedCommandProperty); }
            set { SetValue(ClickedCommandProperty, value); }
        }

        //Define storyboards
        private Storyboard storyboardFadeIn;
        private Storyboard storyboardFadeOut;
        /// <summary>
        /// This is true from the start of a fade-out until the collapse that follows it.
        /// </summary>
        private bool storyboardFadeOutInitiated;

        //Constructor
        public PopupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Once the control is loaded, setting Collapsed here runs through
        /// PopupControl_IsVisibleChanged and becomes a fade-out. Before Loaded, the panel collapses
        /// at once.
        /// </summary>
        public void CloseWindow()
        {
            this.Visibility = Visibility.Collapsed;
        }

        //Event Handlers
        #region Loaded Event

        private void PopupControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Keep the window collapsed if it is already collapsed
            if (this.Visibility == Visibility.Collapsed)
            {
                this.Visibility = Visibility.Collapsed;
            }
            //------------------------------
            //Load the story boards for the effects
            Grid theGrid = PopupControl.Template.FindName("gridMain", PopupControl) as Grid;
            // This requires the template to contain a Grid named gridMain holding both
            // storyboards; FindResource throws if a key is missing.
            storyboardFadeIn = (Storyboard)theGrid.FindResource("storyboardFadeIn");
            storyboardFadeOut = (Storyboard)theGrid.FindResource("storyboardFadeOut");
            storyboardFadeOut.Completed += new System.EventHandler(storyboardFadeOut_Completed);
            // Visibility changes before Loaded are ignored by PopupControl_IsVisibleChanged, so a
            // panel that is already visible starts its fade-in here.
            if (this.Visibility == Visibility.Visible)
            {
                storyboardFadeIn.Begin();
            }
        }
        #endregion

        #region Clicked Event Handlers
        private void button1_Clicked(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(PopupWindow.OnClickedButton1Event));
        }

        private void button2_Clicked(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(PopupWindow.OnClickedButton2Event));
        }
        #endregion

        #region Private Event Handlers
        private void PopupControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Until Loaded has run the storyboards are null, so nothing is animated.
            if (this.IsLoaded)
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // When the flag is set, this Visible is the re-show done by the fade-out path
                    // below, and starting a fade-in would cut the fade-out short.
                    if (storyboardFadeOutInitiated == false)
                    {
                        storyboardFadeIn.Begin();
                    }
                }
                else
                {
                    if (storyboardFadeOutInitiated == false)
                    {
                        storyboardFadeOutInitiated = true;
                        // Trace: a Collapsed request arrives with the flag false, so the flag is
                        // set and the panel is set Visible again. That raises this handler once
                        // more in the Visible branch, where the fade-in is skipped. The fade-out
                        // then plays, and its Completed handler collapses the panel.
                        this.Visibility = Visibility.Visible;
                        storyboardFadeOut.Begin();
                    }
                    else
                    {
                        // This second non-visible change comes from the Completed handler's
                        // collapse. Clearing the flag lets the next close fade out again.
                        storyboardFadeOutInitiated = false;
                    }
                }
            }

        }
        #endregion

        #region Checkbox State changed event handlers

        /// <summary>
        /// A static callback receives the owner as DependencyObject, so it is cast back in order to
        /// raise the event on the right instance.
        /// </summary>
        private static void CheckBoxStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupWindow pw = (PopupWindow)d;
            pw.RaiseEvent(new RoutedEventArgs(PopupWindow.OnClickedCheckBoxEvent));
        }
        #endregion

        //******** Private Members ***********
        #region Storyboard Completed

        void storyboardFadeOut_Completed(object sender, System.EventArgs e)
        {
            // The flag is still true at this point, so the change this causes takes the reset
            // branch rather than starting another fade-out.
            this.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
