/*
 * Shows a dialog whose content comes entirely from its loaded markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace PRISM.Views;

public sealed partial class WhatsNewDialog : ContentDialog
{
    public WhatsNewDialog()
    {
        this.InitializeComponent();
    }
}
