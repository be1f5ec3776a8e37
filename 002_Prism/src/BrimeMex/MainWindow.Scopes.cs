/*
 * Holds the state and event handlers behind the main window's community page, its post-editor,
 * calibration and native-mode dialogs, and the shell chrome. Each scope object keeps the dialog
 * controls and values it needs in public fields and reaches the window through an owner reference
 * (or parent.owner). Handlers read those controls, update the window's fields and preferences,
 * then call back into window methods to load, render or save. Several scopes cache their async
 * work as a Func<Task> and pass it to RunCommunity or RunBusy, so one delegate instance is reused
 * on every call.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeMex;

public partial class MainWindow : Window
{
    private sealed partial class CommunityScope
    {
        internal async void OpenCommunity()
        {
            // The flag is set before the await, so a second call during loading returns at once
            // instead of loading twice; a failed load clears it so the next visit retries.
            if (owner.communityLoaded)
            {
                return;
            }
            owner.communityLoaded = true;
            // The delegate is cached in loadSession so repeat calls pass the same instance.
            if (!await owner.RunCommunity(loadSession ?? (loadSession = LoadSession), null, null)) owner.communityLoaded = false;
        }

        internal async Task LoadSession()
        {
            // The session profile is fetched and stored first, so the account UI and page render
            // from it before the community feed loads.
            AccountProfile result = await owner.ProductService.Get<AccountProfile>("account/session");
            owner.accountUser = result;
            owner.UpdateAccountUi();
            owner.RenderAccountPage();
            await owner.LoadCommunity();
        }
    }

    private sealed class CommunityCategoryScope
    {
        public string category;

        public CommunityScope parent;

        public Func<Task> load;

        internal void Select()
        {
            // The "mine" category is checked against RequireAccount before any load starts; if
            // that returns false, nothing changes.
            if (category == "mine" && !parent.owner.RequireAccount("mine"))
            {
                return;
            }

            // The returned task is not awaited, so Select returns while the load is still running.
            parent.owner.RunCommunity(load ?? (load = LoadCategory), null, null);
        }

        internal async Task LoadCategory()
        {
            // "mine" is a flag rather than a real category, so the category filter is set to an
            // empty string in that case; any other key is used as given.
            parent.owner.communityMine = category == "mine";
            parent.owner.communityCategory = (parent.owner.communityMine ? "" : category);
            // Switching category goes back to page 1 and clears the open post, so LoadCommunity
            // shows the list from the start.
            parent.owner.communityPage = 1;
            parent.owner.communityPostId = null;
            await parent.owner.LoadCommunity();
        }
    }

    private sealed class PostEditorScope
    {
        public TextBox body;

        public Button template;

        public string category;

        public List<(Button Button, string Key)> categoryButtons;

        public Grid feedbackTools;

        public MainWindow owner;

        public CommunityPost original;

        public TextBox title;

        public TextBox version;

        public bool submitted;

        public Window dialog;

        public TextBlock status;

        public Button save;

        public Func<Task> submit;

        internal void FillTemplate()
        {
            // The template is inserted only when the body is empty or whitespace, so text the user
            // has typed is never overwritten.
            if (body.Text.Trim().Length == 0)
            {
                body.Text = "发生了什么：\n\n复现步骤：\n1. \n2. \n\n预期表现：\n\n实际表现：\n\n已尝试的处理：\n";
            }
        }

        internal void UpdateTemplateButton()
        {
            // Uses the same empty-body test as FillTemplate, so the button is enabled exactly when
            // filling would do something.
            template.IsEnabled = body.Text.Trim().Length == 0;
        }

        internal void OnBodyChanged(object _, TextChangedEventArgs __)
        {
            UpdateTemplateButton();
        }

        internal void SelectCategory(string selected)
        {
            category = selected;
            foreach (var (button, key) in categoryButtons)
            {
                // Each button is marked selected only when its key matches, so at most one
                // matching key shows as selected.
                ControlChrome.SetSelected(button, key == category);
            }
            // The version tools are shown only for the "feedback" category, which matches
            // SubmitPost sending a version only for that category.
            feedbackTools.Visibility = (category == "feedback" ? Visibility.Visible : Visibility.Collapsed);
        }

        internal void Submit()
        {
            owner.RunCommunity(submit ?? (submit = SubmitPost), status, save);
        }

        internal async Task SubmitPost()
        {
            // With no original, the post goes to "posts"; when editing, it goes to "posts/{Id}",
            // and the third argument is true. The version is blank outside "feedback", and
            // revision is 0 for a new post.
            CommunityPost result = await owner.ProductService.Send<CommunityPost>((original == null) ? "posts" : $"posts/{original.Id}", new
            {
                category,
                title = title.Text.Trim(),
                body = body.Text.Trim(),
                version = (category == "feedback") ? version.Text.Trim() : "",
                revision = original?.Revision ?? 0
            }, original != null);
            // submitted is set before dialog.Close so that OnClosed, which runs on close, does not
            // store this post back as a draft. If Send throws, none of these lines run, the dialog
            // stays open and the draft is kept.
            submitted = true;
            owner.communityDraftTitle = (owner.communityDraftBody = "");
            owner.communityPostId = result.Id;
            owner.communityCommentPage = 1;
            dialog.Close();
            await owner.LoadCommunity();
            // The notice is set after LoadCommunity finishes.
            owner.communityNotice.Text = "已提交审核，可在“我的发布”查看进度。";
        }

        internal void OnClosed(object _, EventArgs __)
        {
            // Only an unsent new post is kept as a draft; closing an edit of an existing post
            // never touches the stored draft.
            if (!submitted && original == null)
            {
                owner.communityDraftTitle = title.Text;
                owner.communityDraftBody = body.Text;
                owner.communityDraftCategory = category;
            }
        }
    }

    private sealed class CategoryButtonScope
    {
        public string key;

        public PostEditorScope editor;

        internal void Select()
        {
            editor.SelectCategory(key);
        }
    }

    private sealed class CalibrationScope
    {
        public DeviceCalibration draft;

        public MainWindow owner;

        public Border swatch;

        public StackPanel panel;

        public TextBox offset;

        public TextBlock error;

        public CheckBox reverse;

        public RgbDevice device;

        public Window window;

        internal void UpdateSwatch()
        {
            // The calibration draft is applied to the window's current primary colour and
            // brightness, so the swatch previews the unsaved calibration.
            uint color = draft.Apply(SceneCatalog.Pack(owner.Draft.Primary, owner.Draft.Brightness));
            // The packed value keeps red in the low byte, then green, then blue; for example,
            // 0x00332211 gives R=0x11, G=0x22, B=0x33.
            swatch.Background = new SolidColorBrush(Color.FromRgb((byte)color, (byte)(color >> 8), (byte)(color >> 16)));
        }

        internal void AddSlider(string title, double min, double max, double value, Action<double> change)
        {
            TextBlock text = owner.Label(title + " · " + value.ToString("0.##"), 12, "Ink");
            Slider slider = new Slider
            {
                Minimum = min,
                Maximum = max,
                Value = value,
                Margin = new Thickness(0.0, 2.0, 0.0, 12.0)
            };
            panel.Children.Add(text);
            panel.Children.Add(slider);
            // Each change writes into the draft through the given setter, refreshes the label to
            // at most two decimals and redraws the swatch.
            slider.ValueChanged += delegate
            {
                change(slider.Value);
                text.Text = title + " · " + slider.Value.ToString("0.##");
                UpdateSwatch();
            };
        }

        internal void SetRed(double value)
        {
            draft.Red = value;
        }

        internal void SetGreen(double value)
        {
            draft.Green = value;
        }

        internal void SetBlue(double value)
        {
            draft.Blue = value;
        }

        internal void SetGamma(double value)
        {
            draft.Gamma = value;
        }

        internal void SetLimit(double value)
        {
            // The slider value is truncated toward zero, so 12.9 becomes 12.
            draft.Limit = (int)value;
        }

        internal void Save()
        {
            // Empty or non-integer text fails the parse, and the range 0 to 4096 is inclusive;
            // "5000" and "-1" both show the error and leave the window open.
            if (!int.TryParse(offset.Text, out var result) || result < 0 || result > 4096)
            {
                error.Text = "请输入 0–4096 的整数。";
                return;
            }
            draft.Offset = result;
            draft.Reverse = reverse.IsChecked == true;
            // The draft is stored under the device identity, replacing any earlier calibration for
            // that device, then marked dirty and written to preferences.
            owner.prefs.Calibration[device.Identity] = draft;
            owner.dirty = true;
            owner.SavePreferences();
            owner.SetStatus("校准已保存，重新应用灯效后生效。", false);
            window.Close();
        }
    }

    private sealed class NativeModeScope
    {
        public RgbMode[] modes;

        public ComboBox select;

        public Slider speed;

        public TextBlock speedLabel;

        public Window window;

        public MainWindow owner;

        public RgbDevice device;

        internal void UpdateSpeed()
        {
            RgbMode rgbMode = modes[select.SelectedIndex];
            // Speed controls are shown only when bit 0 of the mode flags is set; otherwise the
            // descriptor is not read at all.
            bool hasSpeed = (rgbMode.Flags & 1) != 0;
            speed.Visibility = (speedLabel.Visibility = (hasSpeed ? Visibility.Visible : Visibility.Collapsed));
            if (hasSpeed)
            {
                // Two 32-bit little-endian values are read from the start of the mode parameters.
                // They become the slider bounds through Min and Max, so their order in the
                // descriptor does not matter.
                uint first = BinaryPrimitives.ReadUInt32LittleEndian(rgbMode.Descriptor.AsSpan(rgbMode.ParametersOffset));
                uint second = BinaryPrimitives.ReadUInt32LittleEndian(rgbMode.Descriptor.AsSpan(rgbMode.ParametersOffset + 4));
                speed.Minimum = Math.Min(first, second);
                speed.Maximum = Math.Max(first, second);
                // The starting value comes from offset 24 of the parameters and is set after the
                // bounds, so the slider keeps it inside the new range.
                speed.Value = BinaryPrimitives.ReadUInt32LittleEndian(rgbMode.Descriptor.AsSpan(rgbMode.ParametersOffset + 24));
            }
        }

        internal void OnModeChanged(object _, SelectionChangedEventArgs __)
        {
            UpdateSpeed();
        }

        internal void Apply()
        {
            NativeModeApply apply = new NativeModeApply();
            apply.scope = this;
            // The choice is built from the controls before the window closes. Speed is null when
            // the speed slider is hidden, and a visible value is converted from double to uint.
            apply.choice = new NativeModeChoice
            {
                Mode = modes[select.SelectedIndex].Name,
                Speed = ((speed.Visibility == Visibility.Visible) ? ((uint?)speed.Value) : null)
            };
            window.Close();
            owner.RunBusy(apply.Run);
        }
    }

    private sealed class NativeModeApply
    {
        public NativeModeChoice choice;

        public NativeModeScope scope;

        internal async Task Run()
        {
            // Sync is stopped before anything else, including in preview mode, where the status is
            // set and nothing is sent.
            await scope.owner.StopSync();
            if (scope.owner.preview)
            {
                scope.owner.SetStatus("原生灯效界面预览，未发送。", false);
                return;
            }
            if (scope.owner.client == null)
            {
                // Without a client the exception leaves Run before the session or preferences
                // change; RunBusy receives it.
                throw new IOException("请先连接设备。");
            }
            scope.owner.backend.AssertExclusive();
            await scope.owner.client.ApplyNativeAsync(scope.device, choice);
            scope.owner.sessionConfirmed = true;
            // Earlier per-device choices are kept only if the saved session is already native.
            // Coming from any other kind starts an empty map, so the new session holds just this
            // device.
            Dictionary<string, NativeModeChoice> choices = ((scope.owner.prefs.Session.Kind == "native") ? new Dictionary<string, NativeModeChoice>(scope.owner.prefs.Session.Native) : new Dictionary<string, NativeModeChoice>());
            choices[scope.device.Identity] = choice;
            scope.owner.prefs.Session = new LightingSession
            {
                Kind = "native",
                Native = choices
            };
            // The scheduler is held from the current time before the new session is saved.
            scope.owner.scheduler.Hold(DateTimeOffset.Now);
            scope.owner.SavePreferences();
            scope.owner.SetStatus("原生模式已得到 SDK 回读，实物效果请观察。", false);
        }
    }

    private sealed partial class ShellHandlers
    {
        public MainWindow owner;

        public bool preview;

        public bool suspendAutomaticConnection;

        public bool connect;

        public Func<Task> pendingTask;

        public Func<Task> retryTask;

        public Action pendingAction;

        internal void OnSourceInitialized(object _, EventArgs __)
        {
            // SourceInitialized is raised once the window's native handle exists, so theme and
            // monitor hooks are attached here rather than in the constructor.
            owner.SetWindowTheme();
            owner.AttachMonitorLayout();
        }

        internal void OnSizeChanged(object _, SizeChangedEventArgs __)
        {
            owner.LayoutCards();
        }

        internal void OnMinimize(object _, RoutedEventArgs __)
        {
            owner.WindowState = WindowState.Minimized;
        }

        internal void OnMaximize(object _, RoutedEventArgs __)
        {
            // Toggles between maximized and normal; a minimized window becomes maximized.
            owner.WindowState = ((owner.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized);
        }

        internal void OnClose(object _, RoutedEventArgs __)
        {
            owner.Close();
        }

        internal void OnMinimalSkin(object _, RoutedEventArgs __)
        {
            owner.SwitchSkin("minimal");
        }

        internal void OnNeonSkin(object _, RoutedEventArgs __)
        {
            owner.SwitchSkin("neon");
        }

        internal void OnSettingsClick(object _, RoutedEventArgs __)
        {
            owner.ShowSettings();
        }

        internal void OnSettingsMenuClick(object _, RoutedEventArgs __)
        {
            owner.ShowSettings();
        }

        internal void OnLightsPage(object _, RoutedEventArgs __)
        {
            owner.SelectPage("lights");
        }

        internal void OnMonitorPage(object _, RoutedEventArgs __)
        {
            owner.SelectPage("monitor");
        }

        internal void OnCoolingPage(object _, RoutedEventArgs __)
        {
            owner.SelectPage("cooling");
        }

        internal void OnAccountPage(object _, RoutedEventArgs __)
        {
            owner.SelectPage("account");
        }

        internal void OnCommunityPage(object _, RoutedEventArgs __)
        {
            owner.SelectPage("community");
        }

        internal Task RetryOrApply()
        {
            // When any device failed, only those are retried; the full lighting apply runs only
            // when the failed list is empty.
            if (owner.failedDevices.Count > 0)
            {
                return owner.RetryFailed();
            }
            return owner.ApplyLighting(false, null, null);
        }

        internal void OnBrightnessChanged(object _, RoutedPropertyChangedEventArgs<double> __)
        {
            // The rendering guard keeps slider moves made while the window redraws from marking
            // the draft as customized.
            if (!owner.rendering)
            {
                owner.Draft.Brightness = (int)Math.Round(owner.Brightness.Value);
                owner.Draft.Customized = true;
                owner.Edit(true);
            }
        }

        internal void OnSuggest(object _, RoutedEventArgs __)
        {
            owner.SuggestPalette("balanced");
        }

        internal void OnSoften(object _, RoutedEventArgs __)
        {
            // The multiply is done in integers and the divide in double, then rounded to even; 80
            // becomes 56, and 75 gives 52.5, which becomes 52.
            owner.Draft.Brightness = (int)Math.Round(owner.Draft.Brightness * 7 / 10d);
            owner.Draft.Primary = SceneCatalog.SoftenColor(owner.Draft.Primary);
            owner.Draft.Secondary = SceneCatalog.SoftenColor(owner.Draft.Secondary);
            // The keys are copied to an array first, so the loop does not enumerate the dictionary
            // it is writing to.
            string[] keys = owner.Draft.Colors.Keys.ToArray();
            foreach (string key in keys)
            {
                owner.Draft.Colors[key] = SceneCatalog.SoftenColor(owner.Draft.Colors[key]);
            }
            owner.Draft.Customized = true;
            // Softening writes valid colours, so any pending hex error is cleared before Edit.
            owner.invalid = false;
            owner.Edit(true);
        }

        internal void OnSaveFavorite(object _, RoutedEventArgs __)
        {
            owner.SaveFavorite();
        }

        internal void OnTargetChanged(object _, SelectionChangedEventArgs __)
        {
            if (!owner.rendering)
            {
                // Changing the edit target clears both input error flags, so a bad entry for one
                // target does not carry over to the next.
                owner.invalid = false;
                owner.invalidRgb = false;
                owner.RenderEditor(true);
            }
        }

        internal void OnHexChanged(object _, TextChangedEventArgs __)
        {
            if (!owner.rendering)
            {
                owner.invalidRgb = false;
                Color parsed;
                // invalid is set from the parse result on every keystroke. Valid text updates the
                // target colour at once; invalid text only shows the error and refreshes the
                // actions.
                owner.invalid = !SceneCatalog.TryColor(owner.HexInput.Text, out parsed);
                if (!owner.invalid)
                {
                    owner.SetTargetColor(SceneCatalog.Hex(parsed));
                    owner.Edit(false);
                }
                else
                {
                    owner.ShowColorError();
                    owner.UpdateActions();
                }
            }
        }

        internal void OnColorPicked(Color color)
        {
            // Unlike the text handlers there is no rendering guard here. Both error flags are
            // cleared because the picker always gives a valid colour.
            owner.SetTargetColor(SceneCatalog.Hex(color));
            owner.invalid = false;
            owner.invalidRgb = false;
            owner.Edit(true);
        }
    }
}
