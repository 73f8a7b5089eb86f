/*
 * Declares P/Invoke entry points in user32 and gdi32 for getting the desktop and foreground window
 * handles, getting and releasing a window's device context, and copying pixels between device contexts with
 * BitBlt.
 */
using System.Runtime.InteropServices;

namespace Livewire318.Base
{

    internal class NativeMethods
    {
        /// <summary>
        /// BitBlt's raster operation that copies the source rectangle as it is.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;

        [DllImport("user32.dll")]
        public static extern System.IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern System.IntPtr GetWindowDC(System.IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(System.IntPtr hwnd, System.IntPtr hdc);

        /// <summary>
        /// ExactSpelling makes the runtime bind to this exact export name, without trying ANSI or
        /// Unicode suffixed variants.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern System.IntPtr GetForegroundWindow();

        /// <summary>
        /// dwRop selects how source pixels are combined with the destination, and the source
        /// rectangle starts at xSrc, ySrc.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern ulong BitBlt(
            System.IntPtr hDestDC,  // handle to destination DC
            int x,  // x-coord of destination upper-left corner
            int y,  // y-coord of destination upper-left corner
            int nWidth, // width of destination rectangle
            int nHeight,    // height of destination rectangle
            System.IntPtr hSrcDC,   // handle to source DC
            int xSrc,   // x-coordinate of source upper-left corner
            int ySrc,   // y-coordinate of source upper-left corner
            int dwRop   // raster operation code
        );
    }
}
