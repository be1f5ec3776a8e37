/*
 * Builds and displays the lighting draft, and records and replays the applied lighting session.
 * ChooseScene fills Draft from a scene palette. Edit then marks the draft dirty, records and
 * redraws it, and schedules a save. RenderEditor, RefreshArt and UpdateActions derive every
 * control from Draft and from shared flags such as busy, dirty, offPreview, invalid, preview and
 * failedDevices. RememberStatic and RememberSync store what was last sent in prefs.Session.
 * RestoreLightingSession replays it, temporarily overwriting prefs.Draft, Selected and Sync and
 * putting them back in its finally block. OnClosing always cancels the first close, awaits
 * cleanup, then closes again with closing set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeMex;
public partial class MainWindow {
 /// <summary>
 /// variation indexes scene.Palettes directly, so it must be within that list. Choosing a scene
 /// clears any recommendation label.
 /// </summary>
 void ChooseScene(string id,int variation=0,bool resetBrightness=true){
  var scene=SceneCatalog.Get(id);var palette=scene.Palettes[variation];
  Draft.Recommendation="";
  Draft.Scene=id;Draft.Variation=variation;Draft.Primary=palette.Primary;Draft.Secondary=palette.Secondary;
  if(resetBrightness)Draft.Brightness=scene.Brightness;
  // With resetBrightness false, a kept 60% against a scene default of 80% marks the draft as
  // customized. A matching value clears the mark.
  Draft.Customized=Draft.Brightness!=scene.Brightness;
  foreach(var target in targets.Where(t=>t.Device!=null)){
   // Board controllers (Type 0) get Secondary. Other devices get Primary when SymmetricMemory is
   // on; otherwise they get Secondary only if their ColorSlots entry is 1, and a missing entry
   // falls back to Primary.
   Draft.Colors[target.Key]=target.Device.Type==0
    ?palette.Secondary:prefs.SymmetricMemory
    ?palette.Primary:prefs.ColorSlots.GetValueOrDefault(target.Device.Identity)==1?palette.Secondary:palette.Primary;
  }
  // Every colour now comes from a palette, so any earlier invalid-input state is cleared before
  // rendering.
  invalid=false;Edit();SetStatus(resetBrightness?$"已搭配颜色与 {Draft.Brightness}% 亮度 · 点击应用后发送":$"已换成「{palette.Label}」，保留当前亮度 · 尚未发送",false);
 }
 /// <summary>
 /// The two palette keys read the shared pair. Any other key uses its own entry, or Primary if none
 /// has been stored.
 /// </summary>
 string TargetColor(LightTarget t)=>t.Key=="palette-secondary"?Draft.Secondary:t.Key=="palette-primary"?Draft.Primary:Draft.Colors.GetValueOrDefault(t.Key,Draft.Primary);
 /// <summary>
 /// Writes into whichever slot ColorTarget has selected and does nothing without a LightTarget. It
 /// does not call Edit, so the caller must re-render and save.
 /// </summary>
 void SetTargetColor(string hex){
  if(ColorTarget.SelectedItem is not LightTarget target)return;
  if(target.Key=="palette-primary")Draft.Primary=hex;
  else if(target.Key=="palette-secondary")Draft.Secondary=hex;
  else Draft.Colors[target.Key]=hex;
  Draft.Customized=true;
 }
 /// <summary>
 /// The order matters: flags are set first so that RecordDraft and RenderEditor see the draft as
 /// unapplied and no longer previewing off.
 /// </summary>
 void Edit(bool updateInput=true){dirty=true;offPreview=false;RecordDraft();RenderEditor(updateInput);SaveSoon();}
 void RenderEditor(bool updateInput=true){
  // rendering stays true while control values are assigned programmatically, and is cleared before
  // RefreshArt and UpdateActions run.
  rendering=true;
  Brightness.Value=Draft.Brightness;BrightnessText.Text=$"{Draft.Brightness}%";
  SceneName.Text=SceneCatalog.Get(Draft.Scene).Name+(Draft.Customized?" · 已微调":"");
  PaletteName.Text=Draft.Recommendation.Length>0?Draft.Recommendation:
   Draft.Customized?"按区域自定义配色":SceneCatalog.Get(Draft.Scene).Palettes[Draft.Variation].Label;
  RenderColorEditor(updateInput);
  ColorMapping.Children.Clear();
  // The legend shows at most the first five enabled targets. While previewing off, their swatches
  // are black.
  foreach(var target in targets.Where(t=>t.Enabled).Take(5)){
   var row=new StackPanel{Orientation=Orientation.Horizontal,Margin=new Thickness(0,4,20,4)};
   row.Children.Add(new Border{Width=10,Height=10,CornerRadius=new CornerRadius(5),
    Background=new SolidColorBrush(offPreview?Colors.Black:SceneCatalog.Color(TargetColor(target))),
    Margin=new Thickness(0,0,7,0),VerticalAlignment=VerticalAlignment.Center});
   row.Children.Add(Label(target.Label,12,"Muted"));ColorMapping.Children.Add(row);
  }
  // The item status exposes the selected scene to assistive technology as well as visually.
  foreach(var (id,button) in sceneControls){ControlChrome.SetSelected(button,Draft.Scene==id);
   AutomationProperties.SetItemStatus(button,Draft.Scene==id?"当前场景":"");}
  rendering=false;RefreshArt();UpdateActions();
 }
 void RefreshArt(){
  ScenePreview.Kind=Draft.Scene;ScenePreview.Primary=SceneCatalog.Color(Draft.Primary);ScenePreview.Secondary=SceneCatalog.Color(Draft.Secondary);
  foreach(var pair in deviceArts){
   var target=targets.FirstOrDefault(t=>t.Device?.Identity==pair.Key&&t.Enabled);
   // A device with no enabled target is shown in Draft.Primary. Off-preview packs to 0, which
   // gives black.
   var color=offPreview?0u:SceneCatalog.Pack(target==null?Draft.Primary:TargetColor(target),Draft.Brightness);
   // The packed value holds red in the low byte, then green, then blue: 0x00FF8040 gives R=0x40,
   // G=0x80, B=0xFF.
   pair.Value.Primary=Color.FromRgb((byte)color,(byte)(color>>8),(byte)(color>>16));
   pair.Value.Secondary=pair.Value.Primary;
  }
  // Skin, theme, glow and motion settings are pushed to every device art, the scene preview and
  // each scene button art before they redraw.
  foreach(var art in deviceArts.Values.Concat(new[]{ScenePreview}).Concat(sceneArts.Values)){
   art.Neon=prefs.Skin=="neon";art.Dark=dark;art.Glow=prefs.Glow;art.ReduceMotion=prefs.ReduceMotion;art.Refresh();
  }
  foreach(var art in sceneArts.Values)art.Opacity=prefs.Skin=="neon"?1:.72;
  AmbientArt.Visibility=Visibility.Collapsed;RefreshHero();
  foreach(Border card in DeviceCards.Children){
   if(prefs.Skin=="neon")
    card.Background=new LinearGradientBrush(Color.FromRgb(26,35,46),BrushKey("Surface").Color,80);
   else card.SetResourceReference(Border.BackgroundProperty,"Surface");
  }
  LayoutCards();
 }
 static IEnumerable<DependencyObject> Descendants(DependencyObject parent){
  // Depth-first pre-order walk over the visual tree, recursing into each child right after
  // yielding it.
  for(int i=0;i<VisualTreeHelper.GetChildrenCount(parent);i++){var child=VisualTreeHelper.GetChild(parent,i);yield return child;foreach(var next in Descendants(child))yield return next;}}
 void UpdateActions(){
  // Returns early while ApplyButton is null.
  if(ApplyButton==null)return;
  // color counts enabled, selected targets that have a device. working means a live client or
  // preview mode.
  var color=targets.Count(t=>t.Device!=null&&t.Enabled&&t.Selected);var working=client!=null||preview;
  ConnectionTitle.Text=preview?"演示模式 · 不控制真实灯光":
   busy&&client==null?"正在处理连接…":
   !working?"准备连接你的设备":
   $"已识别 {devices.Count(d=>d.Type==1)} 根内存 · {devices.Count(d=>d.Type==0)} 个主板控制器";
  ConnectButton.Content=busy&&client==null?"取消扫描":busy?"请稍候…":preview?"进入正式控制":client==null?"连接设备":"断开连接";
  // While busy, the button stays usable only during a connection attempt that can still be
  // cancelled.
  ConnectButton.IsEnabled=!busy||(client==null&&connectionCancellation!=null);
  // clean means the last send matches the draft, with nothing failed, pending or invalid.
  var clean=working&&!dirty&&!offPreview&&failedDevices.Count==0&&!invalid;
  ApplyButton.Content=busy?"正在处理…":failedDevices.Count>0?"重试失败项":offPreview?"应用并点亮":clean?"已应用":preview?"预览配色":"应用配色";
  ControlChrome.SetGlyph(ApplyButton,busy?"\uE895":clean?"\uE73E":"\uE8FB");
  ApplyButton.ToolTip=!working?"连接设备后即可应用":busy?"正在完成当前操作":invalid?"请先修正颜色值":color==0?"先选择要控制的区域":clean?"当前配色已发送；继续编辑后可以再次应用":"应用当前草稿 · Ctrl+Enter";
  // Applying also needs something to send: unapplied edits, an off preview, or failed devices to
  // retry.
  ApplyButton.IsEnabled=working&&!busy&&!invalid&&color>0&&(dirty||offPreview||failedDevices.Count>0);
  OffButton.IsEnabled=working&&!offQueued;OffButton.Content=preview?"预览关灯":"全部关灯";
  RestoreButton.Content=preview?"恢复预览":"恢复上次设置";RestoreButton.Visibility=restoreColors.Count>0?Visibility.Visible:Visibility.Collapsed;
  RestoreButton.IsEnabled=working&&!busy;RefreshButton.IsEnabled=working&&!busy&&!preview&&!SyncRunning;
  RescanButton.IsEnabled=working&&!busy&&!preview;
  SettingsButton.IsEnabled=!busy;
  DeviceCards.IsEnabled=!busy;
  SceneButtons.IsEnabled=true;Brightness.IsEnabled=true;CustomExpander.IsEnabled=true;FavoritesExpander.IsEnabled=true;
  VariationButton.IsEnabled=!invalid;SoftenButton.IsEnabled=!invalid;FavoriteButton.IsEnabled=!invalid;
  SelectionText.Text=color==0?"勾选要控制的区域；整组模式覆盖该主板全部灯光接口":$"已选 {color} 个区域 · 颜色只应用到勾选范围";
  DraftText.Text=invalid?"请修正颜色值":preview?"仅界面预览 · 未控制灯光":!working?"可先编辑，连接后应用":dirty?"有未应用的更改":"本次指令已发送";
  TargetText.Text=$"{SceneCatalog.Get(Draft.Scene).Name} · {Draft.Brightness}% · {color} 个区域";
  UpdateExperienceState();
 }

/// <summary>
/// Re-sends the stored off flag and colours, limited to a copy of the failed device set.
/// </summary>
Task RetryFailed()=>ApplyLighting(failedOff,failedColors,new(failedDevices));
/// <summary>
/// Does nothing when the device has no result label. Otherwise it recolours the label and keeps at
/// most one retry button, which re-applies only this device.
/// </summary>
void SetDeviceResult(RgbDevice d,string text,bool error,bool retryOff=false){
 if(deviceResults.TryGetValue(d.Identity,out var label)){label.Text=text;label.SetResourceReference(TextBlock.ForegroundProperty,error?"Warn":"Good");
  // Relies on the label sitting three containers below the device card's panel.
  var stack=(Panel)((FrameworkElement)((FrameworkElement)label.Parent).Parent).Parent;
  // Earlier retry buttons, found by their "retry" tag, are removed so repeated failures do not
  // stack buttons.
  foreach(var old in stack.Children.OfType<Button>().Where(b=>Equals(b.Tag,"retry")).ToArray())stack.Children.Remove(old);
  if(error){var retry=Button("重试此设备",()=>RunBusy(()=>ApplyLighting(retryOff,failedColors,new HashSet<string>{d.Identity})),true);
   retry.Tag="retry";stack.Children.Add(retry);}
  }
}
async Task RestoreLast(){
 if(restoreColors.Count==0)return;
 // The colours are copied first because Edit and ApplyLighting may change restoreColors during the
 // await.
 var colors=new Dictionary<string,uint>(restoreColors);
 // The saved draft is loaded first so the editor shows what is about to be re-sent.
 if(restoreDraft!=null){prefs.Draft=restoreDraft.Copy();invalid=false;invalidRgb=false;Edit();}
 await ApplyLighting(false,colors);
 // The restore point is kept while any device failed, so the button stays available for another
 // try.
 if(failedDevices.Count==0)restoreColors.Clear();
 UpdateActions();
}
/// <summary>
/// async void handler. The first pass always cancels the close, and the final Close returns early
/// once closing is true.
/// </summary>
async void OnClosing(object? sender,System.ComponentModel.CancelEventArgs e){
 if(closing)return;
if(prefs.MinimizeToTray&&!forceExit&&!preview){e.Cancel=true;EnterBackground();return;}
 e.Cancel=true;if(stopping)return;
 // While busy, it cancels both operations and sets pendingExit instead of waiting here.
 if(busy){connectionCancellation?.Cancel();applyCancellation?.Cancel();SetStatus("正在结束请求，随后退出…",false);pendingExit=true;return;}
 stopping=true;
 try{
  try{await StopSync();}catch(Exception stopEx){Backend.Log("退出时灯光接口恢复未确认："+stopEx.Message);}
  if(monitorView!=null)await monitorView.StopAsync();
  if(!preview&&(client!=null||backend.NeedsCleanup))await RunBusy(Disconnect);
  // If backend cleanup is still needed, exit is abandoned and the window is shown again.
  if(!preview&&backend.NeedsCleanup){SetStatus("退出清理未完成，请重试退出并检查诊断记录",true);if(!IsVisible)RestoreFromTray();return;}
  // BeginInvoke lets this handler finish before Close runs again.
  closing=true;Dispatcher.BeginInvoke(Close);
 }
 catch(Exception ex){SetStatus("退出清理未完成："+ex.Message,true);if(!IsVisible)RestoreFromTray();}
 finally{stopping=false;}
}
/// <summary>
/// Detaches the static SystemEvents handlers, which would otherwise keep a reference to this
/// window.
/// </summary>
void CleanupWindow(){
 ruleTimer.Stop();watch.Stop();persist.Stop();
 SaveWindowBounds();
 trayMenu?.Dispose();tray?.Dispose();trayIcon?.Dispose();
 SavePreferences();
 Microsoft.Win32.SystemEvents.UserPreferenceChanged-=SystemThemeChanged;
 Microsoft.Win32.SystemEvents.PowerModeChanged-=powerModeChanged;
 Microsoft.Win32.SystemEvents.SessionEnding-=OnSessionEnding;
 Microsoft.Win32.SystemEvents.SessionSwitch-=OnSessionSwitch;
 windowSource?.RemoveHook(MonitorHook);windowSource=null;
 }
protected override void OnClosed(EventArgs e){updateCancellation?.Cancel();productClient?.Dispose();CleanupWindow();base.OnClosed(e);}

/// <summary>
/// Two memory modules with eight LEDs each and a board with three addressable headers; only the
/// memory modules get colour buffers.
/// </summary>
static List<RgbDevice> DemoDevices(){
 var ram=new RgbDevice{Id=0,Type=1,Name="ENE DRAM",Vendor="ENE",Location="演示 01",Modes=[new("Direct",32)],Zones=[new(0,"内存灯光",8,8,8,0)],Colors=new uint[8]};
 var ram2=new RgbDevice{Id=1,Type=1,Name="ENE DRAM",Vendor="ENE",Location="演示 02",Modes=[new("Direct",32)],Zones=[new(0,"内存灯光",8,8,8,0)],Colors=new uint[8]};
 var board=new RgbDevice{Id=2,Type=0,Name="ASUS TUF GAMING B760M-PLUS WIFI II",Vendor="ASUS",Location="演示 HID: VID_0B05&PID_19AF",Modes=[new("Direct",32),new("Off",256),new("Static",320)],Zones=[new(0,"Addressable RGB Header 1",0,120,0,0),new(1,"Addressable RGB Header 2",0,120,0,0),new(2,"Addressable RGB Header 3",0,120,0,0)]};
 return[ram,ram2,board];
}
void RememberStatic(bool off,DraftSnapshot snapshot,Dictionary<string,uint> colors){
 // Once an off is queued, non-off results are not recorded. Preview and session replay never
 // overwrite the saved session.
 if(offQueued&&!off)return;
 if(preview||replayingSession)return;
 if(!applyingRule)scheduler.Hold(DateTimeOffset.Now);
 // The prior session goes to BeforeOff only when it was not already off, so repeated offs keep the
 // last lit state.
 if(off&&prefs.Session.Kind!="off"){beforeOff=prefs.Session.Copy();prefs.BeforeOff=beforeOff;}prefs.Session=off?new LightingSession{Kind="off"}:new()
  {Kind="static",Scene=snapshot.Colors.Copy(),Selection=new(snapshot.Selection),Colors=new(colors)};SaveSoon();}
void RememberSync(SyncSettings settings){if(preview||replayingSession)return;
 if(!applyingRule)scheduler.Hold(DateTimeOffset.Now);
 prefs.Session=new(){Kind="sync",Scene=Draft.Copy(),Sync=settings.Copy(),Selection=CaptureDraft().Selection};SaveSoon();}
/// <summary>
/// Marking the session paused makes RestoreLightingSession skip it until ResumeLighting turns it
/// back into sync.
/// </summary>
async Task PauseLighting(){if(!preview&&prefs.Session.Kind=="sync")prefs.Session.Kind="paused";
 if(!applyingRule)scheduler.Hold(DateTimeOffset.Now);
 await StopSync();SavePreferences();SetStatus("动态灯效已暂停 · 保持最后颜色",false);}
async Task RestoreLightingSession(bool automatic=false){
 // Automatic restores respect the RestoreLighting preference. A queued off or a missing client
 // stops the replay.
 if(preview||client==null||automatic&&!prefs.RestoreLighting||offQueued)return;
 var restored=prefs.Session.Copy();if(restored.Kind is "none" or "paused")return;
 // Replay overwrites these preferences to drive ApplyLighting and StartSync, so they are copied
 // here and put back in finally.
 var originalDraft=prefs.Draft.Copy();var originalSelection=new Dictionary<string,bool>(prefs.Selected);var originalSync=prefs.Sync.Copy();
 replayingSession=true;
 try{
  if(restored.Kind=="off"){await ApplyLighting(true);return;}
  if(restored.Kind=="native"){
   foreach(var entry in restored.Native){
    // A device no longer present fails the whole native replay with an IOException.
    var d=devices.SingleOrDefault(x=>x.Identity==entry.Key)??throw new IOException("原生场景设备已变化，请重新匹配。");
    await client.ApplyNativeAsync(d,entry.Value);}
   sessionConfirmed=true;
   return;
  }
  var currentKeys=targets.Where(t=>t.Device!=null).Select(t=>t.Key).ToHashSet();
  // Any selected key without a current device aborts the replay rather than applying to a partial
  // set.
  if(restored.Selection.Any(p=>p.Value&&!currentKeys.Contains(p.Key)))throw new IOException("场景设备或接口已改变，请在设备页重新匹配后应用。");
  prefs.Draft=restored.Scene.Copy();prefs.Sync=restored.Sync.Copy();
  foreach(var target in targets)target.Selected=restored.Selection.GetValueOrDefault(target.Key);
  if(restored.Kind=="sync"){
   // Audio and screen capture effects only resume from a manual request.
   if(restored.Sync.Effect is "audio" or "screen"&&automatic)throw new IOException("音频/屏幕灯效需主动点击继续，不自动恢复捕获。");
   await StartSync();
  }else await ApplyLighting(false,restored.Colors);
 }finally{replayingSession=false;prefs.Draft=originalDraft;prefs.Selected=originalSelection;prefs.Sync=originalSync;Populate();LoadSyncEditor();
  // dirty is recomputed against the last delivered snapshot, because the restored draft may differ
  // from what was just sent.
  dirty=deliveredSnapshot==null||!CaptureDraft().Matches(deliveredSnapshot);SavePreferences();}
}
async Task ResumeLighting(){
 if(!applyingRule)scheduler.Hold(DateTimeOffset.Now);
 // Resuming needs a session to return to: an off session with no usable BeforeOff gives a message
 // instead.
 if(prefs.Session.Kind=="none"||prefs.Session.Kind=="off"&&(prefs.BeforeOff==null||prefs.BeforeOff.Kind=="none")){SetStatus("还没有可恢复的已应用场景，请先选择并应用灯效。",false);return;}
 if(prefs.Session.Kind=="off"&&prefs.BeforeOff!=null)prefs.Session=prefs.BeforeOff.Copy();
 if(prefs.Session.Kind=="paused")prefs.Session.Kind="sync";
 await RestoreLightingSession();}
}
