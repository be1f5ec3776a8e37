using System.Windows;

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
    }

    private void SkipClick(object sender, RoutedEventArgs e) => DialogResult = false;

    private void StartClick(object sender, RoutedEventArgs e)
    {
        var model = (ScanSetupModel)DataContext;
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
