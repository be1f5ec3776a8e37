/*
 * Manages a per-user logon task through schtasks.exe and the Task Scheduler COM service, decides
 * where data lives, loads and saves JSON settings with backup fallback, queues log lines for
 * size-capped files, and draws image artwork in a WPF element. Registration writes task XML into
 * Program.DataDir, hands it to schtasks and then deletes it. Removal first reads the registered
 * task's XML and deletes the task only when its command points at Prism.exe in this directory for
 * the current user. Save and Load share the ".tmp" and ".backup" file convention, while RollingLog
 * and StudioArt keep static state that every caller shares.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Security.Principal;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using LibreHardwareMonitor.Hardware;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;
using Application = System.Windows.Application;
using WpfSize = System.Windows.Size;

namespace BrimeMex;

internal static class StartupRegistration
{
    /// <summary>
    /// One name is used both for schtasks /TN and for the COM lookup in the root task folder.
    /// </summary>
    private const string TaskName = "PRISM-User-Startup";
    internal static bool Enabled
    {
        get
        {
            // schtasks /Query exits with 0 when a task of this name exists, whichever installation
            // created it; both streams are drained before WaitForExit so a full pipe cannot stall
            // the child.
            var start = new ProcessStartInfo("schtasks.exe", "/Query /TN " + TaskName)
            {
                UseShellExecute = false,CreateNoWindow = true,
                RedirectStandardOutput = true,RedirectStandardError = true
            };
            using var process = Process.Start(start);
            if (process == null) return false;
            _ = process.StandardOutput.ReadToEnd();
            _ = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0;
        }
    }
    /// <summary>
    /// Produces a Task Scheduler 1.2 definition: a logon trigger for user with a 30-second delay,
    /// highest available run level, no battery stops, no time limit (PT0S), IgnoreNew for
    /// overlapping runs, and the executable started with --background in its own folder; the utf-16
    /// declaration matches SetAsync writing the file with Encoding.Unicode.
    /// </summary>
    internal static string CreateXml(string executable, string user)
    {
        System.Xml.Linq.XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
        System.Xml.Linq.XElement E(string name,params object[] content)=>new(ns+name,content);
        var document=new System.Xml.Linq.XDocument(new System.Xml.Linq.XDeclaration("1.0","utf-16",null),
            E("Task",new System.Xml.Linq.XAttribute("version","1.2"),
                E("Triggers",E("LogonTrigger",E("Enabled","true"),E("UserId",user),E("Delay","PT30S"))),
                E("Principals",E("Principal",new System.Xml.Linq.XAttribute("id","Author"),
                    E("UserId",user),E("LogonType","InteractiveToken"),E("RunLevel","HighestAvailable"))),
                E("Settings",E("MultipleInstancesPolicy","IgnoreNew"),E("DisallowStartIfOnBatteries","false"),
                    E("StopIfGoingOnBatteries","false"),E("ExecutionTimeLimit","PT0S")),
                E("Actions",new System.Xml.Linq.XAttribute("Context","Author"),
                    E("Exec",E("Command",executable),E("Arguments","--background"),
                        E("WorkingDirectory",Path.GetDirectoryName(executable))))));
        return document.ToString();
    }
    /// <summary>
    /// True only when the principal UserId equals user exactly, there is exactly one Exec action
    /// with a non-blank Command, and that command, with quotes trimmed, is fully qualified and
    /// equals directory\Prism.exe ignoring case; e.g. "\"C:\Apps\PRISM\Prism.exe\"" with directory
    /// C:\Apps\PRISM\ gives true, while a bare "Prism.exe" gives false.
    /// </summary>
    internal static bool BelongsToInstallation(string xml, string directory, string user)
    {
        try
        {
            // The XML comes from an already registered task, so DTDs and external resolution are
            // disabled and the document is capped at 128K characters.
            var settings=new XmlReaderSettings{DtdProcessing=DtdProcessing.Prohibit,XmlResolver=null,MaxCharactersInDocument=128*1024};
            using var text=new StringReader(xml);using var reader=XmlReader.Create(text,settings);
            var document=System.Xml.Linq.XDocument.Load(reader);
            System.Xml.Linq.XNamespace ns="http://schemas.microsoft.com/windows/2004/02/mit/task";
            var task=document.Root?.Element(ns+"Principals")?.Element(ns+"Principal")?.Element(ns+"UserId")?.Value;
            var actions=document.Root?.Element(ns+"Actions")?.Elements(ns+"Exec").Select(e=>e.Element(ns+"Command")?.Value).ToArray();
            if(task!=user||actions==null||actions.Length!=1||string.IsNullOrWhiteSpace(actions[0])) return false;
            var executable=actions[0].Trim('"');
            if(!Path.IsPathFullyQualified(executable)) return false;
            var expected=Path.GetFullPath(Path.Combine(directory,"Prism.exe"));
            return string.Equals(Path.GetFullPath(executable),expected,StringComparison.OrdinalIgnoreCase);
        }
        catch(Exception ex) when(ex is XmlException or IOException or ArgumentException or NotSupportedException) { return false; }
    }
    /// <summary>
    /// Uses the Schedule.Service COM object late-bound through dynamic to read the registered
    /// task's XML; the file-not-found HRESULT from GetTask means no task exists, and the method
    /// returns without doing anything.
    /// </summary>
    internal static async Task RemoveForCurrentInstallationAsync()
    {
        dynamic? service=null; dynamic? folder=null; dynamic? task=null;
        bool remove=false;
        try
        {
            service=Activator.CreateInstance(Type.GetTypeFromProgID("Schedule.Service")??throw new IOException("Windows 任务计划服务不可用。"));
            service.Connect();folder=service.GetFolder("\\");
            try{task=folder.GetTask(TaskName);}
            catch(COMException ex) when(unchecked((uint)ex.HResult)==0x80070002) { return; }
            remove=BelongsToInstallation(xml: (string)task.Xml,
                directory: AppContext.BaseDirectory,user: WindowsIdentity.GetCurrent().User!.Value);
        }
        finally
        {
            // Runs on every exit path, including the early return, releasing the COM objects in
            // reverse order of acquisition.
            foreach(var item in new[]{task,folder,service})
                if(item!=null && Marshal.IsComObject(item)) Marshal.FinalReleaseComObject(item);
        }
        // Deletion goes through schtasks in SetAsync only after the COM references are released; a
        // task owned by another user or folder is left alone.
        if(remove) await SetAsync(false);
    }
    /// <summary>
    /// When enabled, writes the XML to DataDir\startup-task.xml and runs /Create with /F, which
    /// replaces an existing task of the same name; otherwise runs /Delete /F. executable defaults
    /// to the running process path, and the temporary XML is removed in finally even when schtasks
    /// fails.
    /// </summary>
    internal static async Task SetAsync(bool enabled,string? executable=null)
    {
        string? temp=null;
        try
        {
            var start=new ProcessStartInfo("schtasks.exe"){
                UseShellExecute=false,CreateNoWindow=true,
                RedirectStandardOutput=true,RedirectStandardError=true};
            if(enabled)
            {
                temp=Path.Combine(Program.DataDir,"startup-task.xml");
                Directory.CreateDirectory(Program.DataDir);
                await File.WriteAllTextAsync(temp,CreateXml(executable??Environment.ProcessPath!,WindowsIdentity.GetCurrent().User!.Value),Encoding.Unicode);
                foreach(var a in new[]{"/Create","/TN",TaskName,"/XML",temp,"/F"}) start.ArgumentList.Add(a);
            }
            else foreach(var a in new[]{"/Delete","/TN",TaskName,"/F"}) start.ArgumentList.Add(a);
            using var p=Process.Start(start)??throw new IOException("无法打开 Windows 任务计划。");
            // Both reads start before the wait so neither redirected pipe can fill and block the
            // process.
            var output=p.StandardOutput.ReadToEndAsync();var errors=p.StandardError.ReadToEndAsync();
            // After 10 seconds the wait throws TimeoutException; otherwise a non-zero exit becomes
            // an IOException carrying stderr followed by stdout.
            await p.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(10));
            if(p.ExitCode!=0) throw new IOException((await errors)+(await output));
        }
        finally{ if(temp!=null&&File.Exists(temp)) File.Delete(temp); }
    }
}
internal static class AppStorage
{
    internal static string Root
    {
        get{
            // A non-empty PRISM_DATA_DIR wins and is normalised to a full path; otherwise a
            // portable.flag file beside the executable selects its "data" folder, and the fallback
            // is LocalApplicationData\PRISM.
            var assignedRoot=Environment.GetEnvironmentVariable("PRISM_DATA_DIR");
            if (!string.IsNullOrEmpty(assignedRoot)) return Path.GetFullPath(assignedRoot);
            return (File.Exists(Path.Combine(AppContext.BaseDirectory,"portable.flag"))
                ? Path.Combine(AppContext.BaseDirectory,"data")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"PRISM"));}
    }
    /// <summary>
    /// Named literals let NaN and Infinity values round-trip instead of failing serialization.
    /// </summary>
    internal static readonly JsonSerializerOptions Json=new(){WriteIndented=true,NumberHandling=System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals};
    internal static string? RecoveryNotice{get;private set;}
    /// <summary>
    /// Tries, in order, path, path.backup, the legacy data\preferences.json beside the executable,
    /// and, for the settings file with no PRISM_DATA_DIR, sibling PRISM-&lt;version&gt; folders
    /// newest first; duplicates are dropped case-insensitively with the first kept. Files over 2
    /// MiB, null results or values failing validate are skipped, and default is returned when
    /// nothing loads.
    /// </summary>
    internal static T? Load<T>(string path,Func<T,bool>? validate=null)
    {
        var relativeLegacy=Path.Combine(AppContext.BaseDirectory,"data","preferences.json");
        var candidates=new System.Collections.Generic.List<string>{path,path+".backup",relativeLegacy};
        if(path==Program.SettingsPath && Environment.GetEnvironmentVariable("PRISM_DATA_DIR")==null)
        {
            var parent=Directory.GetParent(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))?.FullName;
            // n[6..] removes the "PRISM-" prefix, so PRISM-1.10 parses as 1.10 and sorts ahead of
            // PRISM-1.9 because Version compares numerically; PRISM-beta fails TryParse and is
            // excluded.
            if(parent!=null) candidates.AddRange(Directory.EnumerateDirectories(parent,"PRISM-*")
                .Where(d=>{var n=Path.GetFileName(d);return Version.TryParse(n[6..],out _);})
                .OrderByDescending(d=>{var n=Path.GetFileName(d);return Version.Parse(n[6..]);})
                .Select(d=>Path.Combine(d,"data","preferences.json")));
        }
        foreach(var candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if(!File.Exists(candidate)) continue;
            try{
                if(new FileInfo(candidate).Length>2*1024*1024) throw new IOException("配置超过容量上限");
                var value=JsonSerializer.Deserialize<T>(File.ReadAllText(candidate),Json);
                if(value is null) throw new InvalidDataException("配置为空");
                if(validate!=null && !validate(value)) throw new InvalidDataException("配置格式或版本不兼容");
                // Falling back replaces any earlier failure message with one naming the backup or
                // legacy source; loading path itself sets no notice.
                if(candidate!=path) RecoveryNotice=candidate==path+".backup"
                    ? "已从最近有效备份恢复设置。"
                    : "已读取旧版本设置；下次保存将迁移到统一数据目录。";
                return value;
            }catch(Exception ex) when(ex is IOException or JsonException or UnauthorizedAccessException or InvalidDataException)
            {
                RecoveryNotice="配置无法读取，已尝试备份恢复："+ex.Message;
            }
        }
        return default;
    }
    /// <summary>
    /// For Preferences, refuses to overwrite an existing file whose SchemaVersion is above 2; an
    /// existing file that is not valid JSON does not block the save.
    /// </summary>
    internal static void Save(string path,object value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        if(value is Preferences && File.Exists(path))
        {
            try{
                using var original=JsonDocument.Parse(File.ReadAllText(path));
                if(original.RootElement.TryGetProperty("SchemaVersion",out var schema)
                   && schema.GetInt32()>2)
                    throw new IOException("检测到更新版本的配置，未覆盖原文件。");
            }catch(JsonException){}
        }
        var text=JsonSerializer.Serialize(value,Json);
        var temp=path+".tmp";
        // Writing to path.tmp first leaves the current file untouched if serialization or the
        // write fails.
        File.WriteAllText(temp,text);
        if(File.Exists(path))
        {
            try
            {
                // The current file becomes path.backup only if it parses as JSON, so a corrupt
                // file never overwrites a good backup.
                using(JsonDocument.Parse(File.ReadAllText(path))) File.Copy(path,path+".backup",true);
            }
            catch(JsonException){}
        }
        // The overwrite flag lets the temp file replace the existing file in a single move.
        File.Move(temp,path,true);
    }
}
internal static class RollingLog
{
    /// <summary>
    /// Holds at most 512 pending lines; when full the oldest is dropped, so Write never blocks its
    /// caller, and one reader drains the queue.
    /// </summary>
    private static readonly System.Threading.Channels.Channel<(string Name,string Text)> Queue=
        System.Threading.Channels.Channel.CreateBounded<(string Name,string Text)>(
            new System.Threading.Channels.BoundedChannelOptions(512){FullMode=System.Threading.Channels.BoundedChannelFullMode.DropOldest,SingleReader=true});
    /// <summary>
    /// The static constructor starts the single consumer loop, which appends each line to
    /// DataDir\&lt;name&gt;.log; a file reaching 1 MiB is renamed to .log.previous, replacing any
    /// older one, so each name keeps at most two files, and I/O or access errors drop that line.
    /// </summary>
    static RollingLog()=>_=Task.Run(async()=>{
        await foreach(var item in Queue.Reader.ReadAllAsync())
        {
            try{
                Directory.CreateDirectory(Program.DataDir);
                var file=Path.Combine(Program.DataDir,item.Name+".log");
                if(File.Exists(file) && new FileInfo(file).Length>=1024*1024)
                    File.Move(file,file+".previous",true);
                await File.AppendAllTextAsync(file,item.Text+Environment.NewLine);
            }catch(IOException){}catch(UnauthorizedAccessException){}
        }
    });
    /// <summary>
    /// Each line is prefixed with a round-trip "O" timestamp that includes the UTC offset.
    /// </summary>
    internal static void Write(string name,string text)=>Queue.Writer.TryWrite((name,DateTimeOffset.Now.ToString("O")+" "+text));
}
public sealed class StudioArt : FrameworkElement
{
    /// <summary>
    /// A cache keyed by file name; the cached images are frozen, so the same instance is shared by
    /// every StudioArt.
    /// </summary>
    private static readonly Dictionary<string,BitmapImage> Images=new();
    public static BitmapImage Asset(string name)
    {
        if(Images.TryGetValue(name,out var image))return image;
        image=new BitmapImage();
        image.BeginInit();
        image.UriSource=BrandAssets.ResourceUri("Assets/"+name);
        // OnLoad decodes the whole image during EndInit so the resource is not kept open
        // afterwards.
        image.CacheOption=BitmapCacheOption.OnLoad;
        image.EndInit();image.Freeze();
        Images[name]=image;
        return image;
    }
    public static readonly DependencyProperty PrimaryProperty=DependencyProperty.Register(
        nameof(Primary),typeof(Color),typeof(StudioArt),
        new FrameworkPropertyMetadata(Color.FromRgb(134,223,255),FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty SecondaryProperty=DependencyProperty.Register(
        nameof(Secondary),typeof(Color),typeof(StudioArt),
        new FrameworkPropertyMetadata(Color.FromRgb(154,230,196),FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty TertiaryProperty=DependencyProperty.Register(
        nameof(Tertiary),typeof(Color),typeof(StudioArt),
        new FrameworkPropertyMetadata(Color.FromRgb(134,223,255),FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty HoverProperty=DependencyProperty.Register(
        nameof(Hover),typeof(double),typeof(StudioArt),
        new FrameworkPropertyMetadata(0d,FrameworkPropertyMetadataOptions.AffectsRender));
    public Color Primary
    {
        get=>(Color)GetValue(PrimaryProperty);
        set=>SetLight(PrimaryProperty,value);
    }
    public Color Secondary
    {
        get=>(Color)GetValue(SecondaryProperty);
        set=>SetLight(SecondaryProperty,value);
    }
    public Color Tertiary
    {
        get=>(Color)GetValue(TertiaryProperty);
        set=>SetLight(TertiaryProperty,value);
    }
    public double Hover
    {
        get=>(double)GetValue(HoverProperty);
        set=>SetValue(HoverProperty,value);
    }
    public string Kind{get;set;}="ram";
    public bool Neon{get;set;}=true;
    public bool Dark{get;set;}=true;
    public int Glow{get;set;}=20;
    public bool ReduceMotion{get;set;}
    public StudioArt()
    {
        RenderOptions.SetBitmapScalingMode(this,BitmapScalingMode.Fant);
        MouseEnter+=(_,_)=>SetHovered(true);
        MouseLeave+=(_,_)=>SetHovered(false);
    }
    /// <summary>
    /// Compares against the base value, ignoring any running animation, so repeating the current
    /// target does not restart it; the displayed, possibly mid-animation, colour becomes the start,
    /// and FillBehavior.Stop lets the new base value show once the 180 ms fade ends.
    /// </summary>
    private void SetLight(DependencyProperty property,Color color)
    {
        if(GetAnimationBaseValue(property) is Color current && current==color)return;
        var from=(Color)GetValue(property);
        SetValue(property,color);
        if(ReduceMotion || !IsVisible || !SystemParameters.ClientAreaAnimation)
        { BeginAnimation(property,null);return; }
        BeginAnimation(property,new ColorAnimation(from,color,TimeSpan.FromMilliseconds(180)){FillBehavior=FillBehavior.Stop});
    }
    /// <summary>
    /// The animation sets only To, so it starts from the current animated Hover value; the instant
    /// path clears the animation first, because a held animation would otherwise mask the assigned
    /// value.
    /// </summary>
    public void SetHovered(bool value)
    {
        double target=value?1:0;
        if(ReduceMotion || !IsVisible || !SystemParameters.ClientAreaAnimation)
        {
            BeginAnimation(HoverProperty,null);Hover=target;return;
        }
        BeginAnimation(HoverProperty,new DoubleAnimation(target,TimeSpan.FromMilliseconds(210))
        {EasingFunction=new CubicEase{EasingMode=EasingMode.EaseOut}});
    }
    public void Refresh()=>InvalidateVisual();
    /// <summary>
    /// Clearing all four animations makes each property show its base value again, and Hover is
    /// forced to 0.
    /// </summary>
    public void PauseAnimations()
    {
        BeginAnimation(HoverProperty,null);BeginAnimation(PrimaryProperty,null);
        BeginAnimation(SecondaryProperty,null);BeginAnimation(TertiaryProperty,null);
        Hover=0;
    }
    /// <summary>
    /// Fits the icon within 96% of the width and 94% of the height while keeping its aspect ratio,
    /// centres it and raises it by up to 2 units with Hover; e.g. 200x100 with a 512x512 icon gives
    /// scale 94/512, a 94x94 image at x=53 and y=3 minus the lift.
    /// </summary>
    private void DrawBrandArtwork(DrawingContext dc,double w,double h)
    {
        var icon=Asset("prism-universal.png");
        double scale=Math.Min(w*.96/icon.PixelWidth,h*.94/icon.PixelHeight);
        double iw=icon.PixelWidth*scale,ih=icon.PixelHeight*scale;
        double lift=ReduceMotion?0:Hover*2;
        dc.DrawImage(icon,new Rect((w-iw)/2,(h-ih)/2-lift,iw,ih));
    }
    protected override void OnRender(DrawingContext dc)
    {
        double w=ActualWidth,h=ActualHeight; if(w<=0||h<=0)return;
        // Filling the whole area with a transparent brush makes empty space hit-testable, so
        // MouseEnter and MouseLeave fire anywhere over the element.
        dc.DrawRectangle(Brushes.Transparent,null,new Rect(0,0,w,h));
        // These four kinds share the brand icon; any other Kind loads "<Kind>.png" and fits it to
        // the full size without lift.
        if(Kind is "group" or "ram" or "fan" or "board") { DrawBrandArtwork(dc,w,h);return;}
        var image=Asset(Kind+".png");
        double scale=Math.Min(w/image.PixelWidth,h/image.PixelHeight);
        double iw=image.PixelWidth*scale,ih=image.PixelHeight*scale;
        dc.DrawImage(image,new Rect((w-iw)/2,(h-ih)/2,iw,ih));
    }
}
