using System.Windows;

namespace BrimeMex;

/// <summary>
/// The WPF application object: it only carries the shared resources of App.xaml. Program.Main
/// creates it, calls InitializeComponent and runs the main window.
/// </summary>
public partial class App : Application
{
}
