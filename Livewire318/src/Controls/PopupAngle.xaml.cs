/*
 * Lets the user preview a rotation of a graphic with a slider and commits it to the Angle property
 * only when Save is pressed. The Loaded handlers capture the grid, text block and slider from the
 * XAML. Slider moves change only the working value DisplayAngle and redraw the rotation and label,
 * so Angle keeps its old value until Save copies DisplayAngle into it and runs
 * SettingsChangedCommand. Showing this control shows the inner popupAngle panel, and when that
 * panel becomes invisible this control collapses too.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Livewire318.Controls
{
    /// <summary>
    /// Interaction logic for PopupAngle.xaml
    /// </summary>
    public partial class PopupAngle : UserControl
    {
        //Declare Members
        private int DisplayAngle;

        //Declare Controls
        private Grid RadarGraphic;
        /// <summary>
        /// These are filled in by the Loaded handlers below, in document order, so the slider comes
        /// last. OnAngleChanged leaves the display to Slider_Loaded until then.
        /// </summary>
        private TextBlock textBlockAngle;
        private Slider sliderAngle;

        //Declare Dependancy Properties
        public static DependencyProperty AngleProperty = DependencyProperty.Register(
            "Angle",
            typeof(int),
            typeof(PopupAngle),
            new PropertyMetadata(0, new PropertyChangedCallback(OnAngleChanged))
        );

        //Declare Dependancy properties with extended set and get 
        public int Angle
        {
            get { return (int)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        //Declare Routed Commands
        public static readonly DependencyProperty SettingsChangedCommandProperty =
                    DependencyProperty.Register("SettingsChangedCommand",
                                                typeof(ICommand),
                                                typeof(PopupAngle),
                                                new UIPropertyMetadata(null));

        /// <summary>
        /// This is optional: Save runs it with the string "AngleChanged" after Angle already holds
        /// the new value, and skips it when it is null.
        /// </summary>
        public ICommand SettingsChangedCommand
        {
            get { return (ICommand)GetValue(SettingsChangedCommandProperty); }
            set { SetValue(SettingsChangedCommandProperty, value); }
        }

        //Constructor
        public PopupAngle()
        {
            InitializeComponent();
        }

        #region Loaded Events

        private void gridDirection_Loaded(object sender, RoutedEventArgs e)
        {
            RadarGraphic = sender as Grid;
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockAngle = sender as TextBlock;
        }

        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            sliderAngle = (Slider)sender;
            // An Angle set before loading moves the slider now, which redraws the display.
            sliderAngle.Value = Angle;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Setting the slider here raises Slider_ValueChanged when the value differs, so an outside
        /// change to Angle also moves the slider and redraws the graphic.
        /// </summary>
        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //Cast the passed object to a PopupAngle object
            PopupAngle uc = (PopupAngle)d;

            //Update the Angle member
            uc.DisplayAngle = uc.Angle;
            if (uc.sliderAngle == null)
            {
                return;
            }
            uc.sliderAngle.Value = uc.Angle;

            //Update the Graphic Display Slider Control
            uc.UpdateDisplay();
        }

        /// <summary>
        /// Each time the control is shown, the working angle is reset to the committed Angle before
        /// the inner panel is made visible, which starts that panel's fade-in.
        /// </summary>
        private void AnglePopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                DisplayAngle = Angle;
                popupAngle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The inner panel turns invisible only after its fade-out has finished, so this control
        /// collapses at the end of that animation.
        /// </summary>
        private void popupAngle_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (popupAngle.IsVisible == false)
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The cast truncates the slider's double, so 45.7 becomes 45.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //Define the Reference to the Slider
            Slider mySlider = sender as Slider;

            //Define the Angle Vale
            DisplayAngle = (int)mySlider.Value;

            //Update the Display
            UpdateDisplay();
        }
        #endregion

        #region Private and Protected Declarations

        /// <summary>
        /// A new TransformGroup replaces the previous RenderTransform on every call, so rotations
        /// never add up: a DisplayAngle of 45 always gives a 45 degree turn and the label "45°".
        /// </summary>
        private void UpdateDisplay()
        {
            //Create a transform which will be applied
            RotateTransform rotation = new RotateTransform();

            //Set the Rotation value
            rotation.Angle = DisplayAngle;

            //Add the trandform to a grouped transform
            TransformGroup group = new TransformGroup();

            //Add the rotation transform
            group.Children.Add(rotation);

            //Link the tranform to the Graphic
            RadarGraphic.RenderTransform = group;

            //Update the Text box
            textBlockAngle.Text = string.Format("{0}°", DisplayAngle);
        }

        #endregion Event Handlers

        #region Routed Events

        private void popupAngle_OnClickedButtonSave(object sender, RoutedEventArgs e)
        {
            // Assigning Angle first means the command's receiver already sees the new value.
            Angle = DisplayAngle;
            if(SettingsChangedCommand != null)
            {
                SettingsChangedCommand.Execute("AngleChanged");
            }
            popupAngle.CloseWindow();
        }

        private void popupAngle_OnClickedButtonCancel(object sender, RoutedEventArgs e)
        {
            popupAngle.CloseWindow();
            // Resetting the slider raises Slider_ValueChanged, which puts DisplayAngle and the
            // graphic back to the committed Angle and discards the unsaved preview.
            sliderAngle.Value = Angle;
        }

        #endregion
    }
}
