/*
 * Stops sync and monitoring before the system sleeps, and after waking reconnects, restores the
 * lighting session and runs the "resume" rules. Sends the current draft, or an all-off command, to
 * lighting devices one at a time, recording which devices failed so a later call with onlyDevices
 * retries just those. The full apply and its retries share failedDevices, failedColors,
 * failedSnapshot and failedOff. Also returns the user from account sign-in to the community page,
 * and declares native point, rectangle and monitor structs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace BrimeMex;

public partial class MainWindow : Window {
	private async void HandlePowerModeChange(PowerModeChangedEventArgs e){
		if(closing || stopping) return;
		try{
			if(e.Mode==PowerModes.Suspend){
				suspended=true;
				// The task is kept so that a Resume arriving before cleanup finishes can still
				// await it.
				suspendTask=Task.WhenAll(StopSync(), monitorView?.SuspendAsync() ?? Task.CompletedTask);
				await suspendTask;
				syncIssue="休眠前已暂停同步 · 唤醒后按恢复设置继续";
			}
			else if(e.Mode==PowerModes.Resume){
				if(suspendTask!=null){
					// A failed suspend cleanup is only logged, so resume still goes on.
					try{ await suspendTask; }
					catch(Exception ex){ Backend.Log("休眠前监控清理未完成："+ex.Message); }
				}
				suspendTask=null;
				suspended=false;
				// MinValue puts the next health check at the earliest possible time.
				nextHealthCheck=DateTimeOffset.MinValue;
				monitorView?.ResumeMonitoring();
				RefreshRuntimeMode();
				await WatchConnections();
				// Restores the session only when connected and no other work or sync is running.
				if(client!=null && !busy && !SyncRunning)
					await RunBusy(() => RestoreLightingSession(true));
				await RunRules("resume");
			}
		}
		catch(Exception ex){
			Backend.Log("电源状态恢复："+ex);
			SetStatus("电源状态变化后需要重新检查连接："+ex.Message, true);
		}
	}

	private async Task ApplyLighting(bool allOff, Dictionary<string, uint> exact = null, HashSet<string> onlyDevices = null){
		await StopSync();
		// Invalid colours block only a normal apply; all-off and exact colours skip this check.
		if(!allOff && exact==null && invalid)
			throw new IOException("请先修正颜色值。");
		// A retry reuses the snapshot of the last full apply, so retried devices get the same
		// colours.
		var snapshot = onlyDevices!=null && failedSnapshot is not null ? failedSnapshot.Copy() : CaptureDraft();
		var captured = snapshot.Colors.Copy();
		// Keeps devices of type at most 1 or type 4. With exact set, drops devices that have no
		// target key in exact.
		var targets = devices
			.Where(d => d.Type<=1 || d.Type==4)
			.Where(d => onlyDevices==null || onlyDevices.Contains(d.Identity))
			.Select(d => TargetsFor(d, exact, allOff))
			.Where(p => p.Targets.Length>0 && (exact==null || p.Targets.Any(t => exact.ContainsKey(t.Key))))
			.ToArray();
		var colors = targets
			.SelectMany(p => p.Targets)
			.ToDictionary(t => t.Key, t => ProjectedColor(t, exact, allOff, captured));
		if(!preview && client==null)
			throw new IOException("灯控未连接，指令尚未执行。");
		if(!preview){
			// A conflict pauses retries and disconnects before anything is sent.
			try{ backend.AssertExclusive(); }
			catch(LightingConflictException){
				lightRetry.Pause();
				await Disconnect();
				throw;
			}
		}
		// Skipped after a complete off, so a second off keeps the earlier restore point.
		if(allOff && !offPreview){
			restoreColors=new Dictionary<string, uint>(lastSent);
			restoreDraft=lastAppliedDraft?.Copy();
		}
		applyCancellation?.Dispose();
		applyCancellation=new CancellationTokenSource();
		var token=applyCancellation.Token;
		var errors=new List<string>();
		var sent=0;
		// A full apply resets failure tracking. A retry clears only the retried devices, which are
		// added back if they fail again.
		if(onlyDevices==null){
			failedDevices.Clear();
			failedColors=new Dictionary<string, uint>(colors);
			failedSnapshot=snapshot.Copy();
			failedOff=allOff;
		}
		else{
			foreach(var target in targets)
				failedDevices.Remove(target.Device.Identity);
		}
		foreach(var (d, lights) in targets){
			token.ThrowIfCancellationRequested();
			try{
				// Exclusivity is checked again before each device, not only once.
				if(!preview) backend.AssertExclusive();
				if(preview){
					await Task.Delay(110, token);
				}
				else if(allOff){
					await client.TurnOffAsync(d, token);
				}
				else if(d.SupportsBoardBroadcast && lights.Any(t => t.Zone<0)){
					var board=lights.FirstOrDefault(t => t.Zone<0);
					await client.BroadcastBoardAsync(d, allOff, allOff ? 0u : Calibrate(d, colors[board.Key]), token);
				}
				else{
					var zones=lights.Where(t => t.Zone>=0).ToDictionary(t => t.Zone, t => Calibrate(d, colors[t.Key]));
					// A device with no zone targets is skipped and not counted in sent.
					if(zones.Count==0) continue;
					await client.ApplyAsync(d, zones, token);
				}
				if(!allOff){
					foreach(var t in lights)
						lastSent[t.Key]=colors[t.Key];
				}
				sent++;
				SetDeviceResult(d, preview ? "预览完成" : (allOff ? "关灯" : "配色")+"已发送", false, false);
				SetStatus((preview ? "预览" : "正在发送")+$" {sent} / {targets.Length} · 可以继续编辑下一份草稿", false);
			}
			catch(OperationCanceledException){
				dirty=true;
				throw;
			}
			catch(LightingConflictException){
				dirty=true;
				lightRetry.Pause();
				await Disconnect();
				throw;
			}
			catch(Exception ex){
				errors.Add(DeviceName(d)+"："+ex.Message);
				failedDevices.Add(d.Identity);
				SetDeviceResult(d, "发送失败", true, allOff);
			}
		}
		// False if the draft was edited while sending.
		var current=snapshot.Matches(CaptureDraft());
		if(!allOff && sent>0){
			lastAppliedDraft=captured;
			deliveredSnapshot=snapshot;
		}
		// Example: 3 targets and 1 failure give failedDevices.Count 1, so dirty is true.
		dirty=failedDevices.Count>0 || sent==0 || !current;
		offPreview=allOff && failedDevices.Count==0 && current;
		if(sent>0){
			delivery=new DeliveryRecord{
				Time=DateTimeOffset.Now,
				Off=allOff,
				Summary=(allOff ? "关闭" : SceneCatalog.Get(captured.Scene).Name+" · "+captured.Brightness+"%")
					+$" · {sent}/{targets.Length} 个设备"+(errors.Count>0 ? "，部分失败" : ""),
				Colors=new Dictionary<string, uint>(colors)
			};
			if(!preview) prefs.LastDelivery=delivery;
		}
		if(sent>0 && errors.Count==0 && failedDevices.Count==0){
			// A retry remembers the retried colours stored in failedColors, limited to selected
			// keys.
			RememberStatic(allOff, snapshot, onlyDevices==null
				? colors
				: snapshot.Selection
					.Where(p => p.Value && failedColors.ContainsKey(p.Key))
					.ToDictionary(p => p.Key, p => failedColors[p.Key]));
		}
		sessionConfirmed=sent>0 && failedDevices.Count==0;
		syncIssue=null;
		RenderEditor(true);
		SavePreferences();
		var message=preview
			? "界面演示 · 未发送硬件指令"
			: $"已向 {sent} 个设备发送{(allOff ? "关灯" : "配色")}指令；实物请以观察为准";
		SetStatus(message+(!current ? " · 仍有新的编辑未应用" : "")+(errors.Count>0 ? "\n"+string.Join("\n", errors) : ""), errors.Count>0);
	}

	private async Task CompleteAccountReturn(){
		// The purpose is used once. With no purpose, or after leaving the account page, only the
		// identity is refreshed.
		var purpose=accountReturnPurpose;
		accountReturnPurpose=null;
		UpdateAccountHeading();
		if(purpose==null || page!="account"){
			await RefreshCommunityIdentity();
			return;
		}
		if(purpose=="mine"){
			communityMine=true;
			communityCategory="";
			communityPage=1;
			communityPostId=null;
		}
		SelectPage("community");
		if(!await RefreshCommunityIdentity() || page!="community" || accountUser==null) return;
		// "mine" starts at the top; other purposes go back to the saved offset.
		communityScroll?.ScrollToVerticalOffset(purpose=="mine" ? 0d : accountReturnOffset);
		if(purpose=="reply"){
			var input=communityReplyInput;
			if(input is not null && !accountUser.CommunityBlocked && !accountUser.CommunityMuted){
				input.Focus();
				input.CaretIndex=input.Text.Length;
				input.BringIntoView();
			}
		}
		// A blocked or muted account gets this notice instead of the usual one.
		if((purpose=="publish" || purpose=="reply") && (accountUser.CommunityBlocked || accountUser.CommunityMuted)){
			if(communityNotice is not null)
				communityNotice.Text="已登录，当前账号的社区发言权限受限。";
			return;
		}
		if(communityNotice is not null){
			communityNotice.Text=purpose switch{
				"publish" => "已登录，可以继续发帖。",
				"reply" => "已登录，评论草稿已保留，请确认后提交。",
				"report" => "已登录，可以继续举报内容。",
				"mine" => "已登录，正在查看你的发布。",
				_ => "已登录，已返回社区。"
			};
		}
	}

	/// <summary>
	/// Field order matches the Win32 MINMAXINFO structure.
	/// </summary>
	private struct MinMaxData {
		public NativePoint Reserved;
		public NativePoint MaxSize;
		public NativePoint MaxPosition;
		public NativePoint MinTrackSize;
		public NativePoint MaxTrackSize;
	}

	/// <summary>
	/// Field order matches the Win32 MONITORINFO structure.
	/// </summary>
	private struct MonitorData {
		public int Size;
		public NativeRect Monitor;
		public NativeRect Work;
		public uint Flags;
	}

	private struct NativePoint {
		public int X;
		public int Y;
	}

	private struct NativeRect {
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
}
