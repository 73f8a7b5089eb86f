/*
 * A plain gauge for one speed: a needle that sweeps from Minimum, at -120 degrees, to Maximum, at
 * +120 degrees, with the speed written beneath. Speeds outside the range hold the needle at its end.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelnonexGauges
{
    /// <summary>
    /// Interaction logic for Speedometer.xaml
    /// </summary>
    public partial class Speedometer : UserControl
    {
        public static DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(double), typeof(Speedometer), new PropertyMetadata(0.0, OnGaugePropertyChanged));
        public static DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(Speedometer), new PropertyMetadata(0.0, OnGaugePropertyChanged));
        public static DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(Speedometer), new PropertyMetadata(200.0, OnGaugePropertyChanged));

        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public Speedometer()
        {
            InitializeComponent();
        }

        private static void OnGaugePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Speedometer gauge = (Speedometer)d;
            if (gauge.Maximum > gauge.Minimum)
            {
                double share = (Math.Min(Math.Max(gauge.Speed, gauge.Minimum), gauge.Maximum) - gauge.Minimum) / (gauge.Maximum - gauge.Minimum);
                gauge.rotationNeedle.Angle = -120 + 240 * share;
            }
        }
    }
}
