/*
 * Provides an icon-only button that keeps an on/off state. Each click flips IsToggled and then
 * raises the OnClicked routed event, while the inner button's ClickedCommand binding runs
 * separately with ClickedCommandParameter. Icon changes and the Loaded handler both call
 * UpdateIcon, which looks up a drawing brush and stores it in CurrentIcon for the markup to show.
 * IsToggled and GroupName are stored values with no change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CymeNo
{
    public partial class WelnonexButtonWithRadio : UserControl
    {
        /// <summary>
        /// None is the starting value and shows no icon. Every other member maps to a resource key
        /// made of WelnonexIconInv plus its name.
        /// </summary>
        public enum IconBrushes
        {
            None,
            Car,
            Cross,
            Exclamation,
            Heart,
            Traffic,
            Speaker,
        }

        public static DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(IconBrushes), typeof(WelnonexButtonWithRadio), new PropertyMetadata(new PropertyChangedCallback(OnIconPropertyChanged)));
        private static DependencyProperty CurrentIconProperty = DependencyProperty.Register("CurrentIcon", typeof(DrawingBrush), typeof(WelnonexButtonWithRadio), new PropertyMetadata());
        /// <summary>
        /// This property has no change callback and nothing in this control's markup binds to it.
        /// It only records the state that clicks flip.
        /// </summary>
        public static DependencyProperty IsToggledProperty = DependencyProperty.Register("IsToggled", typeof(Boolean), typeof(WelnonexButtonWithRadio), new PropertyMetadata(false));
        public static DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(String), typeof(WelnonexButtonWithRadio), new PropertyMetadata(""));

        public static readonly RoutedEvent OnClickedEvent = EventManager.RegisterRoutedEvent("OnClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexButtonWithRadio));
        public static readonly DependencyProperty ClickedCommandProperty = DependencyProperty.Register("ClickedCommand", typeof(ICommand), typeof(WelnonexButtonWithRadio), new UIPropertyMetadata((ICommand)null));
        public static readonly DependencyProperty ClickedCommandParameterProperty = DependencyProperty.Register("ClickedCommandParameter", typeof(object), typeof(WelnonexButtonWithRadio), new UIPropertyMetadata((object)null));

        public IconBrushes Icon
        {
            get
            {
                return (IconBrushes)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
                // UpdateIcon runs here as well as in the change callback. Bindings and styles set
                // the value without going through this setter, so the callback covers those cases.
                UpdateIcon();
            }
        }

        private DrawingBrush CurrentIcon
        {
            get
            {
                return (DrawingBrush)GetValue(CurrentIconProperty);
            }
            set
            {
                SetValue(CurrentIconProperty, value);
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

        public string GroupName
        {
            get {
                return (string)GetValue(GroupNameProperty);

            }
            set
            {
                SetValue(GroupNameProperty, value);
            }
        }

        public event RoutedEventHandler OnClicked
        {
            add
            {
                base.AddHandler(WelnonexButtonWithRadio.OnClickedEvent, value);
            }
            remove
            {
                base.RemoveHandler(WelnonexButtonWithRadio.OnClickedEvent, value);
            }
        }

        public ICommand ClickedCommand
        {
            get
            {
                return (ICommand)this.GetValue(ClickedCommandProperty);
            }
            set
            {
                this.SetValue(ClickedCommandProperty, value);
            }
        }

        public object ClickedCommandParameter
        {
            get
            {
                return this.GetValue(ClickedCommandParameterProperty);
            }
            set
            {
                this.SetValue(ClickedCommandParameterProperty, value);
            }
        }

        /// <summary>
        /// The state flips before OnClicked is raised, so handlers read the new value. For example,
        /// a click on an untoggled button delivers IsToggled = true. Both steps happen before the
        /// inner button executes its bound command.
        /// </summary>
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            IsToggled = !IsToggled;
            this.RaiseEvent(new RoutedEventArgs(OnClickedEvent));
        }

        public WelnonexButtonWithRadio()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reruns the lookup once the control sits in the element tree, where FindResource can
        /// reach parent and application resources. It also covers an Icon left at None, which fires
        /// no change callback.
        /// </summary>
        private void WelnonexButtonWithRadio_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateIcon();
        }

        private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelnonexButtonWithRadio welnonexButtonWithRadio = (WelnonexButtonWithRadio)d;
            welnonexButtonWithRadio.UpdateIcon();
        }

        /// <summary>
        /// For example, Heart looks up WelnonexIconInvHeart. None, or any value without a case,
        /// sets CurrentIcon to null so the rectangle draws nothing.
        /// </summary>
        private void UpdateIcon()
        {
            switch (Icon)
            {
                case IconBrushes.Speaker:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvSpeaker");
                    break;
                case IconBrushes.Car:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvCar");
                    break;
                case IconBrushes.Cross:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvCross");
                    break;
                case IconBrushes.Exclamation:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvExclamation");
                    break;
                case IconBrushes.Heart:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvHeart");
                    break;
                case IconBrushes.Traffic:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInvTraffic");
                    break;
                default:
                    CurrentIcon = null;
                    break;

            }
        }

    }
}
