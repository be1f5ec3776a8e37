using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using PRISM.ViewModels;
using WinRT.Interop;

namespace PRISM.Views;

public sealed partial class CryptWalkPage : Page
{
    private CryptWalkViewModel ViewModel { get; } = new();

    public CryptWalkPage()
    {
        InitializeComponent();
    }

    private async void Browse_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        foreach (var ext in new[] { ".pem", ".crt", ".cer", ".der", ".p7b", ".cert" })
            picker.FileTypeFilter.Add(ext);

        // Unpackaged WinUI 3 apps must tie the picker to the main window's handle, or
        // PickSingleFileAsync throws.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));

        var file = await picker.PickSingleFileAsync();
        if (file is not null)
            await ViewModel.LoadFileAsync(file.Path);
    }

    private void Page_DragOver(object sender, DragEventArgs e)
    {
        // Only files are accepted; a drop is ignored while a load is still running.
        e.AcceptedOperation = e.DataView.Contains(StandardDataFormats.StorageItems) && !ViewModel.IsLoading
            ? DataPackageOperation.Copy
            : DataPackageOperation.None;
    }

    private async void Page_Drop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems) || ViewModel.IsLoading) return;
        var items = await e.DataView.GetStorageItemsAsync();
        // Only the first dropped file is read.
        if (items.OfType<StorageFile>().FirstOrDefault() is { } file)
            await ViewModel.LoadFileAsync(file.Path);
    }

    private void Reset_Click(object sender, RoutedEventArgs e) => ViewModel.Reset();
}
