/*
 * Helpers for the main window: a depth-first search for buttons in a visual subtree, a file
 * collection that adds a batch with one reset notice, a trace listener that keeps non-blank
 * messages, a place adder that skips missing folders, and a progress sink that passes on at most
 * one report per 80 ms.
 */
using Microsoft.Win32;
using Prism.Core;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using WinRT.Interop;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged {
    /// <summary>
    /// Each button is yielded before its descendants, and the search still continues into a
    /// button's own children.
    /// </summary>
    static IEnumerable<Button> Buttons(DependencyObject element) {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
            var child = VisualTreeHelper.GetChild(element, i);
            if (child is Button button) yield return button;
            foreach (var nested in Buttons(child)) yield return nested;
        }
    }
    SearchCatalog? catalog;

    sealed class BrowseItems : ObservableCollection<FileItem> {
        public void AddBatch(IReadOnlyList<FileItem> batch) {
            // Adding to the protected Items list raises no per-item events, so the Count, indexer
            // and Reset notices below make bound views refresh once per batch.
            foreach (var item in batch) Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    sealed class BindingListener : TraceListener {
        public List<string> Errors { get; } = [];
        /// <summary>
        /// WriteLine goes through here too, so each non-blank write becomes its own entry.
        /// </summary>
        public override void Write(string? message) { if (!string.IsNullOrWhiteSpace(message)) Errors.Add(message); }
        public override void WriteLine(string? message) => Write(message);
    }

    void FlushCatalog() => catalog?.Flush();

    void AddPlace(string title, Environment.SpecialFolder folder, string glyph) {
        var path = Environment.GetFolderPath(folder);
        // Special folders whose path does not exist on this machine are left out of Places.
        if (Directory.Exists(path)) Places.Add(new(title, path, glyph));
    }

    sealed record ArchiveDescription(string Text);

    sealed class ThrottledProgress : IProgress<WorkProgress>
    {
        readonly Action<WorkProgress> report;
        readonly Stopwatch watch;

        public ThrottledProgress(Action<WorkProgress> report)
        {
            this.report = report;
            watch = Stopwatch.StartNew();
        }

        public void Report(WorkProgress value)
        {
            // A report that comes less than 80 ms after construction or after the last forwarded
            // report is discarded, not deferred.
            if (watch.ElapsedMilliseconds < 80) return;
            watch.Restart();
            report(value);
        }
    }

}
