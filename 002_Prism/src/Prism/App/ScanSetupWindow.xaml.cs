using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Prism.App;

public partial class ScanSetupWindow : Window
{
    public ScanSetupWindow(Window owner, ScanSetupModel model)
    {
        InitializeComponent();
        Owner = owner;
        Icon = owner.Icon;
        DataContext = model;
        Height = Math.Min(690, SystemParameters.WorkArea.Height - 48);
        OKButton.Command = new StartCommand(() => StartClick(OKButton, new RoutedEventArgs()));
    }

    /// <summary>Folders chosen in this dialog; they join the model's folders when the scan starts.</summary>
    public ObservableCollection<string> ScanFolders { get; } = [];

    /// <summary>
    /// Adds a folder to scan: the clicked element's Tag when it names one, else the one chosen in
    /// the folder dialog. False when nothing was added (a folder that is gone, a cancelled dialog).
    /// </summary>
    public bool AddFolderClick(object sender, RoutedEventArgs e)
    {
        var folder = (sender as FrameworkElement)?.Tag as string;
        if (folder is null)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Choose a folder to scan" };
            folder = dialog.ShowDialog(this) == true ? dialog.FolderName : null;
        }
        if (folder is null || !Directory.Exists(folder)) return false;
        ScanFolders.Add(folder);
        return true;
    }

    private sealed class StartCommand(Action start) : ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => start();
    }

    private void SkipClick(object sender, RoutedEventArgs e) => DialogResult = false;

    private void StartClick(object sender, RoutedEventArgs e)
    {
        var model = (ScanSetupModel)DataContext;
        foreach (var folder in ScanFolders) model.AddFolder(folder);
        ScanFolders.Clear();
        try
        {
            // SelectedRoots can throw ArgumentException when combining; the message is shown and
            // the dialog stays open.
            if (model.SelectedRoots().Length == 0)
            {
                model.Message = "Select a drive or add a folder to scan.";
                return;
            }

            DialogResult = true;
        }
        catch (ArgumentException exception)
        {
            model.Message = exception.Message;
        }
    }
}
