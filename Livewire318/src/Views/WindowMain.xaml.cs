/*
 * Main window: it hosts the toolbar, a navigation frame and overlay popups, and takes WindowMainVM
 * from its markup as data context. At construction it hooks the process-wide unhandled exception
 * handler, puts the entry assembly version in its title, logs startup, and registers dialog
 * factories with the Mediator under string keys. Through those keys view models can open the
 * message box, terminal and firmware windows without referencing views. Each factory moves itself
 * onto the GUI dispatcher captured at registration. Toolbar clicks are routed by button name to
 * file dialogs, the authentication popup, the manual window or a screenshot.
 */
using WelnonexSpinner;
using Livewire318.Base;
using Livewire318.Controls;
using Livewire318.CustomTypes;
using Livewire318.Models;
using Livewire318.Utilities;
using Livewire318.ViewModels;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;

namespace Livewire318.Views
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window
    {
        /// <summary>
        /// Dispatcher of the thread that built this window, captured in RegisterWindows; the Show
        /// factories compare against it to decide whether to marshal.
        /// </summary>
        System.Windows.Threading.Dispatcher DispatcherGUI;
        /// <summary>
        /// Non-null only while the manual window is open; that window's Closed handler clears it.
        /// </summary>
        WindowProductManual ManWin;
    
		public WindowMain()
        {
            InitializeComponent();
            // Hooked on the AppDomain, so unhandled exceptions from any thread reach the handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Version ver = Assembly.GetEntryAssembly().GetName().Version;
            Title = string.Format("318 Livewire - Main Window (SW-036-{0}.{1})", ver.Major, ver.Minor);

            //Log if a authorisation has been set
            if (DebugLog.CheckAuthorisationKey())
                DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "***** Confidential information logging is enabled on this computer. *****");

            //Log the version of the software.
            DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "---------------------------------------------------");
            DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, Title);
            DebugLog.GeneralWriteLine(DebugLog.MessageType.INFO, "---------------------------------------------------");

            // Must run on the UI thread, because RegisterWindows records
            // Dispatcher.CurrentDispatcher as the GUI dispatcher.
            RegisterWindows();
        }

        private void popupConnection_Rendered(object sender, RoutedEventArgs e)
        {
            // Skipped in the designer so the view model's load command does not run at design
            // time.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ((WindowMainVM)DataContext).LoadedCommand.Execute(null);
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            const string sSource = "Application Error";
            const int EVENT_ID = 318;
            string sEvent;

            // Message and stack trace joined by a carriage return form the single entry written to
            // both logs.
            sEvent = string.Format("{0}\r{1}",ex.Message,ex.StackTrace);                   
            // Writes to the Windows event log under source Application Error with event ID 318,
            // then to the debug log, before the user is told.
            EventLog.WriteEntry(sSource, sEvent, EventLogEntryType.Error, EVENT_ID);
            DebugLog.GeneralWriteLine(DebugLog.MessageType.ERROR, sEvent);

            MessageBox.Show("Unfortunately due to unforeseen circumstances this application has to close.\r" +
                            "If this continues to occur please contact WELNONEX Systems." + Environment.NewLine + Environment.NewLine +
                            "(" + ex.Message + ")", "Runtime Error", MessageBoxButton.OK, MessageBoxImage.Error); 
        }

        /// <summary>
        /// Mediator keys are plain strings, so senders must use these exact names to reach a
        /// factory.
        /// </summary>
        private void RegisterWindows()
        {
            //Set dispatcher
            DispatcherGUI = Dispatcher.CurrentDispatcher;

            //Create Mediator stack
            Mediator.Instance.Register("MessageBox Window", ShowMessageBox);
            Mediator.Instance.Register("Terminal Window", ShowTerminalWindow);
            Mediator.Instance.Register("FirmwareUploader Window", ShowFirmwareWindow);
        }

        private object ShowMessageBox(object param) 
        {
            // Called from another thread, the method re-enters itself on the GUI thread through a
            // synchronous Invoke, so the caller blocks until the modal box closes.
            if (Dispatcher.CurrentDispatcher == DispatcherGUI)
            {
                new WindowMessageBox((Alert)param)
                {
                    // Window.GetWindow(this) is this main window, so the dialog is modal to it and
                    // centred over it.
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
            }
            else
            {
                DispatcherGUI.Invoke(() => { ShowMessageBox(param); });
            }

            return null;
        }

        private object ShowTerminalWindow(object param)
        {
            // Same marshalling as ShowMessageBox; the parameter must be a Detector or the cast
            // throws.
            if (Dispatcher.CurrentDispatcher == DispatcherGUI)
            {
                new WindowTerminal((Detector)param)
                {
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
            }
            else
            {                
                DispatcherGUI.Invoke(() => { ShowTerminalWindow(param); });
            }

            return null;
        }

        private object ShowFirmwareWindow(object param)
        {
            // Holds the nullable bool from ShowDialog, true only when the upload succeeded.
            // The lambda below writes it so a caller on another thread gets the same result.
            object RetVal = null;

            if (Dispatcher.CurrentDispatcher == DispatcherGUI)
            {
                var Win318FirmwareUploader = new WindowFirmwareUploader((Detector)param);                
                Win318FirmwareUploader.Owner = Window.GetWindow(this);
                RetVal = Win318FirmwareUploader.ShowDialog();
            }
            else
            {      
                DispatcherGUI.Invoke(() => { RetVal = ShowFirmwareWindow(param); });                
            }

            return RetVal;
        }


        private void WelnonexButton_OnClicked(object sender, RoutedEventArgs e)
        {
            // Dispatch by element name. Toolbar buttons not listed here are not routed to this
            // handler.
            switch (((CymeNo.WelnonexButton)sender).Name)
            {
                case "WelnonexButtonImport":                    
                    OpenFileDialog fdImport = new OpenFileDialog();
                    fdImport.Filter = "Settings Files (.lsf)|*.lsf";
                    fdImport.FilterIndex = 0;
                    fdImport.AddExtension = true;

                    if (fdImport.ShowDialog() == true)
                    {
                        ((WindowMainVM)DataContext).ImportSettingsCommand.Execute(fdImport.FileName);
                    }
                    break;

                case "WelnonexButtonExport":                   
                    SaveFileDialog fdExport = new SaveFileDialog();
                    fdExport.Filter = "Settings Files (.lsf)|*.lsf";
                    fdExport.FilterIndex = 0;
                    fdExport.AddExtension = true;
                    
                    if (fdExport.ShowDialog() == true)
                    {                        
                        ((WindowMainVM)DataContext).ExportSettingsCommand.Execute(fdExport.FileName);
                    }
                    break;

                case "WelnonexButtonTerminal":
                    //Set the password required when in authentication mode
                    var Bytes = System.Convert.FromBase64String(System.Configuration.ConfigurationManager.AppSettings.Get("Password"));
                    popupAuthentication.RequiredPassword = Encoding.ASCII.GetString(Bytes);
                    // The popup is given the view model command and the parameter Terminal, to use
                    // once a valid password is entered.
                    popupAuthentication.ValidPasswordCommand = ((WindowMainVM)DataContext).AuthenticatedCommand;
                    popupAuthentication.ValidPasswordCommandParameter = "Terminal";
                    break;

                case "WelnonexButtonDocuments":
                    ShowProductManualWindow();                    
                    break;

                case "WelnonexButtonScreenshot":
                    TakeScreenshot();                    
                    break;
            }
        }

        private object ShowProductManualWindow()
        {
            //Only allow one Product Manual Window to open at a time
            if (ManWin == null)
            {
                ManWin = new WindowProductManual();
                ManWin.Owner = this;
                ManWin.Closed += (object sender, EventArgs e) =>
                {
                    ManWin = null;                  
                };

                ManWin.ShowDialog();
            }

            return ManWin;
        }

        /// <summary>
        /// Copies from the foreground window's device context an area sized by this window's
        /// ActualWidth and ActualHeight, then asks where to save it as PNG; cancelling the save
        /// discards the bitmap.
        /// </summary>
        private void TakeScreenshot()
        {
            //Create a new bitmap.
            using var bmpScreenshot = new System.Drawing.Bitmap((int)ActualWidth, (int)ActualHeight);
            // Create a graphics object from the bitmap.
            using var gfxScreenshot = System.Drawing.Graphics.FromImage(bmpScreenshot);

            // Take the screenshot from the upper left corner to the right bottom corner.
            IntPtr ptrFrom = gfxScreenshot.GetHdc();
            // GetWindowDC covers the whole window, including title bar and borders, so the copy
            // starts at the window's outer top-left corner.
            IntPtr hwndFrom = NativeMethods.GetForegroundWindow();
            IntPtr ptrTo   = NativeMethods.GetWindowDC(hwndFrom);
            NativeMethods.BitBlt(ptrFrom, 
                                 0, 
                                 0,
                                 (int)ActualWidth, 
                                 (int)ActualHeight, 
                                 ptrTo, 
                                 0, 
                                 0,
                                 NativeMethods.SRCCOPY);
            NativeMethods.ReleaseDC(hwndFrom, ptrTo);
            // The device context must be released before GDI+ uses the bitmap again, as Save does
            // below.
            gfxScreenshot.ReleaseHdc(ptrFrom);

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "318 Livewire - Save as...";
            saveFileDialog.Filter = "PNG (*.png)|*.png";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.DefaultExt = ".png";
            saveFileDialog.AddExtension = true;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // Save the screenshot to the specified path that the user has chosen.
            if (saveFileDialog.ShowDialog() == true)
            {
                bmpScreenshot.Save(saveFileDialog.FileName, ImageFormat.Png);
            }
        }
        
        private void frameNavigator_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // After each page load in the frame, focus returns to the toolbar grid, which the
            // markup makes focusable.
            gridToolbar.Focus();
        }

        
    }
}
