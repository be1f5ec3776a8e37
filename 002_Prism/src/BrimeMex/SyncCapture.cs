using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace BrimeMex;

/// <summary>
/// The capture the audio and screen effects start with their sync session and end with it: the
/// level of what the speakers play through WASAPI loopback, or the average colour of the primary
/// screen sampled four times a second.
/// </summary>
internal sealed class SyncCapture : ISyncCapture, IDisposable
{
    private WasapiRecorder? audio;
    private Timer? screen;
    private double level;
    private long heard;
    private uint color;

    /// <summary>
    /// Loopback delivers no buffers while nothing plays, so a level older than a fifth of a second
    /// reads as silence.
    /// </summary>
    public double Level => Environment.TickCount64 - Interlocked.Read(ref heard) > 200 ? 0 : Volatile.Read(ref level);
    public uint Color => Volatile.Read(ref color);

    /// <summary>Starts the capture an effect needs; other effects need none.</summary>
    internal static SyncCapture? Start(string effect)
    {
        if (effect is not ("audio" or "screen")) return null;
        var capture = new SyncCapture();
        if (effect == "screen")
        {
            capture.screen = new Timer(_ => capture.SampleScreen(), null, 0, 250);
            return capture;
        }
        capture.audio = new WasapiRecorderBuilder().WithLoopbackCapture().Build();
        capture.audio.DataAvailable += (buffer, flags, _, _) => capture.Heard(flags.HasFlag(AudioClientBufferFlags.Silent) ? default : buffer);
        capture.audio.StartRecording();
        return capture;
    }

    /// <summary>The shared-mode mix format is 32-bit float; each buffer's peak decays away within about a tenth of a second.</summary>
    private void Heard(ReadOnlySpan<byte> buffer)
    {
        float peak = 0;
        foreach (float sample in MemoryMarshal.Cast<byte, float>(buffer)) peak = Math.Max(peak, Math.Abs(sample));
        Volatile.Write(ref level, Math.Max(peak, Level * .9));
        Interlocked.Exchange(ref heard, Environment.TickCount64);
    }

    /// <summary>Averages every eighth pixel of every eighth row; a screen that cannot be read (the lock screen) keeps the last colour.</summary>
    private void SampleScreen()
    {
        try
        {
            var bounds = System.Windows.Forms.Screen.PrimaryScreen!.Bounds;
            using var shot = new System.Drawing.Bitmap(bounds.Width, bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            using (var graphics = System.Drawing.Graphics.FromImage(shot)) graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
            var data = shot.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bounds.Size), System.Drawing.Imaging.ImageLockMode.ReadOnly, shot.PixelFormat);
            long red = 0, green = 0, blue = 0, count = 0;
            try
            {
                for (int y = 0; y < data.Height; y += 8)
                    for (int x = 0; x < data.Width; x += 8)
                    {
                        int pixel = Marshal.ReadInt32(data.Scan0, y * data.Stride + x * 4);
                        red += (pixel >> 16) & 255; green += (pixel >> 8) & 255; blue += pixel & 255; count++;
                    }
            }
            finally { shot.UnlockBits(data); }
            Volatile.Write(ref color, (uint)(red / count << 16 | green / count << 8 | blue / count));
        }
        catch (Win32Exception) { }
    }

    public void Dispose()
    {
        screen?.Dispose();
        audio?.StopRecording();
        audio?.Dispose();
    }
}
