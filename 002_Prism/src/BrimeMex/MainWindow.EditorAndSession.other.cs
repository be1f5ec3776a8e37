/*
 * Shows the settings dialog modally when ShowSettings is called.
 */
using System;
using System.Windows;

namespace BrimeMex;
public partial class MainWindow {
void ShowSettings()=>CreateSettingsDialog().ShowDialog();
}
