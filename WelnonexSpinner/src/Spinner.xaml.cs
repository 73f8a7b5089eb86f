/*
 * A plain busy indicator: an arc that turns round a ring. It starts turning when it loads, so a
 * spinner that is only shown and hidden by a container or a binding turns whenever it can be seen.
 * Stop halts it and collapses it; Start shows it and sets it turning again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelnonexSpinner
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        /// <summary>
        /// False once Stop has run, so loading a stopped spinner leaves it stopped.
        /// </summary>
        private bool Started = true;

        public Spinner()
        {
            InitializeComponent();
        }

        public void Start()
        {
            Visibility = Visibility.Visible;
            Turn(true);
        }

        public void Stop()
        {
            Turn(false);
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves the visibility alone, so a container or binding may still show and hide it.
        /// </summary>
        private void SpinnerControl_Loaded(object sender, RoutedEventArgs e)
        {
            Turn(Started);
        }

        private void Turn(bool on)
        {
            Started = on;
            // One turn a second, for as long as it runs.
            rotationSpinner.BeginAnimation(RotateTransform.AngleProperty, on ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null);
        }
    }
}
