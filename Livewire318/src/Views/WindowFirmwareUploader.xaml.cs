/*
 * Dialog that lets the user pick a firmware zip and passes its path to the view model, which runs
 * the upload for the given detector. The view model is created before InitializeComponent, so the
 * markup's bindings find it when they first resolve. Closing is refused while an upload runs.
 * Otherwise the dialog result tells the caller whether the upload succeeded.
 */
using Livewire318.Models;
using Livewire318.ViewModels;
using Microsoft.Win32;
using System;
using System.Windows;

namespace Livewire318.Views
{
    /// <summary>
    /// Interaction logic for WindowFirmwareUploader.xaml
    /// </summary>
    public partial class WindowFirmwareUploader : Window
    {
        public WindowFirmwareUploader(Detector CurrentDetector)
        {
            DataContext = new WindowFirmwareUploaderVM(CurrentDetector);                
            InitializeComponent();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();

            fd.Filter = "318 Firmware Zip (*.zip)|*.zip";
            fd.Multiselect = false;
            fd.Title = "318 Livewire - Select Firmware";
            fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // ShowDialog returns a nullable bool, and only an explicit true (a file was chosen)
            // passes the path on. Cancel gives false and changes nothing.
            if (fd.ShowDialog() == true)
            {
                ((WindowFirmwareUploaderVM)DataContext).FirmwareSelectedCommand.Execute(fd.FileName);               
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            WindowFirmwareUploaderVM VM = (WindowFirmwareUploaderVM)DataContext;

            // Setting Cancel keeps the window open, so the user must wait and then close again.
            if (VM.UploadInProgress)
            {                
                MessageBox.Show("Please wait for firmware upload to complete...\r", "Close Window", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Cancel = true;
            }
            else
            {
                // Any result other than Succeeded, including an upload that never started, gives
                // false to the caller of ShowDialog.
                if (VM.UploadResult == WindowFirmwareUploaderVM.UploadResults.Succeeded)
                    DialogResult = true;
                else
                    DialogResult = false;

                base.OnClosing(e);
            }
        }
    }
}
