// Stand-in for the OpenRGB server that BrimeMex bundles (OpenRGB 1.0, not rebuilt here). It listens
// on 127.0.0.1 only and speaks the OpenRGB SDK protocol (version 3) as BrimeMex's RgbClient does:
// 40 protocol version, 50 client name, 0 controller count, 1 controller data, 1000 resize zone,
// 1050 update LEDs, 1101 update mode, and the device-list-changed push 100 (Rescan). It holds, in
// memory, the ASUS TUF GAMING B760M-PLUS WIFI II board (USB VID_0B05&PID_19AF, Direct/Off/Static/
// Breathing modes, three empty addressable headers) and two ENE DRAM sticks, so a resize, a colour
// or a mode change shows in the next read.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace OpenRgbServer;

public sealed class Mode(string name, uint flags, uint speedMin = 0, uint speedMax = 0, uint speed = 0, int modeColors = 0)
{
    public string Name { get; } = name;
    public uint Flags { get; } = flags;
    public uint SpeedMin { get; } = speedMin;
    public uint SpeedMax { get; } = speedMax;
    public uint Speed { get; set; } = speed;
    public uint BrightnessMax { get; set; } = 100;
    public uint Brightness { get; set; } = 100;
    public uint ColorMode { get; set; } = modeColors > 0 ? 2u : flags & 32;
    public uint[] Colors { get; set; } = new uint[modeColors];
}

public sealed class Zone(string name, uint minimum, uint maximum, uint count)
{
    public string Name { get; } = name;
    public uint Minimum { get; } = minimum;
    public uint Maximum { get; } = maximum;
    public uint Count { get; set; } = count;
}

public sealed class Device(uint type, string name, string vendor, string location, List<Mode> modes, List<Zone> zones)
{
    public uint Type { get; } = type;
    public string Name { get; } = name;
    public string Vendor { get; } = vendor;
    public string Location { get; } = location;
    public List<Mode> Modes { get; } = modes;
    public List<Zone> Zones { get; } = zones;
    public uint ActiveMode { get; set; }
    public uint[] Colors { get; set; } = new uint[zones.Sum(z => (int)z.Count)];
}

public sealed class Server : IAsyncDisposable
{
    public const uint ProtocolVersion = 3;
    private readonly TcpListener listener;
    private readonly CancellationTokenSource stop = new();
    private readonly List<NetworkStream> clients = [];
    private readonly Task accepting;
    private readonly object state = new();

    public int Port { get; }
    public List<Device> Devices { get; } = DefaultDevices();
    /// <summary>Names sent with command 50, in order.</summary>
    public List<string> ClientNames { get; } = [];

    public Server(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        accepting = Task.Run(AcceptAsync);
    }

    public static List<Device> DefaultDevices()
    {
        static Zone Header(int n) => new("Addressable RGB Header " + n, 0, 120, 0);
        static List<Mode> DramModes() => [new("Direct", 32), new("Static", 32 | 4), new("Breathing", 1 | 32 | 4, 0, 4, 2)];
        return
        [
            new(0, "ASUS TUF GAMING B760M-PLUS WIFI II", "ASUS", @"HID: \\?\HID#VID_0B05&PID_19AF&MI_02#7&1c5d2a0&0&0000",
                [new("Direct", 32), new("Off", 0), new("Static", 4, modeColors: 1), new("Breathing", 1 | 4, 0, 4, 2, 1)],
                [Header(1), Header(2), Header(3)]),
            new(1, "ENE DRAM", "ENE", "I2C: PIIX4 SMBus, address 0x70", DramModes(), [new("DRAM", 8, 8, 8)]),
            new(1, "ENE DRAM", "ENE", "I2C: PIIX4 SMBus, address 0x71", DramModes(), [new("DRAM", 8, 8, 8)]),
        ];
    }

