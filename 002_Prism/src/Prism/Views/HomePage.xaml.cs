/*
 * Code-behind for a home page that shows a save-directory card, a trial-license badge and an
 * editable grid of quick-access tiles. On load it hooks change notifications from the shared main
 * view model and the license service to refresh methods, so the card and badge follow those
 * objects. Tile clicks navigate through the main window unless edit mode is on. Edit mode shows an
 * add-tile flyout and rocks each tile container, and each add or remove rebuilds the flyout list
 * and restarts the rocking. Drag reordering is persisted by saving the home view model.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using PRISM.Models;
using PRISM.ViewModels;
using WinRT.Interop;

namespace PRISM.Views
{
    public sealed partial class HomePage : Page
    {
        /// <summary>
        /// Owns the tile list, edit flag and persistence for this page instance.
        /// </summary>
        public HomeViewModel HomeVM { get; } = new();
        /// <summary>
        /// Shared application view model; the page reads and writes its save directory through it.
        /// </summary>
        private readonly MainViewModel _vm = App.ViewModel;

        public HomePage()
        {
            InitializeComponent();
            Loaded += HomePage_Loaded;
        }

        private void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadHomeIcon();
            // Any property change on the main view model redraws the card, not only a change of
            // the save directory.
            _vm.PropertyChanged += (_, _) => RefreshDirectoryCard();
            RefreshDirectoryCard();
            UpdateTrialBadge();
            // UpdateTrialBadge queues its work on the page's dispatcher, so this handler touches
            // controls only from that queue.
            PRISM.Services.LicenseService.Instance.PropertyChanged += (_, _) => UpdateTrialBadge();
        }

        private void UpdateTrialBadge()
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                var license = PRISM.Services.LicenseService.Instance;
                if (license.State == PRISM.Services.LicenseStateKind.Trial)
                {
                    var days = license.TrialDaysRemaining;
                    // Singular and plural differ: 1 gives "1 day left", 5 gives "5 days left".
                    TrialBadgeText.Text = days == 1 ? "1 day left" : $"{days} days left";
                    TrialBadge.Visibility = Visibility.Visible;
                }
                else
                {
                    TrialBadge.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void LoadHomeIcon()
        {
            var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "HomeIcon.png");
            // When the asset is absent the image keeps whatever source the XAML gave it.
            if (File.Exists(iconPath))
                HomeIconImage.Source = new BitmapImage(new Uri(iconPath));
        }

        // ── Save directory card ───────────────────────────────────

        private void RefreshDirectoryCard()
        {
            // When no directory is set, SaveDirText keeps its old text but its panel is collapsed.
            var hasDir = _vm.HasSaveDirectory;
            DirNotSetLabel.Visibility = hasDir ? Visibility.Collapsed : Visibility.Visible;
            DirSetPanel.Visibility = hasDir ? Visibility.Visible : Visibility.Collapsed;
            DirButton.Content = hasDir ? "Change" : "Set";

            if (hasDir)
                SaveDirText.Text = _vm.SaveDirectory ?? string.Empty;
        }

        private void InventoryCard_Click(object sender, RoutedEventArgs e) =>
            App.MainWindow?.NavigateTo("inventory");

        private async void ChangeDirectory_Click(object sender, RoutedEventArgs e)
        {
            var picker = new FolderPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                FileTypeFilter = { "*" }
            };
            // Desktop WinUI pickers must be tied to a window handle before they can be shown.
            InitializeWithWindow.Initialize(
                picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

            var folder = await picker.PickSingleFolderAsync();
            // A null folder means the picker was cancelled, so the current directory stays.
            if (folder is null) return;

            _vm.SaveDirectory = folder.Path;
            // Refreshes directly instead of depending on the setter raising a change notification.
            RefreshDirectoryCard();
        }

        // ── Quick access grid ─────────────────────────────────────

        private void TilesGrid_ItemClick(object sender, ItemClickEventArgs e)
        {
            // In edit mode taps do nothing, leaving tiles free to be removed or dragged.
            if (HomeVM.IsEditing) return;
            if (e.ClickedItem is QuickAccessTile tile)
                App.MainWindow?.NavigateTo(tile.Tag);
        }

        private void TilesGrid_DragItemsCompleted(
            ListViewBase sender, DragItemsCompletedEventArgs args)
        {
            // Saving after each drag keeps the stored order in step with the grid.
            HomeVM.Save();
        }

        private void TilesGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TilesGrid.ItemsPanelRoot is ItemsWrapGrid wrap)
            {
                int columns = wrap.MaximumRowsOrColumns;
                // Splits the grid width evenly, so 600 pixels over 3 columns gives tiles 200 wide.
                wrap.ItemWidth = e.NewSize.Width / columns;
            }
        }

        private void RemoveTile_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is QuickAccessTile tile)
            {
                HomeVM.RemoveTile(tile);
                RefreshAddPanel();
                RefreshWiggle();
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            HomeVM.IsEditing = !HomeVM.IsEditing;
            bool editing = HomeVM.IsEditing;

            EditButtonIcon.Glyph = editing ? "\uE73E" : "\uE70F"; // checkmark : pencil
            AddTileButton.Visibility = editing ? Visibility.Visible : Visibility.Collapsed;

            // The add list is rebuilt only when entering edit mode; leaving it just hides the
            // button.
            if (editing)
                RefreshAddPanel();

            ToggleWiggle(editing);
        }

        // ── Add tile flyout ───────────────────────────────────────

        private void RefreshAddPanel()
        {
            // Rebuilt from scratch so the buttons match the current AddableTiles, with no stale
            // entries after an add or remove.
            AddTilePanel.Children.Clear();
            var addable = HomeVM.AddableTiles.ToList();

            if (addable.Count == 0)
            {
                AddTilePanel.Children.Add(new TextBlock
                {
                    Text = "All tools already added",
                    Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
                    Padding = new Thickness(8, 4, 8, 4)
                });
                return;
            }

            foreach (var tile in addable)
            {
                var btn = new Button
                {
                    Content = tile.Title,
                    Tag = tile,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Left
                };
                // Each button carries its tile in Tag, which AddTileButton_Click reads back.
                btn.Click += AddTileButton_Click;
                AddTilePanel.Children.Add(btn);
            }
        }

        private void AddTileButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is QuickAccessTile tile)
            {
                HomeVM.AddTile(tile);
                RefreshAddPanel();
                // The flyout closes after a single add.
                AddTileFlyout.Hide();
                RefreshWiggle();
            }
        }

        // ── Wiggle animation via Composition API ──────────────────

        private void ToggleWiggle(bool start)
        {
            for (int i = 0; i < HomeVM.Tiles.Count; i++)
            {
                // ContainerFromIndex gives null for items without a realized container, and
                // ApplyWiggle skips those.
                var container = TilesGrid.ContainerFromIndex(i) as GridViewItem;
                ApplyWiggle(container, start, i);
            }
        }

        private void RefreshWiggle()
        {
            if (!HomeVM.IsEditing) return;
            ToggleWiggle(true);
        }

        private static void ApplyWiggle(
            GridViewItem? container, bool start, int index)
        {
            if (container is null) return;
            var visual = Microsoft.UI.Xaml.Hosting.ElementCompositionPreview.GetElementVisual(container);

            if (start)
            {
                var compositor = visual.Compositor;
                var anim = compositor.CreateScalarKeyFrameAnimation();
                // Neighbours rock in opposite directions: even indexes start at -0.7 degrees, odd
                // ones at 0.7.
                float amp = index % 2 == 0 ? -0.7f : 0.7f;
                anim.InsertKeyFrame(0f,   amp);
                anim.InsertKeyFrame(0.5f, -amp);
                anim.InsertKeyFrame(1f,   amp);
                // One cycle goes from amp to -amp at 250 ms and back by 500 ms, then repeats until
                // stopped.
                anim.Duration = TimeSpan.FromMilliseconds(500);
                anim.IterationBehavior = Microsoft.UI.Composition.AnimationIterationBehavior.Forever;

                // Rotation is about the tile's centre, so it rocks in place instead of swinging
                // from the top-left corner.
                visual.CenterPoint = new System.Numerics.Vector3(
                    (float)(container.ActualWidth / 2),
                    (float)(container.ActualHeight / 2), 0);

                visual.StartAnimation("RotationAngleInDegrees", anim);
            }
            else
            {
                visual.StopAnimation("RotationAngleInDegrees");
                // The angle is set back to zero after stopping, so the tile ends up straight.
                visual.RotationAngleInDegrees = 0f;
            }
        }
    }
}
