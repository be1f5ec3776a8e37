/*
 * Builds and shows the modal settings dialog from code. Local helpers append a headed card to a
 * shared content panel, and add rows to that card. Switch and Line are built on Row. Switch
 * toggles call the given update and then Changed, which schedules a save and updates the footer
 * text. When assistantController is null the section list holds four entries, otherwise eight.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeMex;

public partial class MainWindow
{
    private void SettingsCenter(Action? choose = null, string? focus = null)
    {
        var content = new StackPanel { Width = 414 };
        var dialog = OpaqueDialog("设置", "外观、系统偏好、灯光摘要和支持");
        var saved = new TextBlock { Text = "更改已自动保存",
            Style = (Style)FindResource("Tiny"), Margin = new(0, 10, 0, 0) };
        var root = new Grid();
        (string Id, string Title, string Icon)[] sections =
            assistantController is null
            ? [("appearance", "外观", "\uE790"), ("preferences", "偏好", "\uE713"),
               ("devices", "设备", "\uEA3A"), ("help", "帮助", "\uE897")]
            : [("appearance", "外观", "\uE790"), ("preferences", "偏好", "\uE713"),
               ("devices", "设备", "\uEA3A"), ("model", "模型", "\uE943"),
               ("assistant", "AI", "\uE99A"), ("actions", "操作", "\uE756"),
               ("audit", "审计", "\uE82D"), ("help", "帮助", "\uE897")];

        // Closes whichever window currently hosts root, if it is attached to one.
        void CloseSettings() => Window.GetWindow(root)?.Close();

        void Changed()
        {
            SaveSoon();
            saved.Text = "更改已生效";
        }

        void CloseThen(Action action)
        {
            // The dialog is closed before the action runs, so the action does not run on top of
            // the open settings dialog.
            dialog.Close();
            action();
        }

        StackPanel Card(string name)
        {
            var heading = Label(name, 12, "Muted");
            heading.Margin = new(2, 0, 0, 10);
            content.Children.Add(heading);
            var panel = new StackPanel();
            var border = new PixelBorder { Child = panel, CornerRadius = new(10),
                BorderThickness = new(1), Margin = new(0, 0, 0, 22), Padding = new(4) };
            // Resource references keep the card's brushes following the current Surface and Line
            // resources after a theme change.
            border.SetResourceReference(Border.BackgroundProperty, "Surface");
            border.SetResourceReference(Border.BorderBrushProperty, "Line");
            content.Children.Add(border);
            return panel;
        }

        Grid Row(StackPanel rows, string name, string note,
            FrameworkElement control, bool stack = false)
        {
            // A divider goes in before every row except the first, so dividers only separate rows.
            if (rows.Children.Count > 0)
            {
                var divider = new Border { Height = 1, Margin = new(16, 0, 16, 0) };
                divider.SetResourceReference(Border.BackgroundProperty, "Line");
                rows.Children.Add(divider);
            }
            var row = new Grid { Margin = new(16, 14, 12, 14) };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var words = new StackPanel { VerticalAlignment = VerticalAlignment.Center,
                Margin = new(0, 0, 20, 0) };
            var title = Label(name, 14, "Ink");
            title.FontWeight = FontWeights.Medium;
            words.Children.Add(title);
            if (note.Length > 0)
            {
                var body = Label(note, 12, "Muted");
                body.LineHeight = 20;
                body.Margin = new(0, 5, 0, 0);
                words.Children.Add(body);
            }
            row.Children.Add(words);
            Grid.SetColumn(control, 1);
            row.Children.Add(control);
            rows.Children.Add(row);
            // In stack mode the layout reflows on each resize. At a width of 380 the words span
            // both columns and the control moves to row 1, stretched, with a 12 px top gap. At 500
            // the control sits right-aligned in column 1 of row 0.
            if (stack)
                row.SizeChanged += delegate
                {
                    var narrow = row.ActualWidth < 420;
                    Grid.SetColumnSpan(words, narrow ? 2 : 1);
                    Grid.SetColumn(control, !narrow ? 1 : 0);
                    Grid.SetRow(control, narrow ? 1 : 0);
                    Grid.SetColumnSpan(control, narrow ? 2 : 1);
                    control.HorizontalAlignment = narrow
                        ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;
                    control.Margin = narrow ? new(0, 12, 0, 0) : new(0);
                };
            return row;
        }

        void Switch(StackPanel rows, string name, string note, bool value,
            Action<bool> update)
        {
            var toggle = new CheckBox
            {
                Style = (Style)FindResource("SettingsSwitch"),
                IsChecked = value, ToolTip = name
            };
            AutomationProperties.SetName(toggle, name);
            toggle.Click += (_, _) =>
            {
                // An indeterminate (null) check state is passed to update as false.
                update(toggle.IsChecked == true);
                Changed();
            };
            Row(rows, name, note, toggle);
        }

        void Line(StackPanel rows, string name, string note, Action action)
        {
            var arrow = Label("\uE76C", 12, "Muted");
            arrow.FontFamily = new FontFamily("Segoe Fluent Icons");
            arrow.Margin = new(8, 0, 4, 0);
            var row = Row(rows, name, note, arrow);
            // Row has already added the grid to rows. It is taken out so it can become the
            // button's content, since an element has only one parent. Any divider Row added stays
            // in place before the button.
            rows.Children.Remove(row);
            var button = Button("", action);
            button.Style = (Style)FindResource("SettingsAction");
            button.Content = row;
            AutomationProperties.SetName(button, name);
            rows.Children.Add(button);
        }

        // Focus moves to root once the dialog has loaded; ShowDialog then blocks until the dialog
        // closes.
        dialog.Loaded += (_, _) => root.Focus();
        dialog.ShowDialog();
    }
}
