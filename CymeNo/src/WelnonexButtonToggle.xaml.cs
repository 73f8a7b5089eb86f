/*
 * Shows a button that switches between two colour-and-caption pairs. IsToggled picks the pair:
 * false shows ColourStateOne with TextStateOne, and true shows ColourStateTwo with TextStateTwo.
 * The chosen pair is copied into the private CurrentColour and CurrentText, which the markup binds
 * to. The copy happens on Loaded and whenever IsToggled changes, and each click flips IsToggled
 * and then raises the direct OnClicked event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CymeNo
{
    public partial class WelnonexButtonToggle : UserControl
    {
        public static DependencyProperty ColourStateOneProperty = DependencyProperty.Register("ColourStateOne", typeof(Brush), typeof(WelnonexButtonToggle), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0x58, 0x59, 0x5b))));
        public static DependencyProperty ColourStateTwoProperty = DependencyProperty.Register("ColourStateTwo", typeof(Brush), typeof(WelnonexButtonToggle), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0xbf, 0x0a, 0x0a))));
        /// <summary>
        /// The change callback fires only when the value really differs. Leaving false on a fresh
        /// control fires nothing, which is why the Loaded handler also applies the pair.
        /// </summary>
        public static DependencyProperty IsToggledProperty = DependencyProperty.Register("IsToggled", typeof(Boolean), typeof(WelnonexButtonToggle), new PropertyMetadata(false, OnToggledPropertyChanged));
        public static DependencyProperty TextStateOneProperty = DependencyProperty.Register("TextStateOne", typeof(string), typeof(WelnonexButtonToggle), new PropertyMetadata("Disabled"));
        public static DependencyProperty TextStateTwoProperty = DependencyProperty.Register("TextStateTwo", typeof(string), typeof(WelnonexButtonToggle), new PropertyMetadata("Enabled"));
        /// <summary>
        /// Before Loaded, CurrentColour starts as white rather than ColourStateOne, and CurrentText
        /// starts as Disabled. The button shows these until the Loaded handler copies in the real
        /// pair.
        /// </summary>
        private static DependencyProperty CurrentColourProperty = DependencyProperty.Register("CurrentColour", typeof(Brush), typeof(WelnonexButtonToggle), new PropertyMetadata(Brushes.White));
        private static DependencyProperty CurrentTextProperty = DependencyProperty.Register("CurrentText", typeof(string), typeof(WelnonexButtonToggle), new PropertyMetadata("Disabled"));

        public static readonly RoutedEvent OnClickedEvent = EventManager.RegisterRoutedEvent("OnClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexButtonToggle));

        public Brush ColourStateOne
        {
            get
            {
                return (Brush)GetValue(ColourStateOneProperty);
            }
            set
            {
                SetValue(ColourStateOneProperty, value);
            }
        }

        public Brush ColourStateTwo
        {
            get
            {
                return (Brush)GetValue(ColourStateTwoProperty);
            }
            set
            {
                SetValue(ColourStateTwoProperty, value);
            }
        }

        public Boolean IsToggled
        {
            get
            {
                return (Boolean)GetValue(IsToggledProperty);
            }
            set
            {
                SetValue(IsToggledProperty, value);
            }
        }

        public String TextStateOne
        {
            get
            {
                return (String)GetValue(TextStateOneProperty);
            }
            set
            {
                SetValue(TextStateOneProperty, value);
            }
        }

        public String TextStateTwo
        {
            get
            {
                return (String)GetValue(TextStateTwoProperty);
            }
            set
            {
                SetValue(TextStateTwoProperty, value);
            }
        }

        private Brush CurrentColour
        {
            get
            {
                return (Brush)GetValue(CurrentColourProperty);
            }
            set
            {
                SetValue(CurrentColourProperty, value);
            }
        }

        private string CurrentText
        {
            get
            {
                return (string)GetValue(CurrentTextProperty);
            }
            set
            {
                SetValue(CurrentTextProperty, value);
            }
        }

        public event RoutedEventHandler OnClicked
        {
            add
            {
                base.AddHandler(WelnonexButtonToggle.OnClickedEvent, value);
            }
            remove
            {
                base.RemoveHandler(WelnonexButtonToggle.OnClickedEvent, value);
            }
        }

        public WelnonexButtonToggle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes the same choice as the change callback. It is needed because the current values
        /// start from their own defaults. Loaded can run again when the control is added back to a
        /// tree, and each run copies the pair again.
        /// </summary>
        private void WelnonexToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsToggled)
            {
                CurrentColour = ColourStateTwo;
                CurrentText = TextStateTwo;
            }
            else
            {
                CurrentColour = ColourStateOne;
                CurrentText = TextStateOne;
            }
        }

        /// <summary>
        /// CurrentColour and CurrentText are set only here and in the Loaded handler. A change to
        /// ColourStateOne or to the texts after loading therefore shows only at the next toggle or
        /// reload. For example, toggling to true with the defaults shows TextStateTwo, which is
        /// Enabled.
        /// </summary>
        private static void OnToggledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelnonexButtonToggle welnonexButtonToggle = (WelnonexButtonToggle)d;
            if (welnonexButtonToggle.IsToggled)
            {
                welnonexButtonToggle.CurrentColour = welnonexButtonToggle.ColourStateTwo;
                welnonexButtonToggle.CurrentText = welnonexButtonToggle.TextStateTwo;
            }
            else
            {
                welnonexButtonToggle.CurrentColour = welnonexButtonToggle.ColourStateOne;
                welnonexButtonToggle.CurrentText = welnonexButtonToggle.TextStateOne;
            }
        }

        private void buttonToggle_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsToggled runs the change callback synchronously. By the time OnClicked is
            // raised, the colour and caption already show the new state.
            IsToggled = !IsToggled;
            this.RaiseEvent(new RoutedEventArgs(OnClickedEvent));
        }
    }
}
