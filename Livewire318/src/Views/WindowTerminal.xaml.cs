/*
 * Terminal window for a detector that tells its view model whenever a close is attempted.
 */
using Livewire318.Models;
using Livewire318.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace Livewire318.Views
{
    /// <summary>
    /// Interaction logic for WindowTerminal.xaml
    /// </summary>
    public partial class WindowTerminal : Window
    {			
		public WindowTerminal(Detector CurrentDetector)
        {           
            DataContext = new WindowTerminalVM(CurrentDetector);                
            InitializeComponent();
        }
        /// <summary>
        /// The closing command runs on every close attempt; the event is never cancelled here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            WindowTerminalVM VM = (WindowTerminalVM)DataContext;
            VM.WindowClosingCommand.Execute(null);

        }
    }
}
