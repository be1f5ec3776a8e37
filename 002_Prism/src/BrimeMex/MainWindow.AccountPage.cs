/*
 * Builds the account page in code and rebuilds its content whenever the signed-in state or the
 * chosen section changes. When no one is signed in it shows a welcome column beside a reusable
 * sign-in form. When someone is signed in it shows section navigation plus an overview, profile or
 * security panel. BuildAccountPage creates the long-lived containers once and stores them in
 * fields. RenderAccountPage then clears and refills accountItems and accountNavigation from
 * accountUser and accountSection, and finishes by syncing the heading, the connection state and
 * the responsive layout. Width-driven SizeChanged handlers move children between grid rows and
 * columns, and section changes first pass through CanLeaveAccountPage.
 */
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
    /// <summary>
    /// Creates the page shell and assigns the account* fields that the other methods use.
    /// RenderAccountPage and ArrangeAccountPage return early while these fields are null, so this
    /// method must run before either of them does anything.
    /// </summary>
    private FrameworkElement BuildAccountPage()
    {
        var root = new Grid
        {
            MaxWidth = 1_040,
            Margin = new Thickness(28, 26, 28, 16),
            UseLayoutRounding = true,
            SnapsToDevicePixels = true
        };
        // Display formatting mode uses pixel-aligned text metrics. Together with layout rounding
        // and device-pixel snapping, this keeps the small 12–14 px labels sharp.
        TextOptions.SetTextFormattingMode(root, TextFormattingMode.Display);
        accountScroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        root.Children.Add(accountScroll);
        var scrollContent = new StackPanel { Margin = new Thickness(0, 0, 10, 8) };
        accountScroll.Content = scrollContent;

        // The return bar starts collapsed. UpdateAccountHeading shows it only when nobody is
        // signed in and accountReturnPurpose is set.
        accountReturnBar = new DockPanel
        {
            Margin = new Thickness(0, 0, 0, 18),
            LastChildFill = true,
            Visibility = Visibility.Collapsed
        };
        var returnAction = AccountAction("返回社区", () => SelectPage("community"), "QuietButton");
        returnAction.Padding = new Thickness(0, 6, 14, 6);
        DockPanel.SetDock(returnAction, Dock.Left);
        accountReturnBar.Children.Add(returnAction);
        // The hint starts empty because UpdateAccountHeading fills it with a message chosen by
        // accountReturnPurpose.
        accountReturnHint = AccountText("", 12, "Muted");
        accountReturnHint.VerticalAlignment = VerticalAlignment.Center;
        accountReturnBar.Children.Add(accountReturnHint);
        scrollContent.Children.Add(accountReturnBar);

        var heading = new Grid { Margin = new Thickness(0, 0, 0, 24) };
        heading.ColumnDefinitions.Add(new ColumnDefinition());
        heading.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        heading.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        heading.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var titles = new StackPanel();
        accountHeading = AccountText("登录 PRISM", 26, "Ink");
        accountHeading.FontWeight = FontWeights.SemiBold;
        titles.Children.Add(accountHeading);
        accountSubtitle = AccountText("使用你的账号，参与交流与反馈。", 13, "Muted");
        accountSubtitle.Margin = new Thickness(0, 6, 0, 0);
        titles.Children.Add(accountSubtitle);
        heading.Children.Add(titles);
        var connection = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        accountConnectionLabel = AccountText("", 12, "Muted");
        accountConnectionLabel.VerticalAlignment = VerticalAlignment.Center;
        connection.Children.Add(accountConnectionLabel);
        accountRetry = AccountAction("连接", () => RefreshAccountSession(), "QuietButton");
        accountRetry.Margin = new Thickness(8, 0, 0, 0);
        connection.Children.Add(accountRetry);
        Grid.SetColumn(connection, 1);
        heading.Children.Add(connection);
        scrollContent.Children.Add(heading);
        // Below 660 px, the titles span both columns and the connection label and button drop to a
        // second row with a top margin. For example, at 600 px the connection moves under the
        // subtitle, and at 700 px it sits at the right of row 0.
        heading.SizeChanged += (_, _) =>
        {
            var narrow = heading.ActualWidth < 660;
            Grid.SetColumnSpan(titles, narrow ? 2 : 1);
            Grid.SetColumn(connection, narrow ? 0 : 1);
            Grid.SetRow(connection, narrow ? 1 : 0);
            connection.Margin = narrow ? new Thickness(0, 10, 0, 0) : new Thickness(16, 0, 0, 0);
        };

        accountNotice = AccountText("", 13, "Muted");
        accountNotice.Visibility = Visibility.Collapsed;
        accountNotice.Margin = new Thickness(0, 0, 0, 16);
        scrollContent.Children.Add(accountNotice);

        // The 164 px first column matches ArrangeAccountPage's signed-in, wide value at scale 1
        // (144 + 20). ArrangeAccountPage recomputes it on every render and resize.
        accountLayout = new Grid();
        accountLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(164) });
        accountLayout.ColumnDefinitions.Add(new ColumnDefinition());
        accountLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        accountLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        accountNavigation = new WrapPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Top };
        AutomationProperties.SetName(accountNavigation, "账号管理导航");
        accountLayout.Children.Add(accountNavigation);
        accountItems = new StackPanel();
        Grid.SetColumn(accountItems, 1);
        accountLayout.Children.Add(accountItems);
        scrollContent.Children.Add(accountLayout);
        // Any width change re-runs ArrangeAccountPage, so the navigation switches between a side
        // column and a top strip as the window is resized.
        accountLayout.SizeChanged += (_, _) => ArrangeAccountPage();

        // The page is rendered immediately with whatever accountUser holds, so the sign-in entry
        // is visible before any session check completes.
        RenderAccountPage();
        // Loaded can fire again each time the element re-enters the visual tree. The accountLoaded
        // flag limits the session refresh to the first load, and preview mode never refreshes.
        root.Loaded += async (_, _) =>
        {
            if (accountLoaded || preview) return;
            accountLoaded = true;
            await RefreshAccountSession();
        };
        return root;
    }

    /// <summary>
    /// Lays out the navigation and content according to the width and the text scale. The stacking
    /// threshold grows by 144 px per unit of scale above 1. For example, at scale 1.25 the
    /// threshold is 740 + 0.25 × 144 = 776 px, and a wide signed-in layout gives the navigation
    /// column 144 × 1.25 + 20 = 200 px.
    /// </summary>
    private void ArrangeAccountPage()
    {
        if (accountLayout is null || accountNavigation is null || accountItems is null) return;
        var signedIn = accountUser is not null;
        var stacked = accountLayout.ActualWidth < 740 + (AccountTextScale - 1) * 144;
        accountNavigation.Visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
        // The first column collapses to 0 when signed out or stacked. In those cases all content
        // lives in column 1.
        accountLayout.ColumnDefinitions[0].Width = new GridLength(signedIn && !stacked ? (144 * AccountTextScale) + 20 : 0);
        accountNavigation.Orientation = stacked ? Orientation.Horizontal : Orientation.Vertical;
        accountNavigation.Margin = signedIn
            ? stacked ? new Thickness(0, 0, 0, 20) : new Thickness(0, 0, 20, 0)
            : new Thickness(0);
        // When stacked, the navigation sits in column 1, row 0 as a horizontal strip. The items
        // move down to row 1 only if signed in, because signed out the navigation is collapsed and
        // the items can keep row 0.
        Grid.SetColumn(accountNavigation, stacked ? 1 : 0);
        Grid.SetRow(accountItems, signedIn && stacked ? 1 : 0);
        // The foreach casts every child to Button, which would throw on any other element.
        // RenderAccountPage adds only buttons to this panel.
        foreach (Button button in accountNavigation.Children)
        {
            // NaN restores automatic width, so segment buttons size to their labels. The side
            // layout gives every button the same scaled width instead.
            button.Width = stacked ? double.NaN : 144 * AccountTextScale;
            button.Style = (Style)FindResource(stacked ? "SegmentButton" : "CommunityNavigation");
            button.HorizontalContentAlignment = stacked ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            button.Margin = stacked ? new Thickness(0, 0, 8, 4) : new Thickness(0, 0, 0, 6);
        }
    }

    /// <summary>
    /// Rebuilds all page content from scratch from accountUser and accountSection. Because it
    /// clears both panels each time, any state that must survive a re-render has to live in fields,
    /// such as accountForm and accountNameDraft.
    /// </summary>
    private void RenderAccountPage()
    {
        if (accountItems is null || accountNavigation is null) return;
        accountItems.Children.Clear();
        accountNavigation.Children.Clear();
        AccountMessage(accountNotice, "", false);
        if (accountUser is null)
        {
            // Signing out discards the name draft and resets the section, so the next sign-in
            // always opens on the overview.
            accountNameDraft = null;
            accountSection = "overview";
            // The form is created lazily and kept across re-renders while signed out, so typed
            // input and its mode persist. It receives UpdateAccountHeading, which reads the form's
            // Registering flag.
            accountForm ??= new AccountForm(this, UpdateAccountHeading);
            var entry = new Grid();
            entry.ColumnDefinitions.Add(new ColumnDefinition());
            entry.ColumnDefinitions.Add(new ColumnDefinition());
            var welcome = new StackPanel
            {
                Margin = new Thickness(6, 12, 32, 12),
                VerticalAlignment = VerticalAlignment.Center
            };
            var welcomeTitle = AccountText("你的 PRISM 账号", 22, "Ink");
            welcomeTitle.FontWeight = FontWeights.SemiBold;
            welcome.Children.Add(welcomeTitle);
            var welcomeText = AccountText("与其他玩家分享使用体验，\n让每一条反馈都有回应。", 13, "Muted");
            welcomeText.Margin = new Thickness(0, 12, 0, 26);
            welcome.Children.Add(welcomeText);
            welcome.Children.Add(AccountText("参与社区交流", 14, "Ink"));
            welcome.Children.Add(AccountText("分享灯效、讨论设备与使用经验", 12, "Muted"));
            var feedbackText = AccountText("提交问题反馈", 14, "Ink");
            feedbackText.Margin = new Thickness(0, 22, 0, 0);
            welcome.Children.Add(feedbackText);
            welcome.Children.Add(AccountText("补充问题细节，查看官方回复", 12, "Muted"));
            entry.Children.Add(welcome);
            var formControl = accountForm;
            (formControl.Parent as Panel)?.Children.Remove(formControl);
            formControl.MaxWidth = 380;
            formControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            Grid.SetColumn(formControl, 1);
            entry.Children.Add(formControl);
            // Below 720 px, the welcome column shrinks to 0 px and is hidden, leaving the form,
            // capped at 380 px, alone without its left margin.
            entry.SizeChanged += (_, _) =>
            {
                var narrow = entry.ActualWidth < 720;
                welcome.Visibility = narrow ? Visibility.Collapsed : Visibility.Visible;
                entry.ColumnDefinitions[0].Width = new GridLength(narrow ? 0 : 1, narrow ? GridUnitType.Pixel : GridUnitType.Star);
                formControl.Margin = narrow ? new Thickness(0) : new Thickness(24, 0, 0, 0);
            };
            accountItems.Children.Add(AccountSurface(entry));
        }
        else
        {
            // Once signed in, the form's secret is cleared and the form is dropped, so a later
            // sign-out builds a fresh form.
            accountForm?.ClearSecret();
            accountForm = null;
            string[] sectionNames = ["overview", "profile", "security"];
            string[] sectionLabels = ["账号概览", "个人资料", "账号安全"];
            string[] sectionGlyphs = ["\uE80F", "\uE77B", "\uE72E"];
            // The three arrays are parallel, with each index pairing a key, a label and a glyph.
            // The key is a per-iteration local, so each button's lambda selects its own section.
            for (var index = 0; index < sectionNames.Length; index++)
            {
                var key = sectionNames[index];
                var button = AccountAction(sectionLabels[index], () => SelectAccountSection(key), "QuietButton");
                button.Tag = key;
                ControlChrome.SetGlyph(button, sectionGlyphs[index]);
                ControlChrome.SetSelected(button, key == accountSection);
                accountNavigation.Children.Add(button);
            }
            // Any section value other than "profile" or "security" falls back to the overview.
            if (accountSection == "profile") BuildAccountProfile();
            else if (accountSection == "security") BuildAccountSecurity();
            else BuildAccountOverview();
        }
        // The footer is appended in both states, after the content. The heading, connection and
        // arrangement updates follow so they reflect the freshly built content.
        accountItems.Children.Add(BuildAccountFooter());
        UpdateAccountHeading();
        UpdateAccountConnection();
        ArrangeAccountPage();
    }

    /// <summary>
    /// Updates the return bar and hint independently of the title texts, so a missing heading field
    /// skips only the title and subtitle. An unrecognised purpose gets the generic hint.
    /// </summary>
    private void UpdateAccountHeading()
    {
        if (accountReturnBar is not null)
            accountReturnBar.Visibility = accountUser is null && accountReturnPurpose is not null
                ? Visibility.Visible : Visibility.Collapsed;
        if (accountReturnHint is not null)
            accountReturnHint.Text = accountReturnPurpose switch
            {
                "publish" => "登录 PRISM 后，返回社区继续发帖。",
                "reply" => "登录 PRISM 后，返回原帖继续评论。",
                "mine" => "登录 PRISM 后，查看你的发布。",
                "report" => "登录 PRISM 后，返回社区继续举报。",
                _ => "登录后返回社区。"
            };
        if (accountHeading is null || accountSubtitle is null) return;
        // The comparison with true treats a null form as not registering, so the default sign-in
        // texts are shown.
        accountHeading.Text = accountUser is not null ? "账号中心"
            : accountForm?.Registering == true ? "创建 PRISM 账号" : "登录 PRISM";
        accountSubtitle.Text = accountUser is not null ? "管理你的 PRISM 身份与账号安全。"
            : accountForm?.Registering == true ? "创建账号，加入 PRISM 社区。" : "使用你的账号，参与交流与反馈。";
    }

    /// <summary>
    /// Ignores the request while busy, when signed out, when the section is already shown, or when
    /// the user chooses to keep an unsaved draft. After re-rendering it scrolls back to the top.
    /// </summary>
    private void SelectAccountSection(string section)
    {
        if (accountBusy || accountUser is null || section == accountSection || !CanLeaveAccountPage()) return;
        accountSection = section;
        RenderAccountPage();
        accountScroll?.ScrollToTop();
    }

    /// <summary>
    /// Returns true at once when there is no draft. While busy or in preview it refuses without
    /// asking. Otherwise it shows a modal dialog and returns true only if the discard button was
    /// used, because closing via "继续编辑" or the window frame leaves accepted false.
    /// </summary>
    private bool CanLeaveAccountPage()
    {
        if (!AccountHasDraft) return true;
        if (accountBusy || preview) return false;
        var accepted = false;
        var body = new StackPanel();
        body.Children.Add(AccountText("放弃未保存的修改？", 21, "Ink"));
        body.Children.Add(AccountText("昵称尚未保存。你可以返回继续编辑，或放弃这次修改。", 13, "Muted"));
        var dialog = AccountDialog("未保存的资料", body, 460, 290);
        var actions = new WrapPanel { Margin = new Thickness(0, 24, 0, 0) };
        actions.Children.Add(AccountAction("继续编辑", dialog.Close, "PrimaryButton"));
        actions.Children.Add(AccountAction("放弃修改", () => { accepted = true; dialog.Close(); }, "QuietButton"));
        body.Children.Add(actions);
        // ShowDialog blocks until the dialog closes, so accepted is final by the time the check
        // below runs.
        dialog.ShowDialog();
        if (accepted)
        {
            accountNameDraft = null;
            // Accepting clears the draft and re-renders at once. SelectAccountSection then renders
            // again with the new section.
            RenderAccountPage();
        }
        return accepted;
    }

    /// <summary>
    /// Builds a title and description row with an action. Below 370 px, the action moves under the
    /// text, aligned left with a 12 px top gap.
    /// </summary>
    private Grid AccountRow(string title, string description, Button action)
    {
        var row = new Grid { Margin = new Thickness(0, 18, 0, 18) };
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var copy = new StackPanel { Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Center };
        copy.Children.Add(AccountText(title, 14, "Ink"));
        var text = AccountText(description, 12, "Muted");
        text.Margin = new Thickness(0, 4, 0, 0);
        copy.Children.Add(text);
        row.Children.Add(copy);
        action.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(action, 1);
        row.Children.Add(action);
        row.SizeChanged += (_, _) =>
        {
            var stacked = row.ActualWidth < 370;
            Grid.SetColumnSpan(copy, stacked ? 2 : 1);
            Grid.SetColumn(action, stacked ? 0 : 1);
            Grid.SetRow(action, stacked ? 1 : 0);
            action.HorizontalAlignment = stacked ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            action.Margin = new Thickness(0, stacked ? 12 : 0, 0, 0);
        };
        return row;
    }

    /// <summary>
    /// Assumes accountUser is non-null. It is reached only through RenderAccountPage's signed-in
    /// branch.
    /// </summary>
    private void BuildAccountOverview()
    {
        var user = accountUser!;
        var identity = new Grid();
        identity.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        identity.ColumnDefinitions.Add(new ColumnDefinition());
        identity.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        identity.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        identity.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var avatar = CommunityAvatar(user.DisplayName, false, 56);
        avatar.Margin = new Thickness(0, 0, 16, 0);
        var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var name = AccountText(user.DisplayName, 24, "Ink");
        name.FontWeight = FontWeights.SemiBold;
        copy.Children.Add(name);
        copy.Children.Add(AccountText("@" + user.Username, 13, "Muted"));
        identity.Children.Add(avatar);
        Grid.SetColumn(copy, 1);
        identity.Children.Add(copy);
        var edit = AccountAction("编辑资料", () => SelectAccountSection("profile"), "QuietButton");
        edit.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(edit, 2);
        identity.Children.Add(edit);
        identity.SizeChanged += (_, _) =>
        {
            // Below 440 px, the name spans the last two columns and the edit button moves to row
            // 1, column 1. It therefore lines up under the name rather than under the avatar.
            var stacked = identity.ActualWidth < 440;
            Grid.SetColumnSpan(copy, stacked ? 2 : 1);
            Grid.SetColumn(edit, stacked ? 1 : 2);
            Grid.SetRow(edit, stacked ? 1 : 0);
            edit.HorizontalAlignment = stacked ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            edit.Margin = stacked ? new Thickness(0, 14, 0, 0) : new Thickness(16, 0, 0, 0);
        };
        accountItems?.Children.Add(AccountSurface(identity));
        accountItems?.Children.Add(AccountRow("账号安全", "管理密码与当前登录状态",
            AccountAction("管理", () => SelectAccountSection("security"), "QuietButton")));
        accountItems?.Children.Add(CommunityDivider());
        var serviceTitle = AccountText("账号服务", 12, "Muted");
        serviceTitle.Margin = new Thickness(0, 22, 0, 0);
        accountItems?.Children.Add(serviceTitle);
        // A blocked community account takes precedence over a muted one when choosing the
        // description.
        accountItems?.Children.Add(AccountRow("社区", user.CommunityBlocked ? "社区使用权限已暂停，其他账号功能不受影响。"
            : user.CommunityMuted ? "发言已受限，可以继续浏览社区。" : "交流经验、分享灯效与反馈问题",
            AccountAction("进入社区", () => SelectPage("community"), "QuietButton")));
    }

    /// <summary>
    /// Builds the security panel. The logout dialog opens only when no account operation is in
    /// progress.
    /// </summary>
    private void BuildAccountSecurity()
    {
        var panel = new StackPanel();
        var title = AccountText("账号安全", 19, "Ink");
        title.FontWeight = FontWeights.SemiBold;
        panel.Children.Add(title);
        panel.Children.Add(AccountRow("账号密码", "修改后，其他登录会话将失效",
            AccountAction("修改密码", ShowAccountPassword, "QuietButton")));
        panel.Children.Add(CommunityDivider());
        panel.Children.Add(AccountRow("当前登录", "登录状态仅在本次运行期间保留",
            AccountAction("退出账号", () => { if (!accountBusy) CreateAccountLogoutDialog().ShowDialog(); }, "QuietButton")));
        panel.Children.Add(AccountText("当前暂不支持邮件找回，请妥善保管密码。", 12, "Muted"));
        accountItems?.Children.Add(AccountSurface(panel));
    }
}
