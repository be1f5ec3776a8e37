/*
 * Takes exclusive control of lighting by disabling and stopping a lighting service. Before
 * changing anything, it writes the service's original startup type and run state through the
 * store, so a later session can undo it. The backup's Committed flag separates an unfinished
 * takeover, which is rolled back on the next acquire or at session end, from a confirmed one,
 * which is kept across sessions. Callers acquire, call Commit once the connection is confirmed,
 * check AssertExclusive before operating, and release with EndSessionAsync or RestoreAsync.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace BrimeMex;

internal sealed record LightingServiceState(int StartType, bool DelayedAutoStart, bool Running);
/// <summary>
/// Committed false means the takeover may not have finished and must be rolled back. True means the
/// disabled state is intended and kept.
/// </summary>
internal sealed record LightingServiceBackup(LightingServiceState Original, bool Committed = false);

internal sealed class LightingConflictException(string message) : IOException(message);

/// <summary>独立灯控接管只能停用具名华硕服务，且每步记录状态以便崩溃后恢复。</summary>
internal sealed class LightingOwnership(ILightingService service, ILightingBackupStore store, Action<string> log)
{
    internal bool Acquired { get; private set; }
    internal bool HasBackup => store.Read() is not null;
    internal bool CanRestore => service.Inspect() is not null && HasBackup;
    internal bool NeedsRollback => store.Read() is { Committed: false };

    internal async Task AcquireAsync()
    {
        if (Acquired)
        {
            AssertExclusive();
            return;
        }

        var backup = store.Read();
        // A leftover uncommitted backup is restored first, so the new backup records the genuine
        // original state rather than a half-changed one.
        if (backup is { Committed: false })
        {
            await RestoreAsync();
            backup = null;
        }

        var live = service.Inspect();
        // With no service present there is nothing to take over, and no backup is written.
        if (live is null)
        {
            Acquired = true;
            return;
        }

        // A committed backup means the service should still be at start type 4 and stopped. Any
        // other state means something else changed it, so acquisition stops instead of overwriting
        // it.
        if (backup is { Committed: true })
        {
            if (live.StartType != 4 || live.Running)
            {
                throw new LightingConflictException("华硕灯效服务的状态已被外部更改。已暂停接管；可在诊断中心恢复原灯效服务配置后重新连接。");
            }
            Acquired = true;
            log("沿用独立灯控设置；华硕灯效服务保持禁用。");
            return;
        }

        // Writing the backup before the first change means a crash part way through still leaves a
        // record to restore.
        store.Write(new LightingServiceBackup(live));
        try
        {
            await service.SetStartupAsync(4, false);
            await service.StopAsync();
            AssertExclusive();
            Acquired = true;
            log("已阻止 LightingService 自动接管；原启动方式与运行状态已备份。");
        }
        catch (Exception failure)
        {
            // On failure the original state is restored. If that also fails, both exceptions are
            // raised together and the backup stays for a retry.
            try { await RestoreAsync(); }
            catch (Exception rollback) { throw new AggregateException("接管失败，原服务设置尚未完全恢复；请在诊断中心重试恢复原灯效服务配置。", failure, rollback); }
            throw;
        }
    }

    internal void AssertExclusive()
    {
        var live = service.Inspect();
        if (live is not null && (live.StartType != 4 || live.Running))
        {
            throw new LightingConflictException("检测到其他程序更改或启动华硕灯效服务，已暂停灯光操作，避免反复抢占。");
        }
    }

    internal void Commit()
    {
        if (!Acquired)
        {
            throw new InvalidOperationException("尚未取得灯控连接。");
        }
        AssertExclusive();
        var backup = store.Read();
        // Only the first commit rewrites the backup. When there is no backup, because no service
        // was found, nothing is stored.
        if (backup is { Committed: false })
        {
            store.Write(backup with { Committed = true });
        }
        log("PRISM 灯控连接已确认。");
    }

    internal async Task EndSessionAsync()
    {
        // Committed backups survive the end of a session, so the service stays disabled for the
        // next one.
        if (NeedsRollback)
        {
            await RestoreAsync();
        }
        Acquired = false;
    }

    internal async Task RestoreAsync()
    {
        var backup = store.Read();
        if (backup is null)
        {
            Acquired = false;
            return;
        }
        if (service.Inspect() is not null)
        {
            await service.SetStartupAsync(backup.Original.StartType, backup.Original.DelayedAutoStart);
            if (backup.Original.Running)
            {
                await service.StartAsync();
            }
            else
            {
                await service.StopAsync();
            }

            var restored = service.Inspect();
            // The delayed-start flag is compared only when the restored start type is 2. Any
            // mismatch throws before Delete, which keeps the backup for another attempt.
            if (restored is null
                || restored.StartType != backup.Original.StartType
                || (restored.StartType == 2 && restored.DelayedAutoStart != backup.Original.DelayedAutoStart)
                || restored.Running != backup.Original.Running)
            {
                throw new IOException("华硕灯效服务状态尚未恢复，备份仍保留，可再次恢复。");
            }
        }
        // Also reached when the service no longer exists, so a leftover backup is discarded.
        store.Delete();
        Acquired = false;
        log("已恢复华硕灯效服务原启动方式与运行状态。");
    }
}
