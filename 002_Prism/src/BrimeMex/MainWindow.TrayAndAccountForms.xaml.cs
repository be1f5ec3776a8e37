/*
 * Builds the tray menu and the account sign-in and registration forms. Each tray command wraps an
 * async action and reports any exception through the status line and tray feedback, and the tray
 * handlers hand off to window methods such as RunBusy, RequestOff and RestoreFromTray. AccountForm
 * checks its input in order, then sends a login or register payload through owner.RunAccount,
 * which receives the status text and submit button. On success it stores the profile and refreshes
 * the account UI. AccountSecret keeps a PasswordBox and a plain TextBox in step, and LightTarget
 * is a bindable row that raises change notices only when its preview colour changes.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using LibreHardwareMonitor.Hardware;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using IoPath = System.IO.Path;
using MediaColor = System.Windows.Media.Color;

namespace BrimeMex;

public partial class MainWindow : Window
{
    TrayCommand CreateTrayCommand(string id, string title, TraySymbol symbol, Func<Task> action = null, bool enabled = true, string hint = "", string description = "")
    {
        // When action is null, no Click handler is attached, so the command does nothing when
        // clicked.
        var c = new TrayCommand(id, title, symbol) { Enabled = enabled, Hint = hint, Description = description };
        if (action != null)
            c.Click += async (_, _) =>
            {
                // The handler is async void, so catching here stops a failing action from escaping
                // the event; the message is shown both in the window status and as tray feedback.
                try { await action(); }
                catch (Exception ex) { SetStatus(ex.Message, true); TrayFeedback(ex.Message, true); }
            };
        return c;
    }
    void AddTrayCommand(string id, string title, TraySymbol symbol, Func<Task> action, bool enabled = true, string hint = "", string description = "") =>
        trayMenu.Items.Add(CreateTrayCommand(id, title, symbol, action, enabled, hint, description));
    PrismTrayMenu AddTraySubmenu(TrayCommand item)
    {
        // The submenu takes the current dark flag and a width of 288. The item is added to the
        // tray menu straight away, and the returned menu is left for the caller to fill.
        var menu = new PrismTrayMenu(dark, 288);
        item.DropDown = menu; trayMenu.Items.Add(item);
        return menu;
    }
    void AddTraySeparator() => trayMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
    Task OpenFromTray() { RestoreFromTray(); return Task.CompletedTask; }
    /// <summary>
    /// SyncRunning is read when the command runs, so the same entry pauses or resumes depending on
    /// the state at the time of the click.
    /// </summary>
    Task ToggleLightingFromTray() => RunBusy(SyncRunning ? PauseLighting : ResumeLighting);
    async Task TurnOffFromTray()
    {
        await RequestOff();
        // If busy is still set after RequestOff returns, the off request is reported as queued;
        // otherwise the current status text is echoed.
        TrayFeedback(busy ? "关灯已排队" : StatusText.Text, false);
    }
    Task ConnectFromTray() => RunBusy(Connect);
    Task OpenSettingsFromTray() { RestoreFromTray(); ShowSettings(); return Task.CompletedTask; }
    Task OpenDiagnosticsFromTray() { RestoreFromTray(); ShowDiagnostics(); return Task.CompletedTask; }
    /// <summary>
    /// forceExit is set before Close() so the flag is already in place while the window closes.
    /// </summary>
    Task ExitFromTray() { forceExit = true; Close(); return Task.CompletedTask; }

    /// <summary>
    /// A stacked sign-in or registration form whose layout is switched by ChangeMode.
    /// Registration-only controls are collapsed while signing in.
    /// </summary>
    sealed class AccountForm : StackPanel
    {
        readonly MainWindow owner;
        readonly TextBox username, nickname;
        readonly AccountSecret secret;
        readonly TextBlock heading, hint, status;
        readonly StackPanel nicknamePanel;
        readonly CheckBox terms;
        readonly Button mode; readonly Button submit, agreementHelp;
        readonly Action modeChanged;
        internal bool Registering { get; private set; }
        internal AccountForm(MainWindow owner, Action modeChanged = null)
        {
            this.owner = owner; this.modeChanged = modeChanged;
            var top = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
            mode = owner.AccountAction("创建账号", () => ChangeMode(!Registering), "QuietButton");
            DockPanel.SetDock(mode, Dock.Right); top.Children.Add(mode);
            heading = owner.AccountText("登录", 19, "Ink"); heading.FontWeight = FontWeights.SemiBold;
            heading.VerticalAlignment = VerticalAlignment.Center; top.Children.Add(heading); Children.Add(top);
            username = owner.AccountField(this, "账号", "", 32);
            username.ToolTip = "3–32 位英文、数字或下划线";
            nicknamePanel = new StackPanel(); nickname = owner.AccountField(nicknamePanel, "显示昵称", "", 40); Children.Add(nicknamePanel);
            secret = new AccountSecret(owner, "密码"); Children.Add(secret);
            hint = owner.AccountText("12–256 位，包含大小写字母、数字和符号。", 12, "Muted");
            hint.Margin = new Thickness(0, 8, 0, 0); Children.Add(hint);
            terms = new CheckBox { Content = owner.AccountText("同意账号使用约定与社区规则", 12, "Ink"), Margin = new Thickness(0, 16, 0, 0) };
            Children.Add(terms);
            agreementHelp = owner.AccountAction("阅读约定", owner.ShowAccountHelp, "QuietButton");
            agreementHelp.HorizontalAlignment = HorizontalAlignment.Left; agreementHelp.MinHeight = 32; Children.Add(agreementHelp);
            status = owner.AccountText("", 12, "Muted"); status.Margin = new Thickness(0, 14, 0, 0);
            status.Visibility = Visibility.Collapsed; Children.Add(status);
            submit = owner.AccountAction("登录", () => Submit(), "PrimaryButton");
            submit.Margin = new Thickness(0, 22, 0, 0); submit.HorizontalAlignment = HorizontalAlignment.Stretch;
            Children.Add(submit);
            var note = owner.AccountText("登录状态仅在本次运行期间保留。", 12, "Muted");
            note.Margin = new Thickness(0, 12, 0, 0); Children.Add(note);
            // Enter submits only while the form is enabled and no account operation is running.
            // The returned task is discarded.
            KeyDown += (_, e) => { if (e.Key == Key.Enter && IsEnabled && !owner.accountBusy) { _ = Submit(); e.Handled = true; } };
            // Clearing on Unloaded stops the password from staying in the controls after the form
            // leaves the visual tree.
            Unloaded += (_, _) => ClearSecret();
            // initializing is true, so the accountBusy guard is skipped and the sign-in layout is
            // always set up at construction.
            ChangeMode(false, true);
        }
        void ChangeMode(bool registering, bool initializing = false)
        {
            // Outside construction, mode switches are ignored while an account request is in
            // flight. Each switch clears the password and the status message.
            if (owner.accountBusy && !initializing) return;
            Registering = registering; ClearSecret(); owner.AccountMessage(status, "", false);
            nicknamePanel.Visibility = hint.Visibility = agreementHelp.Visibility = terms.Visibility = registering ? Visibility.Visible : Visibility.Collapsed;
            heading.Text = registering ? "创建账号" : "登录";
            mode.Content = registering ? "返回登录" : "创建账号"; AutomationProperties.SetName(mode, (string)mode.Content);
            submit.Content = registering ? "创建账号" : "登录"; AutomationProperties.SetName(submit, (string)submit.Content);
            modeChanged?.Invoke();
        }
        /// <summary>
        /// Needs a length of 12–256 and at least one uppercase letter, lowercase letter, digit, and
        /// character that is neither letter nor digit, so a space counts as a symbol.
        /// "Abcdefghij1!" passes; "abcdefghij1!" fails for lack of an uppercase letter.
        /// </summary>
        internal static bool ValidPassword(string value) =>
            value.Length is >= 12 and <= 256 && value.Any(char.IsUpper) && value.Any(char.IsLower) &&
            value.Any(char.IsDigit) && value.Any(c => !char.IsLetterOrDigit(c));
        async Task Submit()
        {
            if (owner.accountBusy) return;
            // The trimmed username must be 3–32 ASCII letters, digits or underscores: "user_01"
            // passes and "ab" fails. The checks run in order, and only the first failure is shown,
            // with focus moved to its field.
            if (!Regex.IsMatch(username.Text.Trim(), "^[A-Za-z0-9_]{3,32}$"))
            { owner.AccountMessage(status, "账号需为 3–32 位英文、数字或下划线。", true); username.Focus(); return; }
            if (Registering && string.IsNullOrWhiteSpace(nickname.Text))
            { owner.AccountMessage(status, "请输入显示昵称。", true); nickname.Focus(); return; }
            // && binds tighter than ||, so sign-in only needs a non-empty password, while
            // registration also needs ValidPassword.
            if (secret.Value.Length == 0 || Registering && !ValidPassword(secret.Value))
            { owner.AccountMessage(status, Registering ? "密码须为 12–256 位，包含大小写字母、数字和符号。" : "请输入密码。", true); secret.FocusInput(); return; }
            if (Registering && terms.IsChecked != true)
            { owner.AccountMessage(status, "请先阅读账号帮助，并同意账号使用约定与社区规则。", true); terms.Focus(); return; }
            // Registering is captured here so the payload, the endpoint and the restored button
            // label all use the mode in effect at submit time.
            bool registering = Registering, createdWithoutSession = false;
            IsEnabled = false; submit.Content = registering ? "正在创建…" : "正在登录…";
            bool ok = await owner.RunAccount(async () =>
            {
                object payload = registering
                    ? new { Username = username.Text.Trim(), Nickname = nickname.Text.Trim(), Password = secret.Value, AcceptTerms = true }
                    : (object)new { Username = username.Text.Trim(), Password = secret.Value };
                var profile = await owner.ProductService.Send<AccountProfile>(registering ? "account/register" : "account/login", payload, false);
                // On registration, a null profile means the account exists but no session was
                // returned; the flag sends the form back to sign-in instead of failing.
                if (profile == null && registering) { createdWithoutSession = true; return; }
                // A profile without an Id or username is treated as a failed login and raised as a
                // ServiceFailure.
                if (profile == null || profile.Id == Guid.Empty || string.IsNullOrWhiteSpace(profile.Username))
                    throw new ServiceFailure("登录未完成，请重试。", false);
                // The profile is stored and the name draft and section are reset before the UI is
                // rebuilt; the password is cleared once it is no longer needed.
                owner.accountUser = profile; owner.accountNameDraft = null; owner.accountSection = "overview"; ClearSecret();
                owner.UpdateAccountUi(); owner.RenderAccountPage();
            }, status, submit);
            // The form is re-enabled and its label restored whether or not the request succeeded.
            IsEnabled = true; submit.Content = registering ? "创建账号" : "登录";
            // After a profile-less registration, the form returns to sign-in with a prompt. A full
            // session continues into CompleteAccountReturn.
            if (ok && createdWithoutSession)
            { ChangeMode(false); owner.AccountMessage(status, "账号已创建，请登录。", false); }
            else if (ok) await owner.CompleteAccountReturn();
        }
        internal void ClearSecret() => secret.Clear();
    }
    /// <summary>
    /// Password entry with a show/hide toggle. The PasswordBox and the TextBox share one grid cell
    /// and only one is visible at a time; the reveal button sits over their right edge, which the
    /// right padding of 60 × AccountTextScale keeps free.
    /// </summary>
    sealed class AccountSecret : StackPanel
    {
        /// <summary>
        /// changing stops plain.TextChanged from writing back into the PasswordBox during
        /// programmatic edits.
        /// </summary>
        readonly PasswordBox password; readonly TextBox plain; readonly Button reveal; bool changing;
        /// <summary>
        /// The PasswordBox is always the source of truth; edits in the visible TextBox are copied
        /// into it.
        /// </summary>
        internal string Value => password.Password;
        internal AccountSecret(MainWindow owner, string label)
        {
            var lb = owner.AccountText(label, 13, "Muted"); lb.Margin = new Thickness(0, 14, 0, 6); Children.Add(lb);
            var grid = new Grid(); Children.Add(grid);
            password = new PasswordBox { Style = (Style)owner.FindResource("CommunityPassword"), MaxLength = 256, MinHeight = 42, Padding = new Thickness(12, 9, 60 * owner.AccountTextScale, 9), VerticalContentAlignment = VerticalAlignment.Center };
            plain = new TextBox { Style = (Style)owner.FindResource("CommunityInput"), MaxLength = 256, MinHeight = 42, Padding = new Thickness(12, 9, 60 * owner.AccountTextScale, 9), Visibility = Visibility.Collapsed, VerticalContentAlignment = VerticalAlignment.Center };
            TextSizing.Apply(password, owner.AccountTextScale); TextSizing.Apply(plain, owner.AccountTextScale);
            AutomationProperties.SetName(password, label);
            AutomationProperties.SetName(plain, $"{label}（可见）");
            grid.Children.Add(password); grid.Children.Add(plain);
            reveal = owner.AccountAction("显示", () =>
            {
                // shown is true while the masked box is visible, so the click reveals the text.
                // Hiding empties the TextBox so no plain text is left in it, and changing keeps
                // that empty write from wiping the password.
                bool shown = password.Visibility == Visibility.Visible; changing = true;
                plain.Text = shown ? password.Password : ""; changing = false;
                password.Visibility = shown ? Visibility.Collapsed : Visibility.Visible;
                plain.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
                reveal.Content = shown ? "隐藏" : "显示";
                AutomationProperties.SetName(reveal, $"{(shown ? "隐藏" : "显示")}{label}");
                FocusInput();
            }, "QuietButton");
            AutomationProperties.SetName(reveal, $"显示{label}");
            reveal.Padding = new Thickness(8, 4, 8, 4); reveal.MinWidth = 46; reveal.MinHeight = 32; reveal.Margin = new Thickness(0, 4, 4, 4);
            reveal.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Children.Add(reveal);
            // Typing in the revealed box mirrors each change into the PasswordBox so Value stays
            // current.
            plain.TextChanged += (_, _) => { if (!changing) password.Password = plain.Text; };
        }
        internal void FocusInput() { if (plain.Visibility == Visibility.Visible) plain.Focus(); else password.Focus(); }
        internal void Clear()
        {
            // Clear always returns to the masked state, and the button's accessible name is
            // rebuilt from the PasswordBox's automation name.
            changing = true; password.Clear(); plain.Clear(); changing = false;
            password.Visibility = Visibility.Visible; plain.Visibility = Visibility.Collapsed;
            reveal.Content = "显示"; AutomationProperties.SetName(reveal, $"显示{AutomationProperties.GetName(password)}");
        }
    }
    /// <summary>
    /// Row model for one device zone. Only the preview colour raises PropertyChanged; Label and
    /// Selected change silently.
    /// </summary>
    sealed class LightTarget : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public RgbDevice Device { get; init; }
        public int Zone { get; init; }
        public string Key { get; init; } = "";
        public string Label { get; set; } = "";
        public bool Selected { get; set; } = true;
        public bool Enabled { get; init; } = true;
        public string ColorText { get; private set; } = "";
        public Brush ColorBrush { get; private set; } = Brushes.Transparent;
        public void SetPreview(string hex)
        {
            // An unchanged hex returns early, so no new brush is created and no notifications are
            // sent.
            if (ColorText == hex) return;
            ColorText = hex; ColorBrush = new SolidColorBrush(SceneCatalog.Color(hex));
            PropertyChanged?.Invoke(this, new(nameof(ColorText)));
            PropertyChanged?.Invoke(this, new(nameof(ColorBrush)));
        }
        /// <summary>
        /// Returns Label so the row shows its name wherever it is rendered without a template.
        /// </summary>
        public override string ToString() => Label;
    }
}
