/*
 * Builds the update page from two buttons that share the captured offer and manifest. The check
 * handler fetches and verifies an offer, then reveals the install button. The install handler
 * returns early until both values are set; otherwise it downloads and verifies the package, writes
 * the update request and closes the window. Each handler disables the check button while it runs
 * and re-enables it in finally, and the install button is hidden during a check, so the two do not
 * run at once.
 */
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace BrimeMex;

public partial class MainWindow
{
    /// <summary>
    /// The software update page: the offer comes from the PRISM service, is verified against the
    /// bundled publisher key, downloaded with its signed size and hash, and handed to the updater
    /// process (Program.StartUpdate), which installs it once this process has exited.
    /// </summary>
    private FrameworkElement BuildUpdatesPage()
    {
        var panel = new StackPanel { Margin = new Thickness(28, 26, 28, 16), MaxWidth = 760, HorizontalAlignment = HorizontalAlignment.Left };
        var title = Label("软件更新", 26, "Ink"); title.FontWeight = FontWeights.SemiBold; panel.Children.Add(title);
        var version = Label("当前版本 " + Program.Version + " · 更新由你主动检查和确认，无需登录。", 13, "Muted");
        version.Margin = new Thickness(0, 6, 0, 18); panel.Children.Add(version);
        // In a manual-update distribution the status shows the instructions instead, and the
        // install button stays collapsed even after a successful check.
        var status = Label(AppDistribution.ManualUpdate ? AppDistribution.UpdateInstructions : "尚未检查。", 13, "Muted");
        var notes = Label("", 12, "Muted"); notes.Margin = new Thickness(0, 8, 0, 8);
        var progress = new ProgressBar { Height = 4, Maximum = 100, Visibility = Visibility.Collapsed, Margin = new Thickness(0, 8, 0, 8) };
        UpdateOffer? offer = null;
        UpdateManifest? manifest = null;
        // Each handler refers to the other button, so both start as null placeholders; both are
        // assigned before any click can run a handler.
        Button install = null!, check = null!;
        check = Button("检查更新", async () =>
        {
            check.IsEnabled = false; install.Visibility = Visibility.Collapsed;
            try
            {
                status.Text = "正在检查…";
                // The current version is escaped into the query; a null offer means there is
                // nothing newer to install.
                offer = await ProductService.Get<UpdateOffer>("updates/latest?channel=stable&version=" + Uri.EscapeDataString(Program.Version));
                if (offer == null) { status.Text = "已是最新版本。"; return; }
                // The version and size shown come from the verified manifest, not from the raw
                // offer.
                manifest = OnlineUpdate.Verify(offer, OnlineUpdate.Trust(), Program.Version, "stable", DateTime.UtcNow);
                // Bytes are divided by 1048576, so a 52428800-byte package reads "50.0 MB".
                status.Text = "发现新版本 " + manifest.Version + " · " + (manifest.Size / 1048576d).ToString("0.0") + " MB";
                notes.Text = offer.Notes;
                install.Visibility = AppDistribution.ManualUpdate ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (InvalidDataException exception) { status.Text = exception.Message; }
            catch (ServiceFailure failure) { status.Text = failure.Message.Contains("版本") ? failure.Message : "已是最新版本或暂无可用更新：" + failure.Message; }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException or FormatException or ArgumentException)
            { status.Text = "暂时无法连接更新服务：" + exception.Message; }
            finally { check.IsEnabled = true; }
        }, false);
        install = Button("下载并安装", async () =>
        {
            if (offer == null || manifest == null) return;
            check.IsEnabled = install.IsEnabled = false; progress.Visibility = Visibility.Visible;
            // Any earlier source is disposed before it is replaced, and its token is what cancels
            // the download below.
            updateCancellation?.Dispose(); updateCancellation = new CancellationTokenSource();
            try
            {
                var folder = Path.Combine(Program.DataDir, "updates", manifest.Version);
                // Removes files left by an earlier attempt at the same version before the new
                // download starts.
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                status.Text = "正在下载…";
                var package = await OnlineUpdate.Download(manifest, folder, new Progress<double>(p => progress.Value = p), updateCancellation.Token);
                // The downloaded package must match the manifest's signed size and hash before any
                // request is written.
                OnlineUpdate.VerifyPackage(package, manifest);
                var request = Path.Combine(Program.DataDir, "updates", "request.json");
                // The request carries this process id so the updater can wait for it to exit; the
                // startup flag is passed on only outside preview mode.
                File.WriteAllText(request, JsonSerializer.Serialize(new UpdateRequest(Environment.ProcessId, offer, package, !preview && StartupRegistration.Enabled), OnlineUpdate.Json));
                status.Text = "下载完成，正在退出并安装…";
                // If the updater fails to start, the exception is caught below and the window
                // stays open.
                Program.StartUpdate(request);
                forceExit = true;
                Close();
            }
            catch (OperationCanceledException) { status.Text = "下载已取消。"; }
            catch (Exception exception) { status.Text = "更新未完成：" + exception.Message; }
            finally { check.IsEnabled = install.IsEnabled = true; progress.Visibility = Visibility.Collapsed; }
        }, false);
        // Hidden until a check produces a verified manifest.
        install.Visibility = Visibility.Collapsed;
        var actions = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
        actions.Children.Add(check); actions.Children.Add(install);
        panel.Children.Add(actions); panel.Children.Add(progress); panel.Children.Add(status); panel.Children.Add(notes);
        panel.Children.Add(Label("安装包须带发布方签名且版本高于当前版本；新版本安装到相邻的 PRISM-版本号 文件夹，旧版本保留。", 12, "Subtle"));
        return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }
}
