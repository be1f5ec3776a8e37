/*
 * Code-behind for the help page: one button opens the tutorial dialog in the dark theme, and each
 * tool card navigates by passing its string Tag to the main window.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PRISM.Views;

public sealed partial class HelpPage : Page
{
    public HelpPage()
    {
        InitializeComponent();
    }

    private async void OpenTutorial_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new TutorialDialog
        {
            XamlRoot = this.XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        await dialog.ShowAsync();
    }

    private void ToolCard_Click(object sender, RoutedEventArgs e)
    {
        // Buttons without a string Tag do nothing.
        if (sender is Button btn && btn.Tag is string tag)
        {
            // Navigate to the corresponding top-level page
            App.MainWindow?.NavigateTo(tag);
        }
    }
}
