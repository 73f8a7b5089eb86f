/*
 * The program's debug logs: a general log of what the program does and a comms log of what passes
 * between it and the unit, both text files of timestamped lines in the user's local application data
 * folder ("318 Livewire"). Lines may be written from any thread; one lock keeps them whole.
 */
using System;
using System.IO;
using Livewire318.Base;

namespace Livewire318.Utilities
{
    public static class DebugLog
    {
        public enum MessageType { INFO, ERROR, COMMS_TX, COMMS_RX }

        private static readonly object LogLock = new object();

        public static readonly string LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "318 Livewire");

        public static void GeneralWriteLine(MessageType Type, string Message)
        {
            WriteLine("General.log", Type, Message);
        }

        public static void CommsWriteLine(MessageType Type, string Message)
        {
            WriteLine("Comms.log", Type, Message);
        }

        /// <summary>
        /// Tells whether this computer holds the key, a file Authorisation.key in the log folder,
        /// that allows confidential information to be logged. No key comes with the program.
        /// </summary>
        public static bool CheckAuthorisationKey()
        {
            return File.Exists(Path.Combine(LogFolder, "Authorisation.key"));
        }

        private static void WriteLine(string FileName, MessageType Type, string Message)
        {
            string line = string.Format(GlobalProperties.DefaultCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}", DateTime.Now, Type, Message, Environment.NewLine);
            lock (LogLock)
            {
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(Path.Combine(LogFolder, FileName), line);
            }
        }
    }
}
