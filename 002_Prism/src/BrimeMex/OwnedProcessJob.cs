/*
 * Starts child processes inside a Windows job object whose kill-on-close limit ends every process
 * still assigned to it once the job handle closes. The constructor creates the job and applies the
 * limit, Start launches a process and attaches it to that job, and Dispose closes the handle,
 * which triggers the limit. A process that cannot be attached is killed before Start throws, so
 * Start never returns a process that is outside the job.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32.SafeHandles;

namespace BrimeMex;

internal sealed class OwnedProcessJob : IDisposable
{
    private readonly SafeFileHandle job;
    [StructLayout(LayoutKind.Sequential)]
    private struct BasicLimits
    {
        public long ProcessTime, JobTime;
        public uint LimitFlags;
        public nuint MinimumWorkingSet, MaximumWorkingSet;
        public uint ActiveProcesses;
        public nuint Affinity;
        public uint Priority, Scheduling;
    }
    [StructLayout(LayoutKind.Sequential)]
    private struct IoCounters
    {
        public ulong ReadOperations, WriteOperations, OtherOperations, ReadBytes, WriteBytes, OtherBytes;
    }
    /// <summary>
    /// Mirrors the native extended limit information structure; field order and pointer-sized
    /// fields must match because its marshalled size is passed as the length argument.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ExtendedLimits
    {
        public BasicLimits Basic;
        public IoCounters Io;
        public nuint ProcessMemory, JobMemory, PeakProcessMemory, PeakJobMemory;
    }
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateJobObject(nint attributes, string? name);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetInformationJobObject(SafeFileHandle job, int kind, ref ExtendedLimits info, int length);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool AssignProcessToJobObject(SafeFileHandle job, nint process);

    internal OwnedProcessJob()
    {
        job = CreateJobObject(0, null);
        if (job.IsInvalid) throw new Win32Exception();
        var limits = new ExtendedLimits { Basic = new BasicLimits { LimitFlags = 0x2000 } }; // KILL_ON_JOB_CLOSE
        // Information class 9 selects extended limit information, which is why the larger struct
        // is sent even though only the basic flags are set.
        if (!SetInformationJobObject(job, 9, ref limits, Marshal.SizeOf<ExtendedLimits>()))
        {
            // The handle is released here because a throwing constructor leaves no instance for
            // the caller to dispose.
            job.Dispose();
            throw new Win32Exception();
        }
    }

    internal Process Start(ProcessStartInfo info)
    {
        Process process = Process.Start(info) ?? throw new IOException("控制模块启动失败。");
        if (!AssignProcessToJobObject(job, process.Handle))
        {
            // The error code is captured first so the Kill and Dispose calls below cannot
            // overwrite it.
            int error = Marshal.GetLastWin32Error();
            // The process is killed even when disposal fails, and the handle is released even when
            // killing fails.
            try { if (!process.HasExited) process.Kill(); } finally { process.Dispose(); }
            throw new Win32Exception(error, "无法建立控制模块生命周期保护。");
        }
        return process;
    }
    public void Dispose() => job.Dispose();
}
