/*
 * Window hosting a document viewer that opens the product manual from an XPS file after first
 * render.
 */
using System;
using System.IO.Packaging;
using System.Windows;

namespace Livewire318.Views
{
    /// <summary>
    /// Interaction logic for WindowProductManual.xaml
    /// </summary>
    public partial class WindowProductManual : Window
    {
        public WindowProductManual()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The path is relative, so it resolves against the process's current directory.
            DocumentReader.OpenDocument("Documents\\318 Manual.xps");
        }
    }
}
