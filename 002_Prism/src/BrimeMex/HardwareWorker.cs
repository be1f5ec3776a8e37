/*
 * Runs as an elevated child process that connects to a named pipe, reads JSON commands on a
 * background task and, in a loop, updates LibreHardwareMonitor sensors, applies queued commands,
 * drives software PWM on SuperIO fan channels and writes one JSON snapshot line back. The reader
 * task and the main loop share a concurrent queue, a heartbeat timestamp, an ended flag and a
 * semaphore that wakes the loop early. Per-channel state is kept in dictionaries keyed by control
 * identifier. Whether the loop ends by stop, pipe close, eight seconds without any message, or an
 * exception, every taken-over channel is returned to default control.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using LibreHardwareMonitor.Hardware;
using System.Collections.Concurrent;
namespace BrimeMex;
/// <summary>
/// Only CPU, GPU, memory and motherboard groups are opened. All dictionaries except controls hold
/// entries only for channels currently taken over, apart from controlNotes, which keeps its last
/// note after release. A lastPolicy of 0 means no policy pass has run yet.
/// </summary>
internal sealed class HardwareWorker{readonly Computer computer=new(new SafeSensorSettings()){IsCpuEnabled=true,IsGpuEnabled=true,IsMemoryEnabled=true,IsMotherboardEnabled=true,IsControllerEnabled=false,IsNetworkEnabled=false,IsStorageEnabled=false};readonly Dictionary<string,ISensor?> controls=[];readonly Dictionary<string,FanRequest> requests=[];readonly Dictionary<string,double> lastDuty=[];readonly Dictionary<string,double> lastTemperature=[];readonly Dictionary<string,FanVerification> verification=[];readonly Dictionary<string,string> controlNotes=[];string status="硬件监控已连接 · 风扇保持原控制";HardwareReply?reply;int sampleMilliseconds=1000;long lastPolicy;
/// <summary>
/// Returns silently unless the process is elevated and the pipe name has the expected prefix and is
/// at most 80 characters. The session-local mutex allows one worker at a time, and a second worker
/// logs and exits.
/// </summary>
internal static async Task RunAsync(string pipe){if(!Program.IsAdmin||!pipe.StartsWith("BrimeMex-Monitor-",StringComparison.Ordinal)||pipe.Length>80)return;using var singleton=new Mutex(false,"Local\\BrimeMex-HardwareWorker",out bool created);if(!created){Log("已有监控进程运行，拒绝重复接管");return;}await new HardwareWorker().Run(pipe);}
/// <summary>
/// The wake semaphore has a maximum of 1, so a burst of commands collapses into one wake-up. Extra
/// releases raise SemaphoreFullException, which is swallowed.
/// </summary>
async Task Run(string pipe){using var stream=new NamedPipeClientStream(".",pipe,PipeDirection.InOut,PipeOptions.Asynchronous|PipeOptions.CurrentUserOnly);var queue=new ConcurrentQueue<HardwareCommand>();long heartbeat=Stopwatch.GetTimestamp();bool ended=false;using var wake=new SemaphoreSlim(0,1);
 try{
// AutoFlush sends each snapshot line as soon as it is written.
await stream.ConnectAsync(15000);using var reader=new StreamReader(stream);using var writer=new StreamWriter(stream){AutoFlush=true};
// Reading stops when the pipe closes or a line exceeds 12,000 characters, and malformed JSON also
// ends the reader through the catch. Every parsed message refreshes the heartbeat, but heartbeat
// messages are not queued. The finally block releases wake so the loop does not sleep out its
// delay after the pipe has gone.
_=Task.Run(async()=>{try{while(await reader.ReadLineAsync()is{Length:<=12_000} line){var command=JsonSerializer.Deserialize<HardwareCommand>(line,MonitorJson.Options);if(command!=null){Interlocked.Exchange(ref heartbeat,Stopwatch.GetTimestamp());if(command.Action!="heartbeat"){queue.Enqueue(command);try{wake.Release();}catch(SemaphoreFullException){}}}}}catch{}finally{Volatile.Write(ref ended,true);try{wake.Release();}catch{}}});
computer.Open();
// Controls are collected once after Open, and only SuperIO sensors that expose a Control count.
foreach(var hardware in AllHardware()){foreach(var sensor in hardware.Sensors){if(hardware.HardwareType==HardwareType.SuperIO&&sensor.Control!=null)controls[sensor.Identifier.ToString()]=sensor;}}
// Zero forces a full update on the first pass. Between full samples, while any fan is taken over,
// only CPU, GPU and SuperIO hardware are refreshed, so fan control keeps running on current
// temperatures and RPM.
long lastFullSample=0;
while(!Volatile.Read(ref ended)&&Stopwatch.GetElapsedTime(Interlocked.Read(ref heartbeat)).TotalMilliseconds<8000){bool full=lastFullSample==0||Stopwatch.GetElapsedTime(lastFullSample).TotalMilliseconds>=sampleMilliseconds;foreach(var hardware in AllHardware())if(full||(requests.Count>0&&hardware.HardwareType is HardwareType.Cpu or HardwareType.GpuNvidia or HardwareType.GpuAmd or HardwareType.GpuIntel or HardwareType.SuperIO))hardware.Update();if(full)lastFullSample=Stopwatch.GetTimestamp();
 // A sampling request of 300 becomes 1000 after clamping, and resetting lastFullSample forces a
 // fresh full sample. Fan commands refresh sensors first so validation reads current RPM. Only one
 // reply field exists, so the snapshot carries the last reply, and it stays there until another
 // command with an Id replaces it.
 while(queue.TryDequeue(out var command)){if(command.Action=="stop"){Volatile.Write(ref ended,true);break;}if(command.Action=="sampling"){sampleMilliseconds=Math.Clamp(command.SampleMilliseconds,1000,5000);lastFullSample=0;continue;}if(command.Action is "fan" or "fan-group")foreach(var hardware in AllHardware())if(hardware.HardwareType is HardwareType.Cpu or HardwareType.GpuNvidia or HardwareType.GpuAmd or HardwareType.GpuIntel or HardwareType.SuperIO)hardware.Update();try{await Handle(command);if(command.Id.Length>0)reply=new(command.Id,true,status);}catch(Exception ex){status=ex.Message;if(command.Id.Length>0)reply=new(command.Id,false,ex.Message);}}
if(Volatile.Read(ref ended))break;
 if(lastFullSample==0){foreach(var hardware in AllHardware())hardware.Update();lastFullSample=Stopwatch.GetTimestamp();}
// If the named fan service appears while channels are taken over, all of them are released before
// the policy pass.
if(requests.Count>0&&AsusRunning){await RestoreAll();status="检测到奥创风扇后台接管，已退出软件调速并恢复原控制。";}ApplyFanPolicies();var snapshot=Snapshot();
// A stalled reader makes the 3-second write timeout throw, which ends the loop. The wait is the
// shorter of the policy delay and the heartbeat budget left, with a floor of 1 ms. For example, a
// heartbeat 7,500 ms ago caps the wait at 500 ms. Failures while restoring or closing set exit
// code 2.
await writer.WriteLineAsync(JsonSerializer.Serialize(snapshot)).WaitAsync(TimeSpan.FromSeconds(3));int workerDelay=RuntimePolicy.WorkerMilliseconds(sampleMilliseconds,requests.Count>0);int commandLeft=Math.Max(1,8000-(int)Stopwatch.GetElapsedTime(Interlocked.Read(ref heartbeat)).TotalMilliseconds);await wake.WaitAsync(Math.Min(workerDelay,commandLeft));}}catch(Exception ex){Log("监控退出："+ex.Message);}finally{try{await RestoreAll();}catch(Exception ex){Environment.ExitCode=2;Log("恢复控制失败："+ex.Message);}try{computer.Close();}catch(Exception ex){Environment.ExitCode=2;Log("关闭传感器失败："+ex.Message);}}}
/// <summary>
/// Walks subhardware recursively, yielding each parent before its children.
/// </summary>
IEnumerable<IHardware> AllHardware()=>computer.Hardware.SelectMany(All);static IEnumerable<IHardware> All(IHardware h){yield return h;foreach(var child in h.SubHardware)foreach(var item in All(child))yield return item;}
/// <summary>
/// Fan control is allowed only when the motherboard name matches this exact string and at least one
/// control lies under the nct6798d chip path.
/// </summary>
bool SupportedBoard=>computer.Hardware.Any(h=>h.HardwareType==HardwareType.Motherboard&&h.Name=="ASUS TUF GAMING B760M-PLUS WIFI II")&&controls.Keys.Any(k=>k.StartsWith("/lpc/nct6798d/0/",StringComparison.Ordinal));
/// <summary>
/// A fan group is fully validated before anything changes. Grouped channels missing from the new
/// list are then released, and every listed fan gets one new random group id. A single-fan request
/// requires a positive RPM reading on the matching /fan/ sensor, and the "default" mode just
/// releases the channel.
/// </summary>
async Task Handle(HardwareCommand command){if(command.Action=="refresh"){status=AsusRunning?"奥创风扇服务仍在运行，调速指令不会发送。":"已重新检查：未发现奥创风扇服务占用。";return;}if(command.Action=="restore"){await RestoreAll();status="已恢复本次接管前的风扇控制";return;}if(command.Action=="fan-group"){string? groupError=FanGroupPolicy.Validate(command.Fans);if(groupError!=null)throw new IOException(groupError);foreach(FanRequest f in command.Fans)ValidateFan(f);foreach(string id in requests.Where(p=>p.Value.GroupId.Length>0&&!command.Fans.Any(f=>f.Id==p.Key)).Select(p=>p.Key).ToArray())Restore(id);string group=Guid.NewGuid().ToString("N");foreach(FanRequest f in command.Fans){f.GroupId=group;AcceptFan(f);}status=$"已接收整机{FanPolicy.ModeName(command.Fans[0].Mode)} · {command.Fans.Count} 路风扇，将分别核对 PWM 与转速";return;}if(command.Action is not "fan"||command.Fan is not {}request)throw new IOException("不支持的硬件控制请求。");if(!SupportedBoard||!controls.TryGetValue(request.Id,out var control))throw new IOException("此风扇控制器尚未验证，暂不接管。");string? fanError=FanPolicy.Validate(request);if(fanError!=null)throw new IOException(fanError);if(request.Mode=="default"){Restore(request.Id);status="已恢复所选通道的原控制";return;}var rpm=AllHardware().SelectMany(h=>h.Sensors).FirstOrDefault(s=>s.Identifier.ToString()==request.Id.Replace("/control/","/fan/"))?.Value;if(rpm is not >0)throw new IOException("此通道没有有效转速回读，尚不能接管。请检查接线。");if(AsusRunning)throw new IOException("奥创风扇后台占用中，未发送调速指令。退出奥创窗口不会结束此后台服务。");
 // Clearing GroupId keeps a later failure on this channel from restoring any other channel.
 request.GroupId="";AcceptFan(request);status="正在应用 "+FanPolicy.ModeName(request.Mode)+" · 将核对 PWM 回读与转速";}
/// <summary>
/// This also rejects non-finite RPM. Any throw aborts the whole group before any channel is
/// touched.
/// </summary>
void ValidateFan(FanRequest request){if(!SupportedBoard||!controls.ContainsKey(request.Id))throw new IOException("联动包含不支持的通道，整组未应用。");string? fanError=FanPolicy.Validate(request);if(fanError!=null)throw new IOException(fanError);if(AsusRunning)throw new IOException("奥创风扇后台占用中，整组未应用。");var rpm=AllHardware().SelectMany(h=>h.Sensors).FirstOrDefault(s=>s.Identifier.ToString()==request.Id.Replace("/control/","/fan/"))?.Value;if(rpm is not >0||!float.IsFinite(rpm.Value))throw new IOException("联动包含无有效转速的通道，整组未应用。");}
/// <summary>
/// Single throws unless exactly one matching fan sensor exists. Dropping the previous duty and
/// temperature makes the ramp and hysteresis start from current readings. RestoreFailedGroup
/// releases every channel sharing the group id, or just this one if it is ungrouped, and it
/// attempts all of them before throwing the collected errors.
/// </summary>
void AcceptFan(FanRequest request){var sensor=AllHardware().SelectMany(h=>h.Sensors).Single(s=>s.Identifier.ToString()==request.Id.Replace("/control/","/fan/"));requests[request.Id]=request;lastDuty.Remove(request.Id);lastTemperature.Remove(request.Id);verification[request.Id]=new(sensor.Value!.Value);controlNotes[request.Id]="等待首次 PWM 回读";}void RestoreFailedGroup(string id){string group=requests.GetValueOrDefault(id)?.GroupId??"";string[] ids=group.Length>0?requests.Where(p=>p.Value.GroupId==group).Select(p=>p.Key).ToArray():[id];var errors=new List<Exception>();foreach(string item in ids)try{Restore(item);}catch(Exception ex){errors.Add(ex);}if(errors.Count>0)throw new AggregateException(errors);}
/// <summary>
/// Elapsed is 0 on the first pass, so duty cannot fall then. The loop iterates over a copy and
/// skips ids already removed by an earlier group restore in the same pass.
/// </summary>
void ApplyFanPolicies(){double elapsed=lastPolicy==0?0:Stopwatch.GetElapsedTime(lastPolicy).TotalSeconds;lastPolicy=Stopwatch.GetTimestamp();var sensors=AllHardware().SelectMany(h=>h.Sensors.Where(s=>s.SensorType==SensorType.Temperature).Select(s=>new SensorReading(s.Identifier.ToString(),h.Name,h.HardwareType.ToString(),s.Name,"Temperature",s.Value,false))).ToArray();foreach(var(id,request) in requests.ToArray()){if(!requests.ContainsKey(id))continue;
 // A temperature drop smaller than Hysteresis keeps the previous value: with previous 70 and
 // hysteresis 3, a reading of 68 still uses 70, while 66 is stored. The ramp starts from the last
 // commanded duty, otherwise the control's current value, otherwise 100. With FallSeconds 30, one
 // second elapsed and a fall from 100 toward 40, the duty becomes 98.
 double? sourceTemperature=FanReadings.Temperature(sensors,request.TemperatureSource);if(sourceTemperature is {} measured){double previous=lastTemperature.GetValueOrDefault(id,measured);if(measured<previous&&previous-measured<request.Hysteresis)sourceTemperature=previous;else lastTemperature[id]=measured;}var controlSensor=controls[id];double sourceDuty=FanPolicy.Duty(request,sourceTemperature);double lastChangedDuty=lastDuty.GetValueOrDefault(id,controlSensor.Value??100);double duty=RampDown(sourceDuty,lastChangedDuty,request.FallSeconds,elapsed);
 // On lost RPM the channel is set to 100% before its group is released. Readback is checked
 // against the last applied duty before the next write.
 try{var rpmNow=AllHardware().SelectMany(h=>h.Sensors).FirstOrDefault(s=>s.Identifier.ToString()==id.Replace("/control/","/fan/"))?.Value;if(rpmNow is null or<=0){controlSensor.Control!.SetSoftware(100);RestoreFailedGroup(id);status=controlNotes[id]="转速回读中断，已恢复该联动组的原控制。";continue;}var state=verification[id];if(lastDuty.TryGetValue(id,out double applied))state.Observe(controlSensor.Value,applied);if(state.MustRestore){RestoreFailedGroup(id);status=controlNotes[id]="PWM 回读连续异常，已恢复该联动组的原控制。";continue;}controlSensor.Control!.SetSoftware((float)duty);lastDuty[id]=duty;controlNotes[id]=state.Verified?"PWM 已连续回读 · 请结合实际 RPM 判断响应":"正在核对 PWM 回读";
  // Status is shared, so the last channel processed sets it. An exception thrown by
  // RestoreFailedGroup leaves this method and ends the main loop.
  if(sourceTemperature is null)status="CPU 温度暂不可读，已采用 100% 应急输出";else if(sourceTemperature>=80)status="CPU 温度达到 80°C，已采用 100% 应急输出";else status="风扇控制运行中 · 升温立即提速，降速平滑过渡";}catch(Exception ex){RestoreFailedGroup(id);status=controlNotes[id]="此通道及关联风扇已恢复原控制："+ex.Message;}}}
/// <summary>
/// Restore is a no-op for channels this worker never took over, so their firmware control is left
/// untouched.
/// </summary>
/// <summary>
/// Rises are taken at once; a fall moves 60/FallSeconds percent per second of elapsed time, so a
/// full 100 to 40 ramp takes FallSeconds whatever the loop's delay.
/// </summary>
internal static double RampDown(double target,double last,double fallSeconds,double elapsedSeconds)=>target>=last?target:Math.Max(target,last-60d/fallSeconds*elapsedSeconds);
/// <summary>
/// RestoreAll attempts every channel before throwing the collected errors, and it completes
/// synchronously. Snapshot turns non-finite values into null.
/// </summary>
void Restore(string id){if(requests.ContainsKey(id)){controls[id]!.Control!.SetDefault();requests.Remove(id);lastDuty.Remove(id);lastTemperature.Remove(id);verification.Remove(id);controlNotes[id]="已恢复原控制";}}Task RestoreAll(){var errors=new List<Exception>();foreach(var id in requests.Keys.ToArray())try{Restore(id);}catch(Exception ex){errors.Add(ex);}if(errors.Count>0)throw new AggregateException(errors);return Task.CompletedTask;}HardwareSnapshot Snapshot(){var sensors=AllHardware().SelectMany(h=>h.Sensors.Select(s=>new SensorReading(s.Identifier.ToString(),h.Name,h.HardwareType.ToString(),s.Name,s.SensorType.ToString(),s.Value is {} v&&float.IsFinite(v)?v:null,h.HardwareType==HardwareType.SuperIO&&s.Control!=null))).ToList();
 // A fan is reported as confirmed only when it has verification state and a last duty, and
 // Confirms accepts the current readback.
 return new(){Time=DateTimeOffset.Now,SampleMilliseconds=sampleMilliseconds,Reply=reply,Sensors=sensors,Status=status,OtherFanService=AsusRunning,CanSetFans=SupportedBoard,Fans=controls.Select(p=>new FanState(p.Key,p.Value!.Name,sensors.FirstOrDefault(s=>s.Id==p.Key.Replace("/control/","/fan/"))?.Value,p.Value.Value,requests.TryGetValue(p.Key,out var r)?r.Mode:"default",lastDuty.TryGetValue(p.Key,out var d)?(float)d:null,verification.TryGetValue(p.Key,out var v)&&lastDuty.TryGetValue(p.Key,out var applied)&&v.Confirms(p.Value.Value,applied),verification.GetValueOrDefault(p.Key)?.BaselineRpm,controlNotes.GetValueOrDefault(p.Key),requests.GetValueOrDefault(p.Key))).ToList()};}
 /// <summary>
 /// All errors are swallowed so that logging can never end the worker.
 /// </summary>
 static void Log(string message){try{Directory.CreateDirectory(Program.DataDir);RollingLog.Write("monitor",message);}catch{}}
/// <summary>
/// Reports whether any process with this service name exists, and disposes every Process object it
/// fetched.
/// </summary>
static bool AsusRunning{get{var processes=Process.GetProcessesByName("AsusFanControlService");try{return processes.Length>0;}finally{foreach(var process in processes)process.Dispose();}}}}
