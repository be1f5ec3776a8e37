/*
 * Nested helpers of MainWindow that drive several dialogs: a help guide whose searchable topics
 * are rendered into a FlowDocument, a profile-name editor, a logout confirmation, a password
 * change form and an automation-rule editor. The account dialogs pass their server call to
 * owner.RunAccount as a lazily created, cached Func<Task> built from their Send method, along with
 * a status TextBlock and a button, and use its bool result to decide what happens next. The rule
 * editor changes owner.prefs.Rules directly, rebuilds its rows and calls SaveSoon after each
 * change. The guide keeps its side buttons, its compact list and the selected topic in step, and
 * uses a filtering flag to mute the list's selection event while the list is being replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace BrimeMex;

public partial class MainWindow : Window
{
    private sealed partial class GuideDialog
    {
        /// <summary>
        /// Renders one topic, or a fallback page when topic is null. selected is assigned first so
        /// that any SelectionChanged raised by setting compactTopics.SelectedItem reaches
        /// OnCompactTopicChanged with selectedItem == selected and is ignored rather than
        /// re-entering this method.
        /// </summary>
        internal void ShowTopic(GuideTopic topic)
        {
            this.selected = topic;
            foreach ((GuideTopic shown, Button button) in this.buttons)
                ControlChrome.SetSelected(button, shown == topic);
            if (!object.Equals(this.compactTopics.SelectedItem, topic))
                this.compactTopics.SelectedItem = topic;
            // An infinite ColumnWidth keeps the FlowDocument in a single column instead of
            // splitting it into several columns on a wide reader.
            FlowDocument flowDocument = new FlowDocument()
            {
                PagePadding = new Thickness(24.0),
                FontFamily = this.owner.FontFamily,
                FontSize = 14.0,
                LineHeight = 25.0,
                Foreground = this.owner.BrushKey("Ink"),
                ColumnWidth = double.PositiveInfinity
            };
            flowDocument.Blocks.Add(new Paragraph(new Run(topic?.Title ?? "没有找到相关说明"))
            {
                FontSize = 22.0,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0.0, 0.0, 0.0, 18.0)
            });
            if (topic == null)
            {
                flowDocument.Blocks.Add(new Paragraph(new Run("试试简短的关键词，例如“连接”“关灯”或“更新”。"))
                {
                    Foreground = this.owner.BrushKey("Muted")
                });
            }
            else
            {
                // Blank lines are skipped. A line beginning with "### " becomes a 16pt semibold
                // heading with those four characters removed, so "### Setup" renders as "Setup".
                // Every other line becomes a 14pt body paragraph.
                foreach (string line in topic.Lines.Where(line => !string.IsNullOrWhiteSpace(line)))
                {
                    bool heading = line.StartsWith("### ", StringComparison.Ordinal);
                    flowDocument.Blocks.Add(new Paragraph(new Run(heading ? line[4..] : line))
                    {
                        FontSize = heading ? 16.0 : 14.0,
                        FontWeight = heading ? FontWeights.SemiBold : FontWeights.Normal,
                        Margin = heading ? new Thickness(0.0, 12.0, 0.0, 8.0) : new Thickness(0.0, 0.0, 0.0, 14.0)
                    });
                }
            }
            this.reading.Document = flowDocument;
            // Returns the first ScrollViewer yielded by Descendants for the reader to the top, so
            // a new topic does not open at the previous topic's scroll offset.
            MainWindow.Descendants(this.reading).OfType<ScrollViewer>().FirstOrDefault()?.ScrollToTop();
        }

        /// <summary>
        /// Rebuilds the side buttons and the compact list from the topics that match the trimmed
        /// search text. The current topic stays selected if it is still among the matches;
        /// otherwise the first match is shown, or the fallback page when nothing matches.
        /// </summary>
        internal void ApplyFilter()
        {
            this.filtering = true;
            GuideTopic[] matches = this.topics.Where(topic => topic.Matches(this.search.Text.Trim())).ToArray();
            this.navigation.Children.Clear();
            this.buttons.Clear();
            foreach (GuideTopic topic in matches)
            {
                // In C# each foreach iteration has its own topic variable, so every button's
                // closure opens its own topic.
                Button button = this.owner.Button(topic.Title, () => this.ShowTopic(topic), true);
                button.Style = (Style)this.owner.FindResource("ChoiceButton");
                button.HorizontalContentAlignment = HorizontalAlignment.Left;
                button.Padding = new Thickness(12.0, 10.0, 12.0, 10.0);
                button.Margin = new Thickness(0.0, 0.0, 0.0, 5.0);
                this.navigation.Children.Add(button);
                this.buttons.Add((topic, button));
            }
            // While filtering is true, the SelectionChanged raised by replacing ItemsSource is
            // ignored. The ShowTopic call at the end then selects the right item.
            this.compactTopics.ItemsSource = matches;
            this.filtering = false;
            // The placeholder uses the untrimmed length, so text made only of spaces hides the
            // placeholder. The hint uses the trimmed length and still shows the version line,
            // while three matches for a real query read as a count of 3.
            this.placeholder.Visibility = this.search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            this.hint.Text = this.search.Text.Trim().Length == 0 ? "PRISM " + Program.Version + " · 离线可查阅" : $"找到 {matches.Length} 个相关主题";
            this.ShowTopic(matches.Contains(this.selected) ? this.selected : matches.FirstOrDefault());
        }

        /// <summary>
        /// Ignores changes made while filtering, a cleared or non-topic selection, and re-selection
        /// of the topic already shown.
        /// </summary>
        internal void OnCompactTopicChanged(object a, SelectionChangedEventArgs b)
        {
            if (this.filtering || !(this.compactTopics.SelectedItem is GuideTopic selectedItem) || selectedItem == this.selected)
                return;
            this.ShowTopic(selectedItem);
        }

        internal void OnSearchChanged(object a, TextChangedEventArgs b) => this.ApplyFilter();

        /// <summary>
        /// When the root is narrower than 640 px, the side navigation is hidden, the compact list
        /// is shown and both leading columns shrink to zero. Otherwise they are 168 px for
        /// navigation plus a 20 px gap.
        /// </summary>
        internal void OnRootSizeChanged(object a, SizeChangedEventArgs b)
        {
            bool compact = this.root.ActualWidth < 640.0;
            this.navigationScroll.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
            this.compactTopics.Visibility = compact ? Visibility.Visible : Visibility.Collapsed;
            this.body.ColumnDefinitions[0].Width = new GridLength(compact ? 0.0 : 168.0);
            this.body.ColumnDefinitions[1].Width = new GridLength(compact ? 0.0 : 20.0);
        }

        /// <summary>
        /// Escape closes the dialog. Ctrl+F focuses the search box and selects its text; the
        /// equality test means Ctrl together with Shift or Alt does not qualify.
        /// </summary>
        internal void OnDialogKeyDown(object a, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.dialog.Close();
                e.Handled = true;
            }
            else
            {
                if (e.Key != Key.F || System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Control)
                    return;
                this.search.Focus();
                this.search.SelectAll();
                e.Handled = true;
            }
        }
    }

    private sealed class ProfileEditor
    {
        public TextBox name;
        public MainWindow owner;
        public TextBlock result;
        public Button save;
        public Func<Task> saveAction;

        /// <summary>
        /// A blank name shows an error and refocuses the field without sending anything. Otherwise
        /// SendProfile runs through RunAccount. Afterwards Save is re-enabled only if a draft is
        /// still pending and the name is non-blank, and on success the community identity is
        /// refreshed.
        /// </summary>
        internal async void Submit()
        {
            if (string.IsNullOrWhiteSpace(this.name.Text))
            {
                this.owner.AccountMessage(this.result, "请输入显示昵称。", true);
                this.name.Focus();
            }
            else
            {
                this.save.Content = "正在保存…";
                bool saved = await this.owner.RunAccount(this.saveAction ?? (this.saveAction = this.SendProfile), this.result, this.save);
                this.save.Content = "保存更改";
                this.save.IsEnabled = this.owner.AccountHasDraft && !string.IsNullOrWhiteSpace(this.name.Text);
                if (saved)
                {
                    this.owner.AccountMessage(this.result, "资料已保存", false);
                    await this.owner.RefreshCommunityIdentity();
                }
            }
        }

        /// <summary>
        /// Sends the trimmed name. A null reply throws ServiceFailure so that RunAccount sees a
        /// failure; a reply stores the returned profile, clears the draft and refreshes the account
        /// UI.
        /// </summary>
        internal async Task SendProfile()
        {
            AccountProfile accountProfile = await this.owner.ProductService.Send<AccountProfile>("account/profile", new ProfileUpdate<string>(this.name.Text.Trim()), true);
            this.owner.accountUser = accountProfile ?? throw new ServiceFailure("保存未完成，请重试。", false);
            this.owner.accountNameDraft = null;
            this.owner.UpdateAccountUi();
        }

        /// <summary>
        /// Each keystroke records the draft, recomputes whether Save is enabled (it stays off while
        /// accountBusy is set) and clears the previous message.
        /// </summary>
        internal void OnNameChanged(object a, TextChangedEventArgs b)
        {
            this.owner.accountNameDraft = this.name.Text;
            this.save.IsEnabled = this.owner.AccountHasDraft && !string.IsNullOrWhiteSpace(this.name.Text) && !this.owner.accountBusy;
            this.owner.AccountMessage(this.result, "", false);
        }

        /// <summary>
        /// Enter raises Click on Save only while Save is enabled, so it follows the same path as a
        /// mouse click.
        /// </summary>
        internal void OnNameKeyDown(object a, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return || !this.save.IsEnabled)
                return;
            this.save.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            e.Handled = true;
        }
    }

    private sealed class LogoutDialog
    {
        public Button logout;
        public MainWindow owner;
        public TextBlock status;
        public Window dialog;
        public Func<Task> logoutAction;

        /// <summary>
        /// The dialog closes after a successful logout, and also after a failed one when
        /// accountUser is already null. It stays open only when the call failed and a user is still
        /// signed in.
        /// </summary>
        internal async void Confirm()
        {
            this.logout.Content = "正在退出…";
            bool loggedOut = await this.owner.RunAccount(this.logoutAction ?? (this.logoutAction = this.SendLogout), this.status, this.logout);
            this.logout.Content = "确认退出";
            if (!loggedOut && this.owner.accountUser != null)
                return;
            this.dialog.Close();
        }

        /// <summary>
        /// ResetAccountIdentity runs only if the logout request completes without throwing.
        /// </summary>
        internal async Task SendLogout()
        {
            await this.owner.ProductService.Send<JsonElement>("account/logout", null, false);
            this.owner.ResetAccountIdentity();
        }
    }

    private sealed class PasswordDialog
    {
        public AccountSecret old;
        public MainWindow owner;
        public TextBlock status;
        public AccountSecret password;
        public AccountSecret confirm;
        public StackPanel panel;
        public Button save;
        public Window dialog;
        public Func<Task> updateAction;

        /// <summary>
        /// Checks run in order: the current password is non-empty, the new password passes
        /// ValidPassword, and the confirmation matches. The first check that fails shows its
        /// message and focuses its field. The panel is disabled while the request runs. On success
        /// all three secrets are cleared; on failure the dialog closes only if accountUser has
        /// become null.
        /// </summary>
        internal async void Submit()
        {
            if (this.old.Value.Length == 0)
            {
                this.owner.AccountMessage(this.status, "请输入当前密码。", true);
                this.old.FocusInput();
            }
            else if (!MainWindow.AccountForm.ValidPassword(this.password.Value))
            {
                this.owner.AccountMessage(this.status, "新密码须为 12–256 位，包含大小写字母、数字和符号。", true);
                this.password.FocusInput();
            }
            else if (this.password.Value != this.confirm.Value)
            {
                this.owner.AccountMessage(this.status, "两次输入的新密码不一致。", true);
                this.confirm.FocusInput();
            }
            else
            {
                this.panel.IsEnabled = false;
                this.save.Content = "正在更新…";
                bool updated = await this.owner.RunAccount(this.updateAction ?? (this.updateAction = this.SendPassword), this.status, this.save);
                this.panel.IsEnabled = true;
                this.save.Content = "更新密码";
                if (updated)
                {
                    this.old.Clear();
                    this.password.Clear();
                    this.confirm.Clear();
                    this.owner.AccountMessage(this.status, "密码已更新", false);
                }
                else
                {
                    if (this.owner.accountUser != null)
                        return;
                    this.dialog.Close();
                }
            }
        }

        internal async Task SendPassword()
        {
            await this.owner.ProductService.Send<JsonElement>("account/password", new PasswordChange<string, string>(this.old.Value, this.password.Value), false);
        }

        /// <summary>
        /// Closing clears all three secrets whatever the outcome of the form.
        /// </summary>
        internal void OnClosed(object a, EventArgs b)
        {
            this.old.Clear();
            this.password.Clear();
            this.confirm.Clear();
        }
    }

    private sealed class RuleEditor
    {
        public MainWindow owner;
        public StackPanel rows;
        public ComboBox trigger;
        public TextBox time;
        public ComboBox action;
        public string[] choices;
        public TextBlock error;

        internal void SetRulesEnabled(bool v) => this.owner.prefs.RulesEnabled = v;

        /// <summary>
        /// Rebuilds one row per rule from a copy of the list. Each row has a checkbox that writes
        /// Enabled and saves, a summary label, and a delete button that removes the rule, rebuilds
        /// the rows and saves.
        /// </summary>
        internal void RefreshRows()
        {
            this.rows.Children.Clear();
            foreach (AutomationRule rule in this.owner.prefs.Rules.ToArray())
            {
                WrapPanel wrapPanel = new WrapPanel()
                {
                    Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
                };
                CheckBox check = new CheckBox()
                {
                    IsChecked = rule.Enabled,
                    VerticalAlignment = VerticalAlignment.Center
                };
                check.Click += (_, _) =>
                {
                    rule.Enabled = check.IsChecked.GetValueOrDefault();
                    this.owner.SaveSoon();
                };
                wrapPanel.Children.Add(check);
                // Lock, unlock and resume triggers get fixed labels, and any other trigger shows
                // rule.Time. Off and pause get fixed labels, and any other action shows SceneName.
                // For example, Trigger "time", Time "22:30" and Action "off" produce "22:30 · "
                // followed by the off label.
                wrapPanel.Children.Add(this.owner.Label((rule.Trigger == "lock" ? "锁屏" : (rule.Trigger == "unlock" ? "解锁" : (rule.Trigger == "resume" ? "唤醒" : rule.Time))) + " · " + (rule.Action == "off" ? "全部关灯" : (rule.Action == "pause" ? "暂停动态" : rule.SceneName)), 13, "Ink"));
                wrapPanel.Children.Add(this.owner.Button("删除", () =>
                {
                    this.owner.prefs.Rules.Remove(rule);
                    this.RefreshRows();
                    this.owner.SaveSoon();
                }, true));
                this.rows.Children.Add(wrapPanel);
            }
        }

        internal void AddRule()
        {
            // The trigger index maps to time, lock, unlock or resume. Action index 0 is off, 1 is
            // pause and any higher index is a scene whose name is read from choices at the same
            // index, so index 3 takes choices[3]. Time is copied for every trigger, and Valid
            // decides whether the rule is acceptable.
            AutomationRule rule = new AutomationRule()
            {
                Trigger = new string[4]
                {
                    "time",
                    "lock",
                    "unlock",
                    "resume"
                }[this.trigger.SelectedIndex],
                Time = this.time.Text,
                Action = this.action.SelectedIndex == 0 ? "off" : (this.action.SelectedIndex == 1 ? "pause" : "scene"),
                SceneName = this.action.SelectedIndex > 1 ? this.choices[this.action.SelectedIndex] : ""
            };
            // A rule that is not Valid and a list that already holds 32 rules both produce the
            // same message, and nothing is added.
            if (!rule.Valid || this.owner.prefs.Rules.Count >= 32)
            {
                this.error.Text = "请检查时间格式，最多 32 条规则。";
            }
            else
            {
                this.owner.prefs.Rules.Add(rule);
                this.RefreshRows();
                this.owner.SaveSoon();
            }
        }
    }
}
