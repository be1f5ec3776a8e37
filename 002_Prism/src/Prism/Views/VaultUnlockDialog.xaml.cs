/*
 * Asks for a password and tries it against the shared VaultService instance. Unless TryUnlock
 * returns true, the unlock click is cancelled to keep the dialog open, with an error shown for an
 * empty or wrong password.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PRISM.Services;

namespace PRISM.Views;

public sealed partial class VaultUnlockDialog : ContentDialog
{
    public VaultUnlockDialog()
    {
        this.InitializeComponent();
    }

    private void OnUnlockClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var password = PasswordInput.Password;

        if (string.IsNullOrEmpty(password))
        {
            ErrorText.Text = "Please enter a password.";
            ErrorText.Visibility = Visibility.Visible;
            args.Cancel = true;
            return;
        }

        if (!VaultService.Instance.TryUnlock(password))
        {
            ErrorText.Text = "Incorrect password. Please try again.";
            ErrorText.Visibility = Visibility.Visible;
            // Clears the rejected password and refocuses the box so the user can retype at once.
            PasswordInput.Password = string.Empty;
            PasswordInput.Focus(FocusState.Programmatic);
            args.Cancel = true;
            return;
        }

        ErrorText.Visibility = Visibility.Collapsed;
    }
}
