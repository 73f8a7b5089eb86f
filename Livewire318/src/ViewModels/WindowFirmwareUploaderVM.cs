/*
 * Finds and checks firmware packages, then drives a detector through an update. At construction,
 * and whenever a package is chosen, ExtractAndVerifyFirmware unpacks a zip into a temp folder
 * of its own. It searches the package's text files for the unit's version family to derive
 * FirmwareVersionNew, and records the first .welnonex file as FirmwareFilePath; CanUpload follows the
 * outcome. Starting an upload runs a BackgroundWorker that reboots, erases, streams the .welnonex file
 * line by line and boot-tests, each step only after the previous one succeeds. Log lines from the
 * worker are marshalled to the GUI dispatcher captured in the constructor, and the completion
 * handler resets the flags and records UploadResult.
 */
using ComsLibrary;
using static ComsLibrary.Connection;
using Ionic.Zip;
using Livewire318.Base;
using Livewire318.CustomTypes;
using Livewire318.Models;
using Livewire318.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Livewire318.ViewModels
{
    class WindowFirmwareUploaderVM : PropertyChangedNotifier
    {
        #region Private Fields

        /// <summary>
        /// Resolved once from the process's current directory when the type initialises, so a later
        /// change of working directory does not move it. The constructor creates it if absent and
        /// scans only its top level for .zip packages.
        /// </summary>
        private static readonly string StandardFirmwareDirectory = String.Format(@"{0}\Firmware", Directory.GetCurrentDirectory());
        /// <summary>
        /// Replaced in the constructor by the detector's version. ExtractAndVerifyFirmware cuts it
        /// at the last hyphen, so it must contain one.
        /// </summary>
        private string _FirmwareVersionCurrent = "MI-151-X";
        private string _FirmwareVersionNew = "MI-151-X";
        private bool _canUpload;
        private bool _uploadInProgress;
        private int _progressPercentage;
        private RelayCommand _ButtonClickCommand;
        private RelayCommand _FirmwareSelectedCommand;
        /// <summary>
        /// Captured in the constructor so AddOutputMessage can tell whether it runs on the thread
        /// that created this view model, and marshal to that thread if not.
        /// </summary>
        private Dispatcher dispatcherGUI;
        private Detector DetectorHandler;
        /// <summary>
        /// Log lines shown to the user; it is only changed through AddOutputMessage, which moves
        /// every change onto the GUI thread.
        /// </summary>
        public ObservableCollection<JaltaVia.TerminalLine> _OutputMessages = new ObservableCollection<JaltaVia.TerminalLine>();        
        private string _firmwareFilePath = "";
        /// <summary>
        /// Stays NotAttempted until the first upload finishes, then becomes Succeeded or Failed.
        /// </summary>
        private UploadResults _uploadResult = UploadResults.NotAttempted;
        #endregion

        #region Public Enums
        public enum UploadResults
        {
            Succeeded,
            Failed,
            NotAttempted
        }
        #endregion

        #region Public Properties

        public ICommand ButtonClickCommand
        {
            get
            {
                if (_ButtonClickCommand == null)
                {
                    _ButtonClickCommand = new RelayCommand(ProcessButtonClickCommand);
                }

                return _ButtonClickCommand;
            }
        }

        public ICommand FirmwareSelectedCommand
        {
            get
            {
                if (_FirmwareSelectedCommand == null)
                {
                    _FirmwareSelectedCommand = new RelayCommand(ProcessFirmwareSelectedCommand);
                }

                return _FirmwareSelectedCommand;
            }
        }

        public string FirmwareVersionCurrent
        {
            get { return _FirmwareVersionCurrent; }
            set { _FirmwareVersionCurrent = value; RaisePropertyChanged("FirmwareVersionCurrent"); }
        }


        public string FirmwareVersionNew
        {
            get { return _FirmwareVersionNew; }
            set { _FirmwareVersionNew = value; RaisePropertyChanged("FirmwareVersionNew"); }
        }

        public bool CanUpload
        {
            get { return _canUpload; }
            set { _canUpload = value; RaisePropertyChanged("CanUpload"); }
        }


        public bool UploadInProgress
        {
            get { return _uploadInProgress; }
            set { _uploadInProgress = value; RaisePropertyChanged("UploadInProgress"); }
        }

        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set { _progressPercentage = value; RaisePropertyChanged("ProgressPercentage"); }
        }


        public ObservableCollection<JaltaVia.TerminalLine> OutputMessages
        {
            get { return _OutputMessages; }
            set { _OutputMessages = value; }
        }

        public String FirmwareFilePath
        {
            get { return _firmwareFilePath; }
            set { _firmwareFilePath = value; RaisePropertyChanged("FirmwareFilePath"); }
        }

        public UploadResults UploadResult
        {
            get { return _uploadResult; }
            set { _uploadResult = value; RaisePropertyChanged("UploadResult"); }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Must run on the GUI thread, because the calling thread's dispatcher is captured for
        /// later marshalling. Every .zip in the firmware folder is verified in turn, and CanUpload
        /// becomes true if at least one passes. Each verification can overwrite FirmwareVersionNew
        /// and FirmwareFilePath, so later packages in the listing overwrite what earlier ones set.
        /// </summary>
        public WindowFirmwareUploaderVM(Detector CurrentDetector)
        {
            DetectorHandler = CurrentDetector;

            dispatcherGUI = Dispatcher.CurrentDispatcher;

            // Set before the scan because ExtractAndVerifyFirmware matches packages against this
            // version.
            FirmwareVersionCurrent = DetectorHandler.FirmwareVersion;

            if (!Directory.Exists(StandardFirmwareDirectory))
            {
                Directory.CreateDirectory(StandardFirmwareDirectory);
            }

            String[] Files = Directory.GetFiles(StandardFirmwareDirectory, "*.zip", SearchOption.TopDirectoryOnly);

            foreach (String S in Files)
            {
                if(ExtractAndVerifyFirmware(S))
                {
                    CanUpload = true;
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Off the GUI thread it re-queues itself on the dispatcher with BeginInvoke and returns at
        /// once, so the worker never waits. Queued calls run in the order they were posted.
        /// </summary>
        private void AddOutputMessage(String Message, Boolean isPrompt)
        {
            //Ensure properties are called from GUI thread
            if (Thread.CurrentThread != dispatcherGUI.Thread)
            {
                dispatcherGUI.BeginInvoke(new Action(() => AddOutputMessage(Message, isPrompt)));
                return;
            }
            OutputMessages.Add(new JaltaVia.TerminalLine() { IsCommand = isPrompt, Text = Message });
        }

        /// <summary>
        /// param is expected to be the chosen file path. A non-string gives null, which File.Exists
        /// rejects, so it ends as an invalid file with CanUpload false and an error alert.
        /// </summary>
        private void ProcessFirmwareSelectedCommand(object param)
        {
            String FilePath = param as String;

            if (ExtractAndVerifyFirmware(FilePath))
            {                
                CanUpload = true;
            }
            else
            {
                CanUpload = false;
                
                Alert MessageAlert = new Alert("Error", "Firmware file invalid or corrupt.");
                Mediator.Instance.SendMessage("MessageBox Window", MessageAlert);
            }
        }

        /// <summary>
        /// Only the "Start" parameter does anything. CanUpload is cleared and UploadInProgress set
        /// before the worker starts. Both are restored in bwUpload_RunWorkerCompleted, which
        /// BackgroundWorker raises on the thread that started it.
        /// </summary>
        private void ProcessButtonClickCommand(object param)
        {
            String ButtonClicked = param as String;            
            
            if (ButtonClicked == "Start")
            {
                CanUpload = false;
                UploadInProgress = true;

                BackgroundWorker bw = new BackgroundWorker();

                bw.DoWork += bwUpload_DoWork;
                bw.RunWorkerCompleted += bwUpload_RunWorkerCompleted;                
                bw.RunWorkerAsync();
                return;
            }
        }


        /// <summary>
        /// Returns true only when some line of a top-level .txt file names the detector's version
        /// family and the package holds at least one top-level .welnonex file. Example: current version
        /// MI-151-X gives the family MI-151, and a line containing MI-151-07 yields
        /// FirmwareVersionNew MI-151-07. A file that is not a readable zip throws ZipException,
        /// which is swallowed and gives false; other exceptions propagate.
        /// </summary>
        private bool ExtractAndVerifyFirmware(String ZipFilePath)
        {
            Boolean VersionVerified = false;

            // Drops everything from the last hyphen on, so MI-151-X becomes MI-151. A version
            // without a hyphen makes Remove(-1) throw ArgumentOutOfRangeException.
            String CurrentVersion = FirmwareVersionCurrent.Remove(FirmwareVersionCurrent.LastIndexOf('-'));

            if (File.Exists(ZipFilePath))
            {
                    try
                    {
                    using (ZipFile zip = ZipFile.Read(ZipFilePath))
                    {
                        // Each package has its own folder under the user's temp path, so checking
                        // another package leaves the files of one already verified in place. It
                        // is deleted first so files from an earlier check cannot be mistaken for
                        // this one's.
                        String ExtractPath = String.Format(@"{0}Firmware318\{1}", Path.GetTempPath(), Path.GetFileNameWithoutExtension(ZipFilePath));

                        if(Directory.Exists(ExtractPath))
                        {
                            Directory.Delete(ExtractPath, true);
                        }

                        zip.ExtractAll(ExtractPath, ExtractExistingFileAction.OverwriteSilently);

                        String[] TxtFiles = Directory.GetFiles(ExtractPath, "*.txt", SearchOption.TopDirectoryOnly);


                        // Every line of every text file is checked, and later matches overwrite
                        // FirmwareVersionNew, so the last match in listing order decides the
                        // version shown.
                        foreach (String T in TxtFiles)
                        {
                            StreamReader sr = new StreamReader(T);

                            String line = "";
                            while ((line = sr.ReadLine()) != null)
                            {
                                //MI-151-X
                                if (line.Contains(CurrentVersion))
                                {
                                    // Adding 7 moves past the six characters of MI-151 and the
                                    // separator after them. Only digits among the next two
                                    // characters are kept: MI-151-07 gives 07, and MI-151-7a gives
                                    // 7.
                                    int VersionIndexStart = line.IndexOf(CurrentVersion) + 7;
                                    String SuffixString = "";

                                    // Stops at the end of the line, so a match with nothing after
                                    // it gives an empty suffix and a version ending in a hyphen.
                                    for (int i = VersionIndexStart; i < VersionIndexStart + 2 && i < line.Length; i++)
                                    {
                                        int temp;
                                        if (Int32.TryParse(line[i].ToString(), NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out temp))
                                        {
                                            SuffixString += line[i].ToString();
                                        }
                                    }

                                    FirmwareVersionNew = CurrentVersion + '-' + SuffixString;
                                    VersionVerified = true;
                                    continue;
                                }
                                //MI151
                                else if (line.Contains(CurrentVersion.Replace("-", "")))
                                {
                                    // Fallback for packages that write the family without hyphens,
                                    // e.g. MI151. Adding 6 passes its five characters and one
                                    // separator, so MI151_12 yields 12, and the version is still
                                    // reported in hyphenated form as MI-151-12.
                                    int VersionIndexStart = line.IndexOf(CurrentVersion.Replace("-", "")) + 6;
                                    String SuffixString = "";

                                    for (int i = VersionIndexStart; i < VersionIndexStart + 2 && i < line.Length; i++)
                                    {
                                        int temp;
                                        if (Int32.TryParse(line[i].ToString(), NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out temp))
                                        {
                                            SuffixString += line[i].ToString();
                                        }
                                    }

                                    FirmwareVersionNew = CurrentVersion + '-' + SuffixString;
                                    VersionVerified = true;
                                    continue;
                                }
                            }

                            sr.Close();
                            sr.Dispose();
                        }

                        // The .welnonex file is only looked for once a version line has matched. The
                        // first one returned by GetFiles becomes the upload source.
                        if (VersionVerified)
                        {
                            String[] WelnonexFiles = Directory.GetFiles(ExtractPath, "*.welnonex", SearchOption.TopDirectoryOnly);
                            if (WelnonexFiles.Length > 0)
                            {
                                FirmwareFilePath = WelnonexFiles[0];
                                return true;
                            }
                        }

                    }
                }
                catch (ZipException)
                { }
            }

            return false;
        }
        /// <summary>
        /// Runs on a worker thread, hence the culture set here. Each stage runs only if the
        /// previous one reported success; any failure leaves Success false and skips the rest. The
        /// reboot expects DSP Software version and the boot test expects 318, with 20000 and 40000
        /// passed as the respective wait limits.
        /// </summary>
        private void bwUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            bool Success = false;
            String Result = "";
            Thread.CurrentThread.CurrentCulture = GlobalProperties.DefaultCulture;
            AddOutputMessage("> Rebooting detector...", true);
            

            if (DetectorHandler.SendCommand("*REBOOT!", "DSP Software version", out Result, 20000))
            {
                AddOutputMessage("Reboot Complete", false);
                AddOutputMessage("> Erasing Current Firmware...", true);
                // One-second pause after the reboot reply before erasing; the same pause comes
                // before the boot test.
                System.Threading.Thread.Sleep(1000);


                if (DetectorHandler.SendCommand("*ERASEFLASH!", "#ERASEFLASH!OK", 20000))
                {
                    AddOutputMessage("Erase Complete", false);
                    AddOutputMessage("> Uploading New Firmware...", true);

                    if (TransmitFirmwareFile())
                    {
                        AddOutputMessage("Transfer Complete", false);
                        AddOutputMessage("> Boot Testing New Firmware...", true);
                        System.Threading.Thread.Sleep(1000);

                        if (DetectorHandler.SendCommand("*LOADAPP!", "318", 40000))
                        {
                            Success = true;
                        }
                    }
                }

            }

            e.Result = Success;
        }


        /// <summary>
        /// Reads the whole .welnonex file into memory, then sends it with one SendCommand call per line.
        /// The return value depends only on the file having lines. ProgressPercentage is set from
        /// the worker after each line as round(100 / count × index), so a 4-line file shows 0, 25,
        /// 50 and 75.
        /// </summary>
        private bool TransmitFirmwareFile()
        {
            List<string> lines = new List<string>();
            using (StreamReader r = new StreamReader(FirmwareFilePath))
            {
                
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    lines.Add(line);
                    
                }
            }

            if(lines.Count > 0)
            {
                for(int i = 0; i < lines.Count; i++)
                {
                    DetectorHandler.SendCommand(lines[i]);
                    ProgressPercentage = Convert.ToInt32(Math.Round((100.000 / lines.Count) * i));
                }

                return true;
            }
            else
            {
                // An empty file ends here with a warning and false, which makes the whole upload
                // report failure.
                Alert MessageAlert = new Alert("Warning", "Couldn't find firmware file at:\r" + FirmwareFilePath);
                Mediator.Instance.SendMessage("MessageBox Window", MessageAlert);
                return false;
            }
            
        }

        /// <summary>
        /// Runs on the GUI thread that started the worker. The flags are reset whatever the
        /// outcome, so another upload can start after a failure; e.Result carries the bool set in
        /// bwUpload_DoWork unless the worker threw, which counts as a failure.
        /// </summary>
        private void bwUpload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressPercentage = 0;
            UploadInProgress = false;
            CanUpload = true;

            // A worker that threw, e.g. on a missing firmware file, carries its error and no result.
            if (e.Error == null && (bool) e.Result)
            {
                UploadResult = UploadResults.Succeeded;
                AddOutputMessage("Firmware Upload Complete", false);

                Alert MessageAlert = new Alert("Operation Complete", "Firmware Upload Completed Successfully.");
                Mediator.Instance.SendMessage("MessageBox Window", MessageAlert);
            }
            else
            {
                UploadResult = UploadResults.Failed;
                AddOutputMessage("Firmware Upload Failed", false);
                Alert MessageAlert = new Alert("Warning", "Firmware Upload Failed.");
                Mediator.Instance.SendMessage("MessageBox Window", MessageAlert);
            }
        }
        #endregion
    }
}
