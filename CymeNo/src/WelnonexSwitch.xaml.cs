/*
 * Draws a switch whose look follows the IsClosed property. The Loaded handler fetches two
 * storyboards from resources. After that, each change of IsClosed plays the close storyboard when
 * the value becomes true and the open storyboard when it becomes false. SwitchColour is bound in
 * markup to the rectangle's fill.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CymeNo
{
    public partial class WelnonexSwitch : UserControl
    {
        public static DependencyProperty IsClosedProperty = DependencyProperty.Register("IsClosed", typeof(Boolean), typeof(WelnonexSwitch), new PropertyMetadata(false, OnIsClosedPropertyChanged));
        public static DependencyProperty SwitchColourProperty = DependencyProperty.Register("SwitchColour", typeof(Brush), typeof(WelnonexSwitch), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0x58, 0x59, 0x5b))));


        /// <summary>
        /// Both fields are null until Loaded runs, which is why the change callback uses them only
        /// once the control is loaded.
        /// </summary>
        private Storyboard storyboardSwitchOpen;
        private Storyboard storyboardSwitchClose;

        public bool IsClosed
        {
            get
            {
                return (bool)GetValue(IsClosedProperty);
            }
            set
            {
                SetValue(IsClosedProperty, value);
            }
        }

        public Brush SwitchColour
        {
            get
            {
                return (Brush)GetValue(SwitchColourProperty);
            }
            set
            {
                SetValue(SwitchColourProperty, value);
            }
        }

        public WelnonexSwitch()
        {
            InitializeComponent();
        }

        private void SwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            storyboardSwitchOpen = (Storyboard)FindResource("StoryboardSwitchOpen");
            storyboardSwitchClose = (Storyboard)FindResource("StoryboardSwitchClose");
        }

        /// <summary>
        /// Runs only when IsClosed actually changes value. Before the control is loaded the new
        /// value is stored but no storyboard plays, so a value set in markup shows no transition at
        /// start-up.
        /// </summary>
        private static void OnIsClosedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelnonexSwitch welnonexSwitch = (WelnonexSwitch)d;
            if (welnonexSwitch.IsLoaded == true)
            {
                if (welnonexSwitch.IsClosed == true)
                {
                    welnonexSwitch.storyboardSwitchClose.Begin();
                }
                else
                {
                    welnonexSwitch.storyboardSwitchOpen.Begin();
                }
            }
        }
    }
}
