/*
 * The application: it starts with the main window (StartupUri in App.xaml), which sets up everything
 * else. A .lsf settings file given as the first argument is imported once a unit is connected.
 */
using System.Windows;

namespace Livewire318
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
