/*
 * Alert dialog that binds its title and description through DataContext set to itself. Once
 * loaded, it scales the description font with the window size and closes on OK or Return.
 */
using Livewire318.CustomTypes;
using System;
using System.Windows;
using System.Windows.Input;

namespace Livewire318.Views
{
    /// <summary>
    /// Interaction logic for WindowMessageBox.xaml
    /// </summary>
    public partial class WindowMessageBox : Window
    {
        /// <summary>
        /// Baseline size and font, captured once in Window_Loaded; Window_SizeChanged scales
        /// against them.
        /// </summary>
        double OriginalWidth, OriginalHeight, OriginalFontSize;

        public string AlertTitle { get; set; }
        public string AlertDescription { get; set; }

        public WindowMessageBox(Alert Content)
        {
            DataContext = this;

            // A null alert leaves the title empty and shows placeholder description text.
            if (Content == null)
            {
                AlertDescription = "[Insert Text Here]";
            }
            else
            {
                AlertTitle = Content.Title;     
                AlertDescription = Content.Description;            
            }

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OriginalWidth = ActualWidth;
            OriginalHeight = ActualHeight;
            OriginalFontSize = textBlockDescription.FontSize;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before Loaded the baselines are still zero, and dividing by them would give infinity
            // or NaN, so scaling waits until they are set.
            if (IsLoaded)
            {
                double WidthScale = ActualWidth / OriginalWidth;
                double HeightScale = ActualHeight / OriginalHeight;
                // Example: a window resized from 450 by 250 to 900 by 300 gives scales 2 and 1.2;
                // the smaller, 1.2, is used so the text grows by 20% and still fits the tighter
                // dimension.
                double SmallerScale = Math.Min(WidthScale, HeightScale);

                textBlockDescription.FontSize = OriginalFontSize * SmallerScale;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Close();
            }
        }
    }
}
