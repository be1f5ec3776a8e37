/*
 * Account side of the main window: it keeps the signed-in profile, the connection state and the
 * controls of the account page, and builds that page's pieces. RequireAccount gates actions that
 * need a login: when nobody is signed in it records the purpose and the community scroll offset,
 * then switches to the account page. RunAccount wraps each account request. It allows one at a
 * time, never while a community request runs, disables the account controls, turns failures into
 * messages and a connection state, and restores the controls afterwards. RefreshAccountSession
 * re-reads the session through it. ResetAccountIdentity clears the identity and the community view
 * tied to it.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace BrimeMex;

public partial class MainWindow
{
    private ProductClient productClient;
    private AccountProfile accountUser;
    private bool accountBusy;
    private bool accountLoaded;
    private string accountSection = "overview";
    private string accountConnection = "unknown";
    private string accountNameDraft;
    private Grid accountLayout;
    private StackPanel accountItems;
    private WrapPanel accountNavigation;
    private TextBlock accountNotice;
    private TextBlock accountHeading;
    private TextBlock accountSubtitle;
    private TextBlock accountConnectionLabel;
    private Button accountRetry;
    private ScrollViewer accountScroll;
    private AccountForm accountForm;
    private string accountReturnPurpose;
    private double accountReturnOffset;
    private DockPanel accountReturnBar;
    private TextBlock accountReturnHint;

    /// <summary>
    /// Created on first use and reused afterwards, so the VerifyChallenge hook is attached once.
    /// </summary>
    private ProductClient ProductService => productClient ??= new ProductClient
    {
        VerifyChallenge = ShowBehaviorVerification
    };

    /// <summary>
    /// A saved scale of zero or less means no preference, so the system scale is used instead. For
    /// example, TextScale 0 uses TextSizing.SystemScale, and 1.25 uses 1.25.
    /// </summary>
    private double AccountTextScale => prefs.TextScale > 0 ? prefs.TextScale : TextSizing.SystemScale;
    /// <summary>
    /// Only a real change counts as a draft: with name "Ann", a draft of " Ann " trims to "Ann" and
    /// is not a draft.
    /// </summary>
    private bool AccountHasDraft => accountUser != null
        && accountNameDraft != null && accountNameDraft.Trim() != accountUser.DisplayName;

    /// <summary>
    /// Returns true only when a user is already signed in, and callers stop on false. In preview
    /// mode it just shows a notice. While an account request is running it returns false without
    /// navigating.
    /// </summary>
    private bool RequireAccount(string purpose)
    {
        if (preview)
        {
            if (communityNotice != null) communityNotice.Text = "界面预览不登录或发布内容。";
            return false;
        }
        if (accountUser != null) return true;
        if (accountBusy) return false;
        accountReturnPurpose = purpose;
        // Falls back to 0 when the community scroll viewer has not been built.
        accountReturnOffset = communityScroll?.VerticalOffset ?? 0;
        SelectPage("account");
        UpdateAccountHeading();
        return false;
    }

    /// <summary>
    /// Drops the pending purpose and clears any secret held by the form before the heading is
    /// redrawn.
    /// </summary>
    private void CancelAccountReturn()
    {
        accountReturnPurpose = null;
        accountForm?.ClearSecret();
        UpdateAccountHeading();
    }

    private void AccountMessage(TextBlock target, string message, bool error = false)
    {
        if (target == null) return;
        target.Text = message;
        // An empty message collapses the block so it takes no space, rather than leaving a blank
        // line.
        target.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        target.SetResourceReference(TextBlock.ForegroundProperty, error ? "Warn" : "Muted");
        // Polite live setting lets screen readers announce the new text without interrupting.
        AutomationProperties.SetLiveSetting(target, AutomationLiveSetting.Polite);
    }

    /// <summary>
    /// Returns true only when the action finishes without an exception. It returns false when a
    /// request is already running, a community request is busy, in preview, or on a caught failure.
    /// Other exception types propagate, but the finally block still re-enables the controls.
    /// </summary>
    private async Task<bool> RunAccount(Func<Task> action, TextBlock error = null, Button button = null)
    {
        var target = error ?? accountNotice;
        if (accountBusy) return false;
        if (communityBusy)
        {
            AccountMessage(target, "请等待社区请求完成后再修改账号。");
            return false;
        }
        // The flag is set before the first await, so the check above rejects a second call made
        // while this one is pending.
        accountBusy = true;
        if (button != null) button.IsEnabled = false;
        if (accountItems != null) accountItems.IsEnabled = false;
        if (accountNavigation != null) accountNavigation.IsEnabled = false;
        // Both the page notice and the chosen target are cleared; when no target is given, they
        // are the same block.
        AccountMessage(accountNotice, "");
        AccountMessage(target, "");
        accountConnection = "connecting";
        UpdateAccountConnection();
        try
        {
            // The preview check sits inside try so the finally block still re-enables everything
            // disabled above.
            if (preview)
            {
                AccountMessage(target, "界面预览 · 不发送请求");
                accountConnection = "unknown";
                return false;
            }
            await action();
            accountConnection = "online";
            return true;
        }
        catch (VerificationCancelledException)
        {
            // A cancelled verification leaves the connection shown as online and reports that
            // nothing was sent.
            accountConnection = "online";
            AccountMessage(target, "已取消安全验证，内容未提交。");
        }
        catch (ServiceFailure failure)
        {
            accountConnection = "online";
            string message = failure.Message;
            // LoginRequired while a user is held means the session expired: identity is reset and
            // the message goes to the page notice too. Without a user it is reported as a failed
            // sign-in instead.
            if (failure.LoginRequired && accountUser != null)
            {
                ResetAccountIdentity();
                message = "登录已过期，请重新登录。";
                AccountMessage(accountNotice, message, true);
            }
            else if (failure.LoginRequired)
            {
                message = "账号或密码不正确，或账号暂不可用。";
            }
            AccountMessage(target, message, true);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException or ArgumentException)
        {
            accountConnection = "offline";
            AccountMessage(target, "暂时无法连接 PRISM 服务，请稍后重试。本机控制不受影响。", true);
        }
        finally
        {
            accountBusy = false;
            if (button != null) button.IsEnabled = true;
            if (accountItems != null) accountItems.IsEnabled = true;
            if (accountNavigation != null) accountNavigation.IsEnabled = true;
            UpdateAccountConnection();
        }
        return false;
    }

    private void UpdateAccountConnection()
    {
        if (accountConnectionLabel != null)
        {
            accountConnectionLabel.Text = accountConnection switch
            {
                "connecting" => "正在连接…",
                "online" => "在线服务可用",
                "offline" => "服务连接中断",
                _ => "尚未连接在线服务"
            };
        }
        if (accountRetry != null)
        {
            // Shown only when offline or not yet connected. It reads "重试" after a failure and "连接"
            // before any attempt.
            accountRetry.Visibility = accountConnection is "offline" or "unknown" ? Visibility.Visible : Visibility.Collapsed;
            accountRetry.IsEnabled = !accountBusy;
            accountRetry.Content = accountConnection == "offline" ? "重试" : "连接";
        }
    }

    private void UpdateAccountUi()
    {
        AccountName.Text = accountUser?.DisplayName ?? "登录";
        AccountButton.ToolTip = accountUser == null ? "PRISM 账号 · 登录或注册" : "PRISM 账号 · " + accountUser.DisplayName;
        AutomationProperties.SetName(AccountButton, accountUser == null ? "PRISM 账号登录" : "PRISM 账号中心");
    }

    /// <summary>
    /// Removes replies, drafts and the selected post tied to the previous identity, and leaves a
    /// prompt to refresh in place of the list.
    /// </summary>
    private void ClearCommunityPrivateView()
    {
        communityReplyInput = null;
        communityMine = false;
        communityPostId = null;
        communityReplyDrafts.Clear();
        communityDraftTitle = communityDraftBody = "";
        if (communityItems != null)
        {
            communityItems.Children.Clear();
            communityItems.Children.Add(CommunityText("账号状态已更新，请刷新社区。", 13, "Muted"));
        }
    }

    private void ResetAccountIdentity()
    {
        // Clears the pending return before dropping the user, and discards the form so the page is
        // re-rendered without the old state.
        CancelAccountReturn();
        accountUser = null;
        accountNameDraft = null;
        accountSection = "overview";
        accountForm?.ClearSecret();
        accountForm = null;
        ClearCommunityPrivateView();
        UpdateAccountUi();
        RenderAccountPage();
    }

    /// <summary>
    /// Returns true only if LoadCommunity completed inside RunCommunity. It skips when the list is
    /// not built or a community request is busy.
    /// </summary>
    private async Task<bool> RefreshCommunityIdentity()
    {
        if (communityItems == null || communityBusy) return false;
        bool refreshed = false;
        await RunCommunity(async () =>
        {
            await LoadCommunity();
            refreshed = true;
        }, null, null);
        return refreshed;
    }

    private async Task RefreshAccountSession()
    {
        await RunAccount(async () =>
        {
            var previous = accountUser;
            var profile = await ProductService.Get<AccountProfile>("account/session");
            // A null session after having a user means it expired. A null session with no user
            // simply stays signed out.
            if (profile == null && previous != null)
            {
                ResetAccountIdentity();
                AccountMessage(accountNotice, "登录已过期，请重新登录。", true);
                return;
            }
            accountUser = profile;
            UpdateAccountUi();
            // The page is rebuilt and the draft dropped only when the user id changes; the same id
            // just refreshes the name in the header.
            if (previous?.Id != profile?.Id)
            {
                accountNameDraft = null;
                RenderAccountPage();
            }
        });
    }

    private TextBlock AccountText(string text, int size = 13, string brush = "Ink")
    {
        var label = Label(text, size, brush);
        // Applies the current text scale so account text follows the user's size setting.
        TextSizing.Apply(label, AccountTextScale);
        return label;
    }

    /// <summary>
    /// Adds a muted caption and then the input to the panel, capping input at the given length (40
    /// by default) and using the caption as its accessible name.
    /// </summary>
    private TextBox AccountField(StackPanel panel, string label, string value = "", int maximum = 40)
    {
        var caption = AccountText(label, 13, "Muted");
        caption.Margin = new Thickness(0, 14, 0, 6);
        panel.Children.Add(caption);
        var input = new TextBox
        {
            Style = (Style)FindResource("CommunityInput"),
            Text = value,
            MaxLength = maximum,
            MinHeight = 42,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetName(input, label);
        TextSizing.Apply(input, AccountTextScale);
        panel.Children.Add(input);
        return input;
    }

    private Button AccountAction(string text, Action action, string style = "QuietButton")
    {
        // The shared Button helper builds it; style, size, accessible name and scaling are then
        // adjusted for the account page.
        var button = Button(text, action, false);
        button.Style = (Style)FindResource(style);
        button.MinHeight = 40;
        button.Padding = new Thickness(14, 8, 14, 8);
        AutomationProperties.SetName(button, text);
        TextSizing.Apply(button, AccountTextScale);
        return button;
    }

    private Border AccountSurface(UIElement content)
    {
        var surface = new PixelBorder
        {
            Child = content,
            Padding = new Thickness(26),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1)
        };
        // Resource references rather than fixed brushes, so a theme change recolours the surface.
        surface.SetResourceReference(Border.BackgroundProperty, "Surface");
        surface.SetResourceReference(Border.BorderBrushProperty, "Line");
        return surface;
    }
}