    /// <summary>Tells every client that the device list changed (packet 100), as OpenRGB does after a rescan.</summary>
    public async Task RescanAsync()
    {
        NetworkStream[] targets;
        lock (state) targets = [.. clients];
        foreach (var client in targets) await WriteAsync(client, 0, 100, []);
    }

    private async Task AcceptAsync()
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient tcp;
            try { tcp = await listener.AcceptTcpClientAsync(stop.Token); }
            catch (Exception) { return; }
            _ = Task.Run(() => ServeAsync(tcp));
        }
    }

    private async Task ServeAsync(TcpClient tcp)
    {
        using (tcp)
        {
            var stream = tcp.GetStream();
            lock (state) clients.Add(stream);
            try
            {
                var header = new byte[16];
                while (!stop.IsCancellationRequested)
                {
                    await stream.ReadExactlyAsync(header, stop.Token);
                    if (!header.AsSpan(0, 4).SequenceEqual("ORGB"u8)) return;
                    uint device = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                    uint command = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
                    uint length = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12));
                    if (length > 1 << 20) return;
                    var payload = new byte[length];
                    await stream.ReadExactlyAsync(payload, stop.Token);
                    byte[]? reply = Handle(device, command, payload);
                    if (reply is not null) await WriteAsync(stream, device, command, reply);
                }
            }
            catch (Exception) { }
            finally { lock (state) clients.Remove(stream); }
        }
    }

    private static async Task WriteAsync(NetworkStream stream, uint device, uint command, byte[] payload)
    {
        var packet = new byte[16 + payload.Length];
        "ORGB"u8.CopyTo(packet);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), device);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), command);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), (uint)payload.Length);
        payload.CopyTo(packet, 16);
        try { lock (stream) stream.Write(packet); } catch (Exception) { }
        await Task.CompletedTask;
    }

    /// <summary>Applies one request to the devices; returns the reply payload, or null for commands without a reply.</summary>
    private byte[]? Handle(uint id, uint command, byte[] payload)
    {
        lock (state)
        {
            switch (command)
            {
                case 40: return U32(Math.Min(ProtocolVersion, payload.Length >= 4 ? BinaryPrimitives.ReadUInt32LittleEndian(payload) : 0));
                case 50: ClientNames.Add(Encoding.UTF8.GetString(payload).TrimEnd('\0')); return null;
                case 0: return U32((uint)Devices.Count);
            }
            if (id >= Devices.Count) return command == 1 ? [] : null;
            var device = Devices[(int)id];
            switch (command)
            {
                // The request's payload, in which the client states its protocol version, is not
                // read here: the reply always has the version-3 layout. The OpenRGB server instead
                // builds the block for the version the client asks for.
                case 1: return Describe(device);
                case 1000: Resize(device, BinaryPrimitives.ReadUInt32LittleEndian(payload), BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(4))); return null;
                case 1050: UpdateLeds(device, payload); return null;
                case 1101: UpdateMode(device, payload); return null;
                // Any other command is read and dropped without effect, including 1051 (update
                // zone LEDs) and 1052 (update single LED). The OpenRGB server applies both of
                // those to the device.
                default: return null;
            }
        }
    }

    private static void Resize(Device device, uint zoneIndex, uint count)
    {
        if (zoneIndex >= device.Zones.Count) return;
        var zone = device.Zones[(int)zoneIndex];
        if (count < zone.Minimum || count > zone.Maximum) return;
        int start = device.Zones.Take((int)zoneIndex).Sum(z => (int)z.Count);
        var colors = device.Colors.ToList();
        colors.RemoveRange(start, (int)zone.Count);
        colors.InsertRange(start, new uint[count]);
        zone.Count = count;
        device.Colors = [.. colors];
    }

    private static void UpdateLeds(Device device, byte[] payload)
    {
        int count = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(4));
        if (count != device.Colors.Length || payload.Length < 6 + count * 4) return;
        for (int i = 0; i < count; i++) device.Colors[i] = BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(6 + i * 4)) & 0x00FFFFFF;
    }

    /// <summary>Reads back the mode fields the client may change (speed, brightness, colour mode, mode colours) and makes the mode active.</summary>
    private static void UpdateMode(Device device, byte[] payload)
    {
        int index = (int)BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(4));
        if (index < 0 || index >= device.Modes.Count) return;
        var mode = device.Modes[index];
        int at = 8;
        at += 2 + BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(at)) + 8;
        uint Field(int offset) => BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(at + offset));
        mode.Speed = Field(24);
        mode.Brightness = Field(28);
        mode.ColorMode = Field(36);
        int colors = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(at + 40));
        mode.Colors = Enumerable.Range(0, colors).Select(i => Field(42 + i * 4)).ToArray();
        device.ActiveMode = (uint)index;
        // Switching to Off or Static here also rewrites the per-LED colours that the next data
        // request returns. In the OpenRGB server, a mode update leaves the LED colour list as it
        // was.
        if (mode.Name == "Off") Array.Fill(device.Colors, 0u);
        else if (mode.Name == "Static" && mode.Colors.Length == 1) Array.Fill(device.Colors, mode.Colors[0] & 0x00FFFFFF);
    }

    /// <summary>The controller data block of protocol version 3.</summary>
    private static byte[] Describe(Device device)
    {
        using var body = new MemoryStream();
        using var w = new BinaryWriter(body, Encoding.UTF8);
        void Text(string value) { var bytes = Encoding.UTF8.GetBytes(value + "\0"); w.Write((ushort)bytes.Length); w.Write(bytes); }
        w.Write(0u);
        w.Write(device.Type);
        Text(device.Name); Text(device.Vendor); Text(device.Name + " (stand-in)"); Text("1.0"); Text(""); Text(device.Location);
        w.Write((ushort)device.Modes.Count);
        w.Write(device.ActiveMode);
        for (int i = 0; i < device.Modes.Count; i++)
        {
            var mode = device.Modes[i];
            Text(mode.Name);
            w.Write((uint)i);
            w.Write(mode.Flags);
            foreach (uint value in new[] { mode.SpeedMin, mode.SpeedMax, 0u, mode.BrightnessMax, (uint)mode.Colors.Length, (uint)mode.Colors.Length, mode.Speed, mode.Brightness, 0u, mode.ColorMode }) w.Write(value);
            w.Write((ushort)mode.Colors.Length);
            foreach (uint color in mode.Colors) w.Write(color);
        }
        w.Write((ushort)device.Zones.Count);
        foreach (var zone in device.Zones)
        {
            Text(zone.Name);
            w.Write(1u);
            w.Write(zone.Minimum); w.Write(zone.Maximum); w.Write(zone.Count);
            w.Write((ushort)0);
        }
        w.Write((ushort)device.Colors.Length);
        for (int i = 0; i < device.Colors.Length; i++) { Text("LED " + (i + 1)); w.Write((uint)i); }
        w.Write((ushort)device.Colors.Length);
        foreach (uint color in device.Colors) w.Write(color);
        w.Flush();
        var bytes = body.ToArray();
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, (uint)bytes.Length);
        return bytes;
    }

    private static byte[] U32(uint value) { var bytes = new byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(bytes, value); return bytes; }

    public async ValueTask DisposeAsync()
    {
        stop.Cancel();
        listener.Stop();
        lock (state) foreach (var client in clients) client.Dispose();
        try { await accepting; } catch (Exception) { }
    }
}

public static class Program
{
    /// <summary>Runs the stand-in until Ctrl+C: "--server-port N" (default 6742); OpenRGB's other switches are accepted and ignored.</summary>
    public static async Task Main(string[] args)
    {
        int at = Array.IndexOf(args, "--server-port");
        int port = at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1], System.Globalization.CultureInfo.InvariantCulture) : 6742;
        await using var server = new Server(port);
        Console.WriteLine($"OpenRGB stand-in on 127.0.0.1:{server.Port}");
        var done = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.TrySetResult(); };
        await done.Task;
    }
}
