/*
 * A small panel over the document that tells what the viewer is doing and how far it has got: Text
 * names the work and ProgressValue, from 0 to 100, fills the bar. The viewer shows and hides it.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalnoVia
{
    /// <summary>
    /// Interaction logic for ProgressDisplay.xaml
    /// </summary>
    public partial class ProgressDisplay : UserControl
    {
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ProgressDisplay), new PropertyMetadata(string.Empty));
        public static DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(ProgressDisplay), new PropertyMetadata(0.0));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public ProgressDisplay()
        {
            InitializeComponent();
        }
    }
}
