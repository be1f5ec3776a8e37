using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace BrimeMex;

public partial class MainWindow
{
    private void BuildAccountProfile()
    {
        TextBox nameField;
        TextBlock result;
        Button save;
        var panel = new StackPanel();
        var title = AccountText("个人资料", 19, "Ink");
        title.FontWeight = FontWeights.SemiBold;
        panel.Children.Add(title);
        var form = new StackPanel { MaxWidth = 380, HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 22, 0, 0) };
        panel.Children.Add(form);
        form.Children.Add(AccountText("账号", 12, "Muted"));
        var username = AccountText(accountUser!.Username, 14, "Ink");
        username.Margin = new Thickness(0, 6, 0, 8);
        form.Children.Add(username);
        // An unsaved draft wins over the stored nickname so re-rendering does not lose typed text;
        // the field allows at most 40 characters.
        nameField = AccountField(form, "显示昵称", accountNameDraft ?? accountUser.DisplayName, 40);
        var hint = AccountText("昵称会展示在你的帖子与评论中。", 12, "Muted");
        hint.Margin = new Thickness(0, 8, 0, 20);
        form.Children.Add(hint);
        result = AccountText("", 12, "Muted");
        result.Visibility = Visibility.Collapsed;
        void save_profile()
        {
            AccountProfileRequest(result, save, "正在保存…", async () =>
            {
                var profile = await AccountJson<AccountSessionResponse>(HttpMethod.Post,
                    "/auth/profile", new { displayName = nameField.Text });
                accountUser = profile.User;
                // Clearing the draft marks the edit as saved, so leaving no longer prompts.
                accountNameDraft = null;
                result.Foreground = (Brush)FindResource("Muted");
                AccountMessage(result, "昵称已保存。");
                PulseAccountSaved(save);
            });
        }
        // save is referenced by the local save_profile function, which the Button constructor
        // receives as its callback, so the variable must be definitely assigned before
        // AccountAction runs.
        save = null!;
        save = AccountAction("保存更改", save_profile, "PrimaryButton");
        // Saving needs an unsaved draft and a nickname that is not blank or whitespace only.
        save.IsEnabled = AccountHasDraft && !string.IsNullOrWhiteSpace(nameField.Text);
        save.HorizontalAlignment = HorizontalAlignment.Left;
        nameField.TextChanged += (_, _) =>
        {
            // Every keystroke is recorded as the draft, even when it equals the current name.
            accountNameDraft = nameField.Text;
            save.IsEnabled = AccountHasDraft && !string.IsNullOrWhiteSpace(nameField.Text);
        };
        nameField.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            // Enter is always swallowed so the field does not react to it; it saves only when the
            // button would be enabled.
            e.Handled = true;
            if (save.IsEnabled) save_profile();
        };
        form.Children.Add(save);
        result.Margin = new Thickness(0, 12, 0, 0);
        form.Children.Add(result);
        accountItems?.Children.Add(AccountSurface(panel));
    }
}
