/*
 * Builds the main window's secondary dialogs and editing behaviour: a native-mode picker, a text
 * prompt, a zone LED-count editor and favourites management, all composed from the shared Dialog,
 * Label and Button helpers. Edits land in prefs and Draft, and the save paths end in SaveSoon or
 * SavePreferences. InitializeExperience wires checkboxes, palette buttons, undo/redo and keyboard
 * shortcuts, restores window geometry, then opens the home page. Undo history holds DraftSnapshot
 * values from CaptureDraft; RecordDraft merges records within one thumb drag, and RestoreHistory
 * sets restoringHistory so its own redraw is not recorded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
namespace BrimeMex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Lets the user pick one of the device's usable native modes and a speed, then applies it
    /// through RunBusy unless in preview; with no usable mode it shows only an explanatory dialog.
    /// </summary>
    void ShowNativeModes(RgbDevice device)
    {
        var panel=SettingsPanel("原生灯效 · "+DeviceName(device),"由设备自己运行，节拍不能跨品牌统一。这里仅选择后端报告的模式，不写入固件存储；断电保持尚未认证。");
        // Keeps modes whose flags lack the 512 bit and whose descriptor has at least 42 bytes past
        // ParametersOffset; the combo box index maps straight into this filtered array, so both
        // must keep the same order.
        var modes=device.Modes.Where(m=>(m.Flags&512u)==0&&m.Descriptor.Length>=m.ParametersOffset+42).ToArray();
        if(modes.Length==0){panel.Children.Add(Label("当前后端未提供可用原生模式。",13,"Ink"));Dialog("原生灯效",panel).ShowDialog();return;}
        var select=new ComboBox{ItemsSource=modes.Select(m=>m.Name).ToArray(),SelectedIndex=0,Margin=new Thickness(0,0,0,12)};
        panel.Children.Add(select);
        var speed=new Slider{IsSnapToTickEnabled=true,TickFrequency=1};
        var speedLabel=Label("速度",12,"Ink");
        panel.Children.Add(speedLabel);panel.Children.Add(speed);
        void Refresh()
        {
            // Maximum is raised to at least SpeedMin so the range never inverts, e.g. SpeedMin 3
            // with SpeedMax 0 gives a 3–3 range, and PrimarySpeed is clamped into it.
            var mode=modes[select.SelectedIndex];speed.Minimum=mode.SpeedMin;speed.Maximum=Math.Max(mode.SpeedMin,mode.SpeedMax);speed.Value=Math.Clamp((int)mode.PrimarySpeed,speed.Minimum,speed.Maximum);
            // A SpeedMax of zero disables the slider, and the apply step then sends a null speed.
            speedLabel.Text=mode.SpeedMax==0?"速度由设备控制":"状态速度 "+speed.Value;speed.IsEnabled=mode.SpeedMax>0;
        }
        // Run once immediately so the slider matches the first mode before any selection change.
        select.SelectionChanged+=(_,_)=>Refresh();Refresh();
        var window=Dialog("原生灯效",panel,480);
        // Setting DialogResult closes the modal dialog at once, so ShowDialog returns while the
        // awaited apply continues; in preview only a status line is set.
        var apply=Button("应用此设备",async()=>{var mode=modes[select.SelectedIndex];window.DialogResult=true;if(preview){SetStatus(device.Name+" · "+mode.Name+" · 演示模式未发送",false);return;}
            // The choice goes through NativeModeApply (sync stopped, exclusivity checked,
            // ApplyNativeAsync with the whole speed value, the native session kept for restore);
            // afterwards the device list is read again so the card shows the active mode, then
            // preferences are saved.
            await RunBusy(async()=>{await new NativeModeApply{scope=new NativeModeScope{owner=this,device=device},choice=new NativeModeChoice{Mode=mode.Name,Speed=mode.SpeedMax>0?(uint?)speed.Value:null}}.Run();await RefreshDevices();SetStatus(device.Name+" · "+mode.Name+" · 尚未认证为断电保持",false);SaveSoon();});
        },false);
        // Busy state is read once when the dialog opens, not while it stays open.
        apply.IsEnabled=!busy;panel.Children.Add(apply);window.ShowDialog();
    }
    /// <summary>
    /// Builds one button per spatial effect plus a favourite button and inserts the row as the
    /// fourth child of SyncSection, which therefore needs at least three children already.
    /// </summary>
    private void AddSpatialEffects()
    {
        var row=new WrapPanel{Margin=new Thickness(0,0,0,12)};
        foreach(var (label,effect) in new[]{("双色波浪","wave"),("单色追逐","chase"),("环形渐变","ring"),("音量律动","audio"),("屏幕取色","screen")})
        {
            // Choosing an effect writes its key into prefs.Sync and calls SyncEdited; the key is
            // also kept in Tag, and the button in spatialButtons.
            var button=Button(label,()=>{prefs.Sync.Effect=effect;SyncEdited();},true);button.Tag=effect;spatialButtons.Add(button);row.Children.Add(button);
        }
        row.Children.Add(Button("收藏灯效",SaveFavorite,true));
        SyncSection.Children.Insert(3,row);
    }
    /// <summary>
    /// Creates but does not show a non-resizable dialog sharing this window's resources and fonts;
    /// callers set DialogResult or call Close, then ShowDialog.
    /// </summary>
    internal Window Dialog(string title,FrameworkElement content,double width=460)
    {
        // Owner is set only while this window is visible, because WPF rejects an owner that has
        // not been shown; width is capped by the work area, e.g. 480 requested on a 400-wide area
        // gives 400, and height follows content up to the work area height.
        var window=new Window{Title=title,Owner=IsVisible?this:null,Width=Math.Min(width,DialogWorkArea().Width),SizeToContent=SizeToContent.Height,MaxHeight=DialogWorkArea().Height,WindowStartupLocation=WindowStartupLocation.CenterOwner,ResizeMode=ResizeMode.NoResize,Background=BrushKey("Surface"),Foreground=BrushKey("Ink"),FontFamily=FontFamily,FontSize=14,ShowInTaskbar=false,UseLayoutRounding=true,SnapsToDevicePixels=true,Resources=Resources};
        TextOptions.SetTextFormattingMode(window,TextFormattingMode.Display);TextOptions.SetTextRenderingMode(window,System.Windows.Media.TextRenderingMode.Grayscale);
        window.Content=new ScrollViewer{Content=content,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled};
        // Detaches the content from the scroll viewer on close so the element is left without a
        // visual parent.
        window.Closed+=(_,_)=>{if(window.Content is ScrollViewer viewer)viewer.Content=null;};
        // Once the native handle exists the limits are recomputed, and this window's dark flag is
        // passed as a 4-byte integer to DwmSetWindowAttribute.
        window.SourceInitialized+=(_,_)=>{var work=DialogWorkArea();window.MaxHeight=work.Height;window.MaxWidth=work.Width;int dark=this.dark?1:0;DwmSetWindowAttribute(new WindowInteropHelper(window).Handle,20,ref dark,4);};return window;
    }
    /// <summary>
    /// Returns the trimmed text, or null when cancelled or closed; blank input keeps the dialog
    /// open with an error line.
    /// </summary>
    string AskText(string title,string initial,string hint)
    {
        var panel=new StackPanel{Margin=new Thickness(24)};panel.Children.Add(Label(title,20,"Ink"));panel.Children.Add(new TextBlock{Text=hint,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,10,0,14),Foreground=BrushKey("Muted"),FontSize=12});
        var input=new TextBox{Text=initial,MaxLength=40};panel.Children.Add(input);var error=Label("",12,"Warn");panel.Children.Add(error);
        var buttons=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,Margin=new Thickness(0,18,0,0)};
        var window=Dialog(title,panel);buttons.Children.Add(Button("取消",()=>window.Close(),true));
        // IsDefault lets Enter trigger the same check as clicking save.
        var save=Button("保存",()=>{if(string.IsNullOrWhiteSpace(input.Text))error.Text="请输入名称";else {window.DialogResult=true;}},false);save.Style=(Style)FindResource("PrimaryButton");save.IsDefault=true;buttons.Children.Add(save);
        // Focus and select-all on load so typing replaces the initial text.
        panel.Children.Add(buttons);window.Loaded+=(_,_)=>{input.Focus();input.SelectAll();};
        return window.ShowDialog()==true?input.Text.Trim():null;
    }
    private void RenameDevice(RgbDevice d)
    {
        var name=AskText("设备命名",DeviceName(d),"名称与设备身份绑定，重新检测后继续保留。");
        // Names are keyed by device identity, not list position; Populate redraws the cards with
        // the new name.
        if(name==null)return;prefs.Names[d.Identity]=name;Populate();SaveSoon();
    }
    private void SaveFavorite()
    {
        // Nothing is saved while the draft is marked invalid.
        if(invalid)return;
        // The 24-favourite cap is checked before prompting, so no name is asked for in vain.
        if(prefs.Favorites.Count>=24){SetStatus("最多保存 24 个场景，请先删除不需要的收藏",false);return;}
        // Default name is the scene name plus the next number, e.g. with two favourites saved it
        // ends in " 3".
        var name=AskText("收藏当前场景",SceneCatalog.Get(Draft.Scene).Name+" "+(prefs.Favorites.Count+1),"保存当前静态 / 动态灯效、配色、设备选择与亮度。载入后主动应用才生效。");
        if(name==null)return;
        // Sync settings are stored only when the sync section is active, otherwise null; Draft and
        // Sync go through their Copy methods rather than being stored by reference.
        prefs.Favorites.Add(new SavedScene{Name=name,Kind=lightSection=="sync"?"sync":"static",Sync=lightSection=="sync"?prefs.Sync.Copy():null,State=Draft.Copy(),KeepBrightness=prefs.KeepBrightness,KeepPrimary=prefs.KeepPrimary,SymmetricMemory=prefs.SymmetricMemory,Selection=CaptureDraft().Selection});
        BuildFavorites();FavoritesExpander.IsExpanded=true;SaveSoon();SetStatus("已收藏「"+name+"」",false);
    }
    private void BuildFavorites()
    {
        // The list is rebuilt from scratch each time, and the expander hides when empty.
        FavoritesList.Children.Clear();FavoritesExpander.Header="我的场景 · "+prefs.Favorites.Count;
        FavoritesExpander.Visibility=prefs.Favorites.Count==0?Visibility.Collapsed:Visibility.Visible;
        if(prefs.Favorites.Count==0){FavoritesList.Children.Add(Label("把喜欢的配色保存起来，下次一键载入。",12,"Muted"));return;}
        // Each button closure captures its own fav entry from this snapshot array.
        foreach(var fav in prefs.Favorites.ToArray())
        {
            var grid=new Grid{Margin=new Thickness(0,4,0,0)};grid.ColumnDefinitions.Add(new ColumnDefinition());grid.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
            // Load failures become an error status instead of propagating out of the click.
            var load=Button(fav.Name,()=>{try{LoadSavedScene(fav);SetStatus("已载入「"+fav.Name+"」 · 尚未发送",false);}catch(Exception ex){SetStatus(ex.Message,true);}},false);
            load.HorizontalContentAlignment=HorizontalAlignment.Left;grid.Children.Add(load);
            // Renaming edits the entry in place, then rebuilds the list to show it.
            var rename=Button("改名",()=>{var name=AskText("场景改名",fav.Name,"最多 40 个字符。");if(name==null)return;fav.Name=name;BuildFavorites();SaveSoon();},true);Grid.SetColumn(rename,1);grid.Children.Add(rename);
            var delete=Button("删除",()=>{prefs.Favorites.Remove(fav);BuildFavorites();SaveSoon();},true);
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
            // Column order is name, rename, cooling, delete; only the name column stretches.
            var cool=Button("散热",()=>ConfigureSceneCooling(fav),true);Grid.SetColumn(cool,2);grid.Children.Add(cool);
            Grid.SetColumn(delete,3);grid.Children.Add(delete);FavoritesList.Children.Add(grid);
        }
    }
    /// <summary>
    /// Edits a zone's name and serial LED count; a save resizes through the client, stores both
    /// under an "identity|index" key, saves preferences and rereads devices, while the locate
    /// button runs IdentifyDevice instead.
    /// </summary>
    async Task ConfigureZone(RgbDevice device,RgbZone zone)
    {
        if(preview){SetStatus("演示模式 · 不保存真实接口配置",false);return;}
        if(client==null)return;
        var panel=new StackPanel{Margin=new Thickness(24)};
        panel.Children.Add(Label(ZoneLabel(zone),20,"Ink"));
        var help=Label($"分别控制接口时填写实际串联灯珠数（{zone.Minimum}–{zone.Maximum}）。并联分线不能简单相加。{(device.SupportsBoardBroadcast?"此主板的整组同色和关灯可不填写。":"未配置接口无法加入整组同步。")}",12,"Muted");
        help.Margin=new Thickness(0,12,0,16);panel.Children.Add(help);
        // Key example: identity "X" and zone index 2 give "X|2", matching the keys written after
        // saving.
        var zoneName=new TextBox{Text=prefs.ZoneNames.GetValueOrDefault(device.Identity+"|"+zone.Index,ZoneLabel(zone)),MaxLength=40};
        panel.Children.Add(Label("接口名称",12,"Ink"));panel.Children.Add(zoneName);
        panel.Children.Add(Label("串联灯珠数量 · 并联设备以最长支路计算",12,"Ink"));
        var input=new TextBox{Text=zone.Count.ToString()};panel.Children.Add(input);
        var error=Label("",12,"Warn");panel.Children.Add(error);int count=zone.Count;bool identify=false;
        var window=Dialog("设置接口灯珠",panel);
        var actions=new StackPanel{Orientation=Orientation.Horizontal,Margin=new Thickness(0,16,0,0)};
        actions.Children.Add(Button("取消",()=>window.Close(),true));
        // The upper bound is the smaller of zone.Maximum and 4096, e.g. a Maximum of 10000 accepts
        // at most 4096; only a value in range closes the dialog.
        actions.Children.Add(Button("保存数量",()=>{if(int.TryParse(input.Text,out count)&&count>=zone.Minimum&&count<=Math.Min(zone.Maximum,4096u)){window.DialogResult=true;}else{error.Text="请输入支持范围内的整数";}},false));
        panel.Children.Add(actions);
        // Locate is offered only when every zone already has a nonzero count and the device passes
        // CanSync.
        if(device.Zones.All(z=>z.Count>0)&&LightingCompatibility.CanSync(device))panel.Children.Add(Button("低亮定位此接口",()=>{identify=true;window.Close();},true));
        var result=window.ShowDialog();
        // Checked before the result, because Close without a DialogResult makes ShowDialog return
        // false.
        if(identify){await IdentifyDevice(device,zone.Index);return;}
        if(result!=true)return;
        await client.ResizeAsync(device,zone,count);
        prefs.ZoneNames[device.Identity+"|"+zone.Index]=zoneName.Text.Trim();prefs.ZoneSizes[device.Identity+"|"+zone.Index]=count;SavePreferences();
        await RefreshDevices();
    }
    /// <summary>
    /// A snapshot pairs a copy of the draft colours with the selection state of each target that
    /// has a device.
    /// </summary>
    DraftSnapshot CaptureDraft()=>new(Draft.Copy(),targets.Where(t=>t.Device!=null).ToDictionary(t=>t.Key,t=>t.Selected));
    void InitializeExperience()
    {
        // History is reset to the current draft before historyReady is set, so the first recorded
        // edit has a baseline to undo to.
        delivery=prefs.LastDelivery;history.Reset(CaptureDraft());historyReady=true;
        KeepBrightness.IsChecked=prefs.KeepBrightness;KeepPrimary.IsChecked=prefs.KeepPrimary;SymmetricMemory.IsChecked=prefs.SymmetricMemory;
        KeepBrightness.Click+=(_,_)=>{prefs.KeepBrightness=KeepBrightness.IsChecked==true;SaveSoon();};
        KeepPrimary.Click+=(_,_)=>{prefs.KeepPrimary=KeepPrimary.IsChecked==true;SaveSoon();};
        // Toggling symmetric memory recolours the targets, then Edit(true) records and saves the
        // change.
        SymmetricMemory.Click+=(_,_)=>{prefs.SymmetricMemory=SymmetricMemory.IsChecked==true;ApplyPaletteToTargets();Edit(true);};
        WarmerButton.Click+=(_,_)=>SuggestPalette("warm");CoolerButton.Click+=(_,_)=>SuggestPalette("cool");
        LowerContrastButton.Click+=(_,_)=>SuggestPalette("soft");
        UndoButton.Click+=(_,_)=>RestoreHistory(history.Undo());RedoButton.Click+=(_,_)=>RestoreHistory(history.Redo());
        // During a thumb drag the first record opens a history entry and later ones merge into it.
        AddHandler(Thumb.DragStartedEvent,new DragStartedEventHandler((_,_)=>{dragEditing=true;dragRecorded=false;}));
        AddHandler(Thumb.DragCompletedEvent,new DragCompletedEventHandler((_,_)=>{dragEditing=false;dragRecorded=false;}));
        PreviewKeyDown+=async(_,e)=>
        {
            // Escape only collapses the custom expander and moves focus onto it.
            if(e.Key==Key.Escape){if(CustomExpander.IsExpanded){CustomExpander.IsExpanded=false;CustomExpander.Focus();e.Handled=true;}return;}
            // Every shortcut below requires Control alone, and the Enter ones also need the lights
            // page.
            if(Keyboard.Modifiers!=ModifierKeys.Control)return;
            if(page!="lights")return;
            if(e.Key==Key.Enter&&lightSection=="sync"&&SyncStart.IsEnabled){e.Handled=true;await RunBusy(StartSync);return;}
            // Ctrl+Enter retries failed devices when any are pending, otherwise applies the
            // lighting.
            if(e.Key==Key.Enter&&page=="lights"&&lightSection!="sync"&&ApplyButton.IsEnabled){e.Handled=true;await RunBusy(()=>failedDevices.Count>0?RetryFailed():ApplyLighting(false));return;}
            // Text boxes keep their own Ctrl+Z and Ctrl+Y.
            if(Keyboard.FocusedElement is TextBox)return;
            if(e.Key==Key.Z||e.Key==Key.Y){e.Handled=true;RestoreHistory(e.Key==Key.Z?history.Undo():history.Redo());}
        };
        ConnectionDetails.Click+=(_,_)=>ShowConnectionDetails();
        Loaded+=(_,_)=>ApplyTextSize();
        // Queued on the dispatcher so it runs after the expand has been processed.
        CustomExpander.Expanded+=(_,_)=>Dispatcher.BeginInvoke(new Action(ApplyTextSize));
        FavoritesExpander.Expanded+=(_,_)=>Dispatcher.BeginInvoke(new Action(ApplyTextSize));
        // Hover highlights are cleared on minimize.
        StateChanged+=(_,_)=>{if(WindowState==WindowState.Minimized)foreach(var art in Descendants(this).OfType<StudioArt>())art.SetHovered(false);};
        // Non-finite saved sizes fall back to 1080×820, then are clamped between 600×440 and the
        // virtual screen, e.g. a saved width of 5000 on a 3840-wide screen gives 3840.
        if(!preview){Width=Math.Clamp(double.IsFinite(prefs.WindowWidth)?prefs.WindowWidth:1080,600,Math.Max(600,SystemParameters.VirtualScreenWidth));Height=Math.Clamp(double.IsFinite(prefs.WindowHeight)?prefs.WindowHeight:820,440,Math.Max(440,SystemParameters.VirtualScreenHeight));
            // Position is restored only when both coordinates are finite.
            if(double.IsFinite(prefs.WindowLeft)&&double.IsFinite(prefs.WindowTop)){WindowStartupLocation=WindowStartupLocation.Manual;Left=prefs.WindowLeft;Top=prefs.WindowTop;}
            if(prefs.Maximized)WindowState=WindowState.Maximized;CreateTray();}
        InitializeHomeAndLifetime();SelectPage("home");UpdateExperienceState();LayoutExperience();
    }
    void RecordDraft()
    {
        // Skipped before InitializeExperience finishes and while a restore is redrawing.
        if(!historyReady||restoringHistory)return;
        // The second argument is true only after the current drag has already recorded once.
        history.Record(CaptureDraft(),dragEditing&&dragRecorded);
        if(dragEditing)dragRecorded=true;
    }
    void RestoreHistory(DraftSnapshot snapshot)
    {
        if(snapshot==null)return;
        restoringHistory=true;
        try
        {
            prefs.Draft=snapshot.Colors.Copy();
            foreach(var pair in snapshot.Selection)prefs.Selected[pair.Key]=pair.Value;
            // Resets the invalid and off-preview flags for the restored state.
            invalid=invalidRgb=offPreview=false;
            // Dirty when nothing has been delivered yet or the snapshot differs from what was
            // delivered.
            Populate();dirty=deliveredSnapshot==null||!snapshot.Matches(deliveredSnapshot);SaveSoon();UpdateActions();
        }
        finally{restoringHistory=false;}
    }
    private void ApplyPaletteToTargets()
    {
        // Motherboards get Secondary; other devices get Primary under symmetric memory, otherwise
        // Secondary only when their colour slot is 1, and Primary for any other or missing slot.
        foreach(var target in targets.Where(t=>t.Device!=null))
        Draft.Colors[target.Key]=target.Device.Type==DeviceType.Motherboard?Draft.Secondary:prefs.SymmetricMemory?Draft.Primary:prefs.ColorSlots.GetValueOrDefault(target.Device.Identity)==1?Draft.Secondary:Draft.Primary;
    }
    private void SuggestPalette(string intent="balanced")
    {
        // recommendationIndex grows on each call, so repeated requests pass a new index.
        var suggestion=PaletteEngine.Suggest(Draft,++recommendationIndex,prefs.KeepPrimary,prefs.SymmetricMemory,intent);
        Draft.Primary=suggestion.Primary;Draft.Secondary=suggestion.Secondary;
        Draft.Recommendation=suggestion.Reason;Draft.Customized=true;
        // Brightness falls back to the scene's default unless the keep-brightness option is on.
        if(!prefs.KeepBrightness)Draft.Brightness=SceneCatalog.Get(Draft.Scene).Brightness;
        ApplyPaletteToTargets();invalid=invalidRgb=false;Edit(true);SetStatus(suggestion.Reason+" · 尚未发送",false);
    }
}
