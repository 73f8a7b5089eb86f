/*
 * Shows a button with an icon and a caption, and reports clicks in two ways: the OnClicked routed
 * event and the bound ClickedCommand with its ClickedCommandParameter. Icon changes, from the
 * setter, the change callback or the Loaded handler, all go through UpdateIcon. UpdateIcon turns
 * the enum value into a drawing brush held in the private CurrentIcon, which the markup's
 * rectangle binds to. Text changes go through UpdateText, which rewrites escaped line breaks
 * before the bound text block shows them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CymeNo
{
    public partial class WelnonexButton : UserControl
    {
        /// <summary>
        /// Each member except None has a case in UpdateIcon that looks up a resource keyed
        /// WelnonexIcon plus the member's name. None is the starting value and leaves the button
        /// without an icon.
        /// </summary>
        public enum IconBrushes
        {
            None,
            Command,
            Document,
            Tools,
            Information,
            Statistics,
            Refresh,
            Save,
            Loop,
            Zone,
            Angle,
            Validate,
            Import,
            Export,
            Camera,
            Pencil,
            Disconnect,
            Exit,
        }

        public static DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(IconBrushes), typeof(WelnonexButton), new PropertyMetadata(new PropertyChangedCallback(OnIconPropertyChanged)));
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WelnonexButton), new PropertyMetadata(new PropertyChangedCallback(OnTextPropertyChanged)));
        /// <summary>
        /// Holds the brush chosen by UpdateIcon. The icon rectangle in markup binds to this
        /// property, so Icon itself never reaches the view directly.
        /// </summary>
        private static DependencyProperty CurrentIconProperty = DependencyProperty.Register("CurrentIcon", typeof(DrawingBrush), typeof(WelnonexButton), new PropertyMetadata());

        /// <summary>
        /// Direct routing means only handlers attached to this control receive OnClicked. The event
        /// does not bubble up to parent elements.
        /// </summary>
        public static readonly RoutedEvent OnClickedEvent = EventManager.RegisterRoutedEvent("OnClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexButton));
        public static readonly DependencyProperty ClickedCommandProperty = DependencyProperty.Register("ClickedCommand", typeof(ICommand), typeof(WelnonexButton), new UIPropertyMetadata((ICommand)null));
        public static readonly DependencyProperty ClickedCommandParameterProperty = DependencyProperty.Register("ClickedCommandParameter", typeof(object), typeof(WelnonexButton), new UIPropertyMetadata((object)null));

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
                // the value without going through this setter, so the callback is what covers
                // those cases.
                UpdateIcon();
            }
        }

        public String Text
        {
            get
            {
                return (String)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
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

        public event RoutedEventHandler OnClicked
        {
            add
            {
                base.AddHandler(WelnonexButton.OnClickedEvent, value);
            }
            remove
            {
                base.RemoveHandler(WelnonexButton.OnClickedEvent, value);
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
        /// Wired to the inner button's Click event. WPF raises Click before it executes the bound
        /// ClickedCommand, so OnClicked handlers run before the command does.
        /// </summary>
        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(OnClickedEvent));
        }

        public WelnonexButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reruns both updates once the control is in the element tree. FindResource searches
        /// upward through that tree, and default values never fire a change callback, so an icon or
        /// text that was never processed gets handled here.
        /// </summary>
        private void WelnonexButtonControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateText();
            UpdateIcon();
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelnonexButton welnonexButton = (WelnonexButton)d;
            welnonexButton.UpdateText();
        }

        private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelnonexButton welnonexButton = (WelnonexButton)d;
            welnonexButton.UpdateIcon();
        }

        /// <summary>
        /// Maps Icon to a brush by resource key, so Icon = Save looks up WelnonexIconSave. None, or
        /// any value without a case, clears CurrentIcon and the rectangle draws nothing. Adding an
        /// enum member needs both a case here and a matching resource.
        /// </summary>
        private void UpdateIcon()
        {
            switch (Icon)
            {
                case IconBrushes.Command:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconCommand");
                    break;
                case IconBrushes.Document:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconDocument");
                    break;
                case IconBrushes.Tools:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconTools");
                    break;
                case IconBrushes.Information:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconInformation");
                    break;
                case IconBrushes.Statistics:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconStatistics");
                    break;
                case IconBrushes.Refresh:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconRefresh");
                    break;
                case IconBrushes.Save:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconSave");
                    break;
                case IconBrushes.Exit:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconExit");
                    break;
                case IconBrushes.Loop:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconLoop");
                    break;
                case IconBrushes.Zone:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconZone");
                    break;
                case IconBrushes.Angle:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconAngle");
                    break;
                case IconBrushes.Validate:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconValidate");
                    break;
                case IconBrushes.Import:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconImport");
                    break;
                case IconBrushes.Export:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconExport");
                    break;
                case IconBrushes.Camera:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconCamera");
                    break;
                case IconBrushes.Pencil:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconPencil");
                    break;
                case IconBrushes.Disconnect:
                    CurrentIcon = (DrawingBrush)FindResource("WelnonexIconDisconnect");
                    break;
                default:
                    CurrentIcon = null;
                    break;
            }
        }

        /// <summary>
        /// Turns each two-character sequence of backslash and r in Text into a real carriage
        /// return, so a caption written in markup as Save\rAll shows on two lines. Writing Text
        /// back raises OnTextPropertyChanged and re-enters this method. The second pass finds
        /// nothing to replace and the value stays equal, so no further callback fires. The value
        /// is written with SetCurrentValue, so a binding on Text stays in place.
        /// </summary>
        private void UpdateText()
        {
            if (Text != null)
            {
                SetCurrentValue(TextProperty, Text.Replace("\\r", "\r"));
            }
        }
    }
}
