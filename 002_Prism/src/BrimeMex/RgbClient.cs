/*
 * Controls lighting devices through a local controller over a loopback TCP connection. Each
 * message carries a 16-byte "ORGB" header, and replies are parsed into RgbDevice snapshots. Each
 * public operation except ConnectAsync takes the one-slot gate. Write operations first re-read the
 * target device with command 1 and refuse to act if its Identity or zones differ from the caller's
 * copy. A failed send or receive sets stale and disposes the socket: sends then fail until
 * ConnectAsync runs again, and checked writes fail until ReadDevicesAsync succeeds. BeginSyncAsync
 * returns an RgbSyncSession that blocks the other writes until it is finished, which restores
 * modes and zone sizes.
 */
using System.Buffers.Binary;
using System.Net.Sockets;

namespace BrimeMex;

public sealed class RgbClient : IDisposable
{
    /// <summary>
    /// Serializes every exchange on the shared stream. RequestAsync matches replies by reading
    /// headers in order, so two interleaved requests would consume each other's replies.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);
    private TcpClient? tcp;
    private NetworkStream? stream;
    /// <summary>
    /// Set by a connection failure or by a type 100 message. Write operations refuse to run while
    /// it is set, and only a complete ReadDevicesAsync clears it.
    /// </summary>
    private bool stale;
    /// <summary>
    /// Sent as the payload of version and detail requests; a version reply below this value is
    /// rejected.
    /// </summary>
    private const uint Version = 3;
    /// <summary>
    /// Cap on an incoming payload length (8 MiB), checked before the buffer is allocated, so a
    /// corrupt length field cannot force a huge allocation.
    /// </summary>
    private const int MaxPayload = 8 * 1024 * 1024;
    /// <summary>
    /// While this is set, ApplyAsync, ResizeAsync, BroadcastBoardAsync, ApplyNativeAsync and a
    /// second BeginSyncAsync all throw.
    /// </summary>
    private RgbSyncSession? syncSession;

    /// <summary>
    /// Must complete before other calls, because SendAsync throws while stream is null; it runs
    /// without the gate. The connect, the version exchange and the name message share one 5-second
    /// budget linked to the caller's token.
    /// </summary>
    public async Task ConnectAsync(int port, CancellationToken token = default)
    {
        tcp = new TcpClient { NoDelay = true };
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(TimeSpan.FromSeconds(5));
        await tcp.ConnectAsync(System.Net.IPAddress.Loopback, port, timeout.Token);
        stream = tcp.GetStream();
        // Command 40 carries Version as four little-endian bytes. The reply must be exactly four
        // bytes holding a value at least that high.
        var version = await RequestAsync(0, 40, UInt32(Version), timeout.Token);
        if (version.Length != sizeof(uint) || BinaryPrimitives.ReadUInt32LittleEndian(version) < Version)
            throw new InvalidDataException("控制模块版本过旧，请使用随程序提供的 OpenRGB 1.0。");
        // Command 50 carries the client name as UTF-8 with a trailing NUL, and no reply is
        // awaited.
        await SendAsync(0, 50, System.Text.Encoding.UTF8.GetBytes("BrimeMex\0"), timeout.Token);
    }

    /// <summary>
    /// Repeats the version exchange under the gate with a 3-second limit. A timeout or broken
    /// socket surfaces through RequestAsync, which also disposes the connection.
    /// </summary>
    public async Task CheckConnectionAsync(CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(3));
            var version = await RequestAsync(0, 40, UInt32(Version), timeout.Token);
            if (version.Length != sizeof(uint) || BinaryPrimitives.ReadUInt32LittleEndian(version) < Version)
                throw new IOException("控制连接回复无效。");
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Device ids are the positions 0..count-1 in the controller's list. Each device is fetched
    /// with command 1 and parsed, and the whole list shares one 12-second limit.
    /// </summary>
    public async Task<List<RgbDevice>> ReadDevicesAsync(
        CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        try
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(12));
            // Command 0 with an empty payload answers with the device count as a single uint.
            var countBytes = await RequestAsync(0, 0, [], timeout.Token);
            if (countBytes.Length != sizeof(uint))
                throw new InvalidDataException("设备数量数据格式错误。");
            var count = BinaryPrimitives.ReadUInt32LittleEndian(countBytes);
            // Counts above 128 are treated as corrupt instead of driving up to that many requests.
            if (count > 128)
                throw new InvalidDataException("设备数量超出限制。");
            var result = new List<RgbDevice>();
            for (uint i = 0; i < count; i++)
                result.Add(ParseDevice(i, await RequestAsync(i, 1, UInt32(Version), timeout.Token)));
            // Cleared only after every device has parsed, so a failure partway through leaves
            // writes blocked.
            stale = false;
            return result;
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Paints every listed zone with one colour. A duplicate zone id makes ToDictionary throw
    /// ArgumentException.
    /// </summary>
    public async Task ApplyAsync(RgbDevice expected, IReadOnlyCollection<int> zoneIds, uint color, CancellationToken token = default)
        => await ApplyAsync(expected, zoneIds.ToDictionary(z => z, _ => color), token);

    /// <summary>
    /// Re-reads the device, checks it against expected, switches it to its compatible colour mode
    /// with command 1101, then sends the full colour array with command 1050. The whole operation
    /// has an 8-second limit.
    /// </summary>
    public async Task ApplyAsync(RgbDevice expected, IReadOnlyDictionary<int, uint> zoneColors, CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        try
        {
            if (syncSession is not null)
                throw new IOException("请先停止同步灯效，再应用区域颜色。");
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(8));
            // stale is checked before and after the read, because the read itself can consume a
            // type 100 notice.
            if (stale) throw new IOException("设备列表已改变，请先刷新设备。");
            var current = ParseDevice(expected.Id, await RequestAsync(expected.Id, 1, UInt32(Version), timeout.Token));
            if (stale || current.Identity != expected.Identity || !current.Zones.SequenceEqual(expected.Zones))
                throw new IOException("设备或灯珠数量已改变，请刷新设备后重试。");
            var mode = LightingCompatibility.ColorMode(current)
                ?? throw new NotSupportedException(current.Name + " 未提供兼容的固定配色模式。");
            // An empty map returns after validation, so nothing is sent and the mode is left as it
            // was.
            if (zoneColors.Count == 0) return;
            // Starts from the device's current colours, so LEDs outside the chosen zones are
            // resent with their present values.
            var colors = (uint[])current.Colors.Clone();
            foreach (var (zoneId, color) in zoneColors)
            {
                var zone = current.Zones.FirstOrDefault(z => z.Index == zoneId);
                // The zone must exist, have LEDs and fit inside the array. For example, offset 8
                // with count 12 needs at least 20 colours.
                if (zone is null || zone.Count == 0 || zone.Offset + zone.Count > colors.Length)
                    throw new InvalidDataException("所选灯光区域尚未配置灯珠数量。");
                // Clears the top byte, so only the low 24 bits of the colour are written.
                Array.Fill(colors, color & 0x00FFFFFF, zone.Offset, zone.Count);
            }
            // The mode switch is sent before the colours.
            await SelectColorModeAsync(current, mode, timeout.Token);
            await SendAsync(current.Id, 1050, EncodeColors(colors), timeout.Token);
            // The reply is discarded. The answered request after the two writes means a dropped
            // connection is reported here rather than on a later call.
            await RequestAsync(current.Id, 1, UInt32(Version), timeout.Token);
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Changes one zone's LED count with command 1000, after re-reading the device under an
    /// 8-second limit.
    /// </summary>
    public async Task ResizeAsync(RgbDevice expected, RgbZone expectedZone, int count, CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        try
        {
            if (syncSession is not null)
                throw new IOException("请先停止同步灯效，再修改接口。");
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(8));
            var current = ParseDevice(expected.Id, await RequestAsync(expected.Id, 1, UInt32(Version), timeout.Token));
            var zone = current.Zones.FirstOrDefault(z => z.Index == expectedZone.Index);
            // A zone that no longer exists reads as null and fails this comparison whenever
            // expectedZone is not null, so the range check below never sees null.
            if (stale || current.Identity != expected.Identity || zone != expectedZone)
                throw new IOException("设备已改变，请先刷新。");
            // A zone whose minimum equals its maximum has a fixed size and is refused. Otherwise
            // count must lie in [Minimum, Maximum] and not exceed 4096; for example, min 0 and max
            // 120 accept 0 through 120.
            if (zone.Minimum == zone.Maximum || count < zone.Minimum || count > zone.Maximum || count > 4096)
                throw new ArgumentOutOfRangeException(nameof(count), "灯珠数量超出该接口支持范围。");
            var payload = new byte[8];
            BinaryPrimitives.WriteUInt32LittleEndian(payload, (uint)zone.Index);
            BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(4), (uint)count);
            await SendAsync(current.Id, 1000, payload, timeout.Token);
            await RequestAsync(current.Id, 1, UInt32(Version), timeout.Token);
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Sets a board to its "Off" mode, or to "Static" with one colour. Zones with zero LEDs are
    /// sized to 1 first and set back in finally, and the gate is held until that restore ends.
    /// Errors from the operation and from the restore are combined and thrown only after the gate
    /// is released.
    /// </summary>
    public async Task BroadcastBoardAsync(RgbDevice expected, bool off, uint color = 0, CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        var temporary = new List<RgbZone>();
        Exception? operationError = null;
        try
        {
            if (syncSession is not null)
                throw new IOException("请先停止同步灯效，再设置主板灯光。");
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(12));
            var current = ParseDevice(expected.Id, await RequestAsync(expected.Id, 1, UInt32(Version), timeout.Token));
            if (stale || current.Identity != expected.Identity || !current.Zones.SequenceEqual(expected.Zones))
                throw new IOException("设备或接口配置已改变，请更新状态后重试。");
            if (!current.SupportsBoardBroadcast)
                throw new NotSupportedException("此主板尚未验证整组灯效控制。");
            // The mode is chosen by its exact name; the descriptor is cloned before it is edited.
            var modeIndex = current.Modes.FindIndex(m => m.Name == (off ? "Off" : "Static"));
            var mode = current.Modes[modeIndex];
            var descriptor = (byte[])mode.Descriptor.Clone();
            if (!off)
            {
                // A descriptor ends with a ushort colour count followed by that many uints. A
                // count of 1 in the last six bytes therefore means the final four bytes are the
                // single colour slot, which is overwritten here.
                if (descriptor.Length < 6 || BinaryPrimitives.ReadUInt16LittleEndian(descriptor.AsSpan(descriptor.Length - 6)) != 1)
                    throw new InvalidDataException("主板恒亮模式的颜色结构不匹配。");
                BinaryPrimitives.WriteUInt32LittleEndian(
                    descriptor.AsSpan(descriptor.Length - 4), color & 0x00FFFFFF);
            }
            // Each zone is recorded in temporary before its resize is sent, so finally restores it
            // even if the send or the check fails.
            foreach (var zone in current.Zones.Where(z => z.Count == 0))
            {
                if (zone.Minimum != 0 || zone.Maximum < 1 ||
                    !zone.Name.StartsWith("Addressable RGB Header", StringComparison.Ordinal))
                    throw new InvalidDataException("未识别的主板接口，已停止整组操作。");
                temporary.Add(zone);
                await SendAsync(current.Id, 1000, EncodeZoneSize(zone.Index, 1), timeout.Token);
                var refreshed = ParseDevice(current.Id, await RequestAsync(current.Id, 1, UInt32(Version), timeout.Token));
                // Indexing Zones by zone.Index works because ParseDevice numbers zones by their
                // list position.
                if (refreshed.Identity != expected.Identity || refreshed.Zones[zone.Index].Count != 1)
                    throw new IOException("临时灯效通道配置未生效。");
            }
            // Same layout as ModePacket. For example, a 60-byte descriptor yields a 68-byte
            // payload whose first uint is 68.
            var payload = new byte[8 + descriptor.Length];
            BinaryPrimitives.WriteUInt32LittleEndian(payload, (uint)payload.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(4), (uint)modeIndex);
            descriptor.CopyTo(payload, 8);
            await SendAsync(current.Id, 1101, payload, timeout.Token);
            // The 600 ms pause comes before the re-read, which must show ActiveMode equal to
            // modeIndex.
            await Task.Delay(600, timeout.Token);
            var observed = ParseDevice(current.Id, await RequestAsync(current.Id, 1, UInt32(Version), timeout.Token));
            if (observed.Identity != expected.Identity || observed.ActiveMode != modeIndex)
                throw new IOException("后端未切换到指定模式。");
        }
        catch (Exception exception) { operationError = exception; }
        finally
        {
            try
            {
                // A fresh 10-second source not linked to the caller's token, so the restore still
                // runs after the caller cancels.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                foreach (var zone in temporary)
                {
                    var current = ParseDevice(expected.Id, await RequestAsync(expected.Id, 1, UInt32(Version), timeout.Token));
                    if (current.Identity != expected.Identity)
                        throw new IOException("设备已更换，停止恢复接口配置。");
                    // zone.Count is the size before the change, which is 0 for every temporary
                    // zone.
                    await SendAsync(expected.Id, 1000, EncodeZoneSize(zone.Index, zone.Count), timeout.Token);
                }
                if (temporary.Count > 0)
                {
                    var restored = ParseDevice(expected.Id, await RequestAsync(expected.Id, 1, UInt32(Version), timeout.Token));
                    if (restored.Identity != expected.Identity || !restored.Zones.SequenceEqual(expected.Zones))
                        throw new IOException("接口配置未恢复，请重新检测设备。");
                }
            }
            catch (Exception cleanup)
            {
                // The cleanup failure becomes the outer exception, carrying the operation error
                // (or the cleanup error itself) as its inner exception.
                operationError = new IOException("灯效通道清理未完成，请重新检测。" + cleanup.Message, operationError ?? cleanup);
            }
            finally { gate.Release(); }
        }
        if (operationError is not null) throw operationError;
    }

    /// <summary>
    /// Payload for command 1000: zone index, then LED count, each a little-endian uint. Index 2
    /// with count 1 gives 02 00 00 00 01 00 00 00.
    /// </summary>
    private static byte[] EncodeZoneSize(int index, int count)
    {
        var bytes = new byte[8];
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, (uint)index);
        BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(4), (uint)count);
        return bytes;
    }

    /// <summary>
    /// Sends command 1101 with an edited copy of the mode's descriptor. ParametersOffset points
    /// past the name, a uint and the flags, to a 40-byte block followed by the ushort colour count;
    /// that is why offset + 42 bytes are required.
    /// </summary>
    private Task SelectColorModeAsync(RgbDevice device, RgbMode mode, CancellationToken token)
    {
        var descriptor = (byte[])mode.Descriptor.Clone();
        var offset = mode.ParametersOffset;
        if (offset < sizeof(ushort) || offset + 42 > descriptor.Length)
            throw new InvalidDataException("颜色模式描述不完整。");
        // Sets the last uint of the 40-byte block, at offset + 36, to 1.
        BinaryPrimitives.WriteUInt32LittleEndian(descriptor.AsSpan(offset + 36), 1);
        // When flag bit 0x10 is set, the four bytes at offset + 12 are copied over those at offset
        // + 28.
        if ((mode.Flags & 0x10) != 0)
            descriptor.AsSpan(offset + 12, 4).CopyTo(descriptor.AsSpan(offset + 28, 4));
        // IndexOf finds mode only if it is an element of device.Modes. The send task is returned
        // unawaited, so the caller's await performs it.
        return SendAsync(device.Id, 1101,
            ModePacket(device.Modes.IndexOf(mode), descriptor), token);
    }

    /// <summary>
    /// Boards that support broadcast go through BroadcastBoardAsync with off set. Other devices get
    /// colour 0 written to every zone that has LEDs.
    /// </summary>
    public async Task TurnOffAsync(RgbDevice expected, CancellationToken token = default)
    {
        if (expected.SupportsBoardBroadcast)
        {
            await BroadcastBoardAsync(expected, true, token: token);
            return;
        }
        if (!LightingCompatibility.InScope(expected) || !expected.SupportsStatic ||
            !LightingCompatibility.HasLayout(expected))
            throw new NotSupportedException(expected.Name + " 尚未提供可用的关灯区域，请检查兼容详情。");
        await ApplyAsync(expected, expected.Zones.Where(z => z.Count > 0).Select(z => z.Index).ToArray(), 0, token);
        // Zones without a configured LED count were not written, so the whole device
        // cannot be reported as off.
        if (LightingCompatibility.NeedsLayout(expected))
            throw new IOException("已向已配置区域发送关灯；仍有未配置接口，无法确认整组关灯。请设置接口灯珠数量。");
    }

    /// <summary>
    /// Payload for command 1050: a uint total length, a ushort colour count, then one uint per
    /// colour with its top byte cleared. Three colours give 6 + 12 = 18 bytes, with 18 in the first
    /// field and 3 in the count; the ushort count is why more than 65535 colours are rejected.
    /// </summary>
    public static byte[] EncodeColors(uint[] colors)
    {
        if (colors.Length > 0xFFFF)
            throw new ArgumentOutOfRangeException(nameof(colors));
        var payload = new byte[6 + colors.Length * 4];
        BinaryPrimitives.WriteUInt32LittleEndian(payload, (uint)payload.Length);
        BinaryPrimitives.WriteUInt16LittleEndian(payload.AsSpan(4), (ushort)colors.Length);
        for (var i = 0; i < colors.Length; i++)
            BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(6 + i * 4), colors[i] & 0x00FFFFFF);
        return payload;
    }

    /// <summary>
    /// Four little-endian bytes of value, used as the payload of version and detail requests.
    /// </summary>
    private static byte[] UInt32(uint value)
    {
        var bytes = new byte[sizeof(uint)];
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
        return bytes;
    }

    /// <summary>
    /// Writes the header ("ORGB", device id, command and payload length, each a little-endian
    /// uint), then the payload if it is not empty. A write failure marks the client stale and
    /// disposes the socket before rethrowing, so later calls stop at the null-stream check.
    /// </summary>
    private async Task SendAsync(uint device, uint command, byte[] data, CancellationToken token)
    {
        if (stream is null) throw new IOException("控制模块尚未连接。");
        var header = new byte[16];
        "ORGB"u8.CopyTo(header);
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(4), device);
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), command);
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(12), (uint)data.Length);
        try
        {
            await stream.WriteAsync(header, token);
            if (data.Length > 0) await stream.WriteAsync(data, token);
        }
        catch { stale = true; Dispose(); throw; }
    }

    /// <summary>
    /// Sends one request, then reads whole messages until one matches both the device id and the
    /// command, and returns that payload. Non-matching messages are read in full and dropped so the
    /// stream stays aligned on headers, up to 64 messages. Any failure, cancellation included,
    /// marks the client stale and closes the socket, since a partly read message would leave the
    /// stream out of step.
    /// </summary>
    private async Task<byte[]> RequestAsync(uint device, uint command, byte[] data, CancellationToken token)
    {
        try
        {
            await SendAsync(device, command, data, token);
            // Discard controller notifications while waiting for the specific reply
            // instead of treating unrelated asynchronous events as fatal.
            for (var tries = 0; tries < 64; tries++)
            {
                var header = new byte[16];
                await stream!.ReadExactlyAsync(header, token);
                if (!header.AsSpan(0, 4).SequenceEqual("ORGB"u8))
                    throw new InvalidDataException("控制模块消息头错误。");
                var id = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                var type = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
                var length = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12));
                if (length > MaxPayload) throw new InvalidDataException("控制模块消息过大。");
                // The length was capped at MaxPayload above, so the int cast cannot overflow.
                var payload = new byte[(int)length];
                await stream.ReadExactlyAsync(payload, token);
                // Type 100 announces a device-list change. The current operation can
                // complete, but every subsequent write/read operation must require a refresh.
                if (type == 100) stale = true;
                if (id == device && type == command) return payload;
            }
            throw new IOException("控制模块没有返回预期回复。");
        }
        catch { stale = true; Dispose(); throw; }
    }

    /// <summary>
    /// Parses a command 1 reply. The leading uint must equal the payload size, and reading must end
    /// exactly at the last byte, so any layout difference is rejected rather than misread.
    /// </summary>
    public static RgbDevice ParseDevice(uint id, byte[] payload)
    {
        using var stream = new MemoryStream(payload, false);
        using var reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
        if (reader.ReadUInt32() != payload.Length)
            throw new InvalidDataException("设备数据长度不匹配。");
        var type = reader.ReadUInt32();
        var name = ReadText(reader);
        var vendor = ReadText(reader);
        // The three text fields between vendor and location are read only to advance the stream.
        ReadText(reader); ReadText(reader); ReadText(reader);
        var location = ReadText(reader);
        var modeCount = reader.ReadUInt16();
        var activeMode = reader.ReadUInt32();
        if (modeCount > 512) throw new InvalidDataException("模式数量过多。");
        var modes = new List<RgbMode>();
        for (var i = 0; i < modeCount; i++)
        {
            // Each mode's Descriptor is the raw slice of its record, from its name through its
            // colour list.
            var start = (int)stream.Position;
            var modeName = ReadText(reader);
            reader.ReadUInt32();
            var modeFlags = reader.ReadUInt32();
            // Offset relative to the record start. For example, a name "Static" is 7 bytes plus
            // its 2-byte length, 9 in all; two uints more gives 17.
            var parametersOffset = (int)stream.Position - start;
            Skip(reader, 40);
            // A ushort count then that many uints: the mode's colour list, which ends every
            // descriptor.
            Skip(reader, reader.ReadUInt16() * sizeof(uint));
            modes.Add(new RgbMode(modeName, modeFlags) { Descriptor = payload[start..(int)stream.Position], ParametersOffset = parametersOffset });
        }
        var zoneCount = reader.ReadUInt16();
        // Running LED offset: zones of 8, 0 and 12 LEDs get offsets 0, 8 and 8 and a total of 20.
        var offset = 0;
        if (zoneCount > 512) throw new InvalidDataException("灯光区域数量过多。");
        var zones = new List<RgbZone>();
        for (var i = 0; i < zoneCount; i++)
        {
            var zoneName = ReadText(reader);
            reader.ReadUInt32();
            var minimum = reader.ReadUInt32();
            var maximum = reader.ReadUInt32();
            var ledCount = reader.ReadUInt32();
            if (ledCount > 0xFFFF || minimum > maximum)
                throw new InvalidDataException("灯珠数量无效。");
            // A ushort-prefixed block of that many bytes is skipped.
            Skip(reader, reader.ReadUInt16());
            zones.Add(new RgbZone(i, zoneName, minimum, maximum, (int)ledCount, offset));
            // checked makes an overflowing total throw OverflowException instead of wrapping.
            offset = checked(offset + (int)ledCount);
        }
        var layoutCount = reader.ReadUInt16();
        for (var i = 0; i < layoutCount; i++) { ReadText(reader); reader.ReadUInt32(); }
        var colorCount = reader.ReadUInt16();
        // The total of zone LED counts must equal both the layout entry count and the colour
        // count, so every zone's range lies inside Colors.
        if (colorCount != layoutCount || offset != colorCount)
            throw new InvalidDataException("灯珠布局与颜色数量不一致，已拒绝控制。");
        var colors = new uint[colorCount];
        for (var i = 0; i < colorCount; i++) colors[i] = reader.ReadUInt32();
        // Leftover bytes mean a layout this parser does not know, and are rejected.
        if (stream.Position != stream.Length) throw new InvalidDataException("设备数据版本不匹配。");
        return new RgbDevice
        {
            Id = id,
            Type = type,
            Name = name,
            Vendor = vendor,
            Location = location,
            Modes = modes,
            Zones = zones,
            Colors = colors,
            ActiveMode = activeMode,
        };
    }

    /// <summary>
    /// Reads a ushort byte length that includes a trailing NUL, at most 8192, and returns the text
    /// without the NUL. Length 4 holding 'R', 'A', 'M', 0 gives "RAM"; a length of 0, a short read
    /// or a missing NUL throws.
    /// </summary>
    private static string ReadText(BinaryReader reader)
    {
        var byteLength = reader.ReadUInt16();
        if (byteLength == 0 || byteLength > 8192)
            throw new InvalidDataException("设备名称长度无效。");
        var bytes = reader.ReadBytes(byteLength);
        if (bytes.Length != byteLength || bytes[^1] != 0)
            throw new InvalidDataException("设备名称数据不完整。");
        return System.Text.Encoding.UTF8.GetString(bytes, 0, byteLength - 1);
    }

    /// <summary>
    /// Moves past bytes without reading them. It throws EndOfStreamException when the count is
    /// negative or fewer bytes remain, so the position never passes the end.
    /// </summary>
    private static void Skip(BinaryReader r, int bytes)
    {
        if (bytes < 0 || r.BaseStream.Length - r.BaseStream.Position < bytes)
            throw new EndOfStreamException();
        r.BaseStream.Position += bytes;
    }

    /// <summary>
    /// Nulls both fields after disposing them, so repeated calls do nothing and SendAsync reports
    /// that no connection exists. The gate and syncSession are not touched.
    /// </summary>
    public void Dispose()
    {
        stream?.Dispose();
        tcp?.Dispose();
        stream = null;
        tcp = null;
    }

    /// <summary>
    /// Switches a device to a named hardware mode, optionally with a speed. Devices out of scope
    /// and modes with flag bit 0x200 are refused. The mode goes out with command 1101, and a
    /// re-read 600 ms later must show ActiveMode at that mode's index.
    /// </summary>
    public async Task ApplyNativeAsync(
        RgbDevice expected, NativeModeChoice choice, CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        try
        {
            if (syncSession is not null)
                throw new IOException("请先暂停软件同步。");
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(8));
            var current = ParseDevice(expected.Id, await RequestAsync(expected.Id, 1, UInt32(Version), timeout.Token));
            if (stale || current.Identity != expected.Identity ||
                !current.Zones.SequenceEqual(expected.Zones))
                throw new IOException("设备已改变，请重新连接。");
            // SingleOrDefault throws InvalidOperationException if two modes share the name.
            var mode = current.Modes.SingleOrDefault(m => m.Name == choice.Mode)
                ?? throw new IOException("此设备不支持所选原生灯效。");
            if (!LightingCompatibility.InScope(current) || (mode.Flags & 0x200) != 0)
                throw new IOException("此模式超出控制范围或会自动持久化，暂不写入。");
            var descriptor = (byte[])mode.Descriptor.Clone();
            var offset = mode.ParametersOffset;
            if (offset < sizeof(ushort) || descriptor.Length < offset + 42)
                throw new IOException("原生灯效描述无效。");
            if (choice.Speed is { } speed)
            {
                // The speed range comes from the first two uints of the parameters block, and the
                // speed itself is written at offset + 24; flag bit 1 must be set. With min 0 and
                // max 4, a speed of 2 is written and 5 is refused.
                var min = BinaryPrimitives.ReadUInt32LittleEndian(descriptor.AsSpan(offset));
                var max = BinaryPrimitives.ReadUInt32LittleEndian(descriptor.AsSpan(offset + 4));
                if ((mode.Flags & 1) == 0 || min > max || speed < min || speed > max)
                    throw new IOException("速度不在此控制器支持范围。");
                BinaryPrimitives.WriteUInt32LittleEndian(descriptor.AsSpan(offset + 24), speed);
            }
            await SendAsync(current.Id, 1101, ModePacket(current.Modes.IndexOf(mode), descriptor), timeout.Token);
            await Task.Delay(600, timeout.Token);
            var observed = ParseDevice(current.Id, await RequestAsync(current.Id, 1, UInt32(Version), timeout.Token));
            if (observed.Identity != expected.Identity || observed.ActiveMode != current.Modes.IndexOf(mode))
                throw new IOException("原生模式未得到 SDK 确认。");
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Syncs every listed device as a whole and without per-LED layout.
    /// </summary>
    public async Task<RgbSyncSession> BeginSyncAsync(
        IReadOnlyCollection<RgbDevice> expected, CancellationToken token = default)
        => await BeginSyncAsync(expected, null, false, token);

    /// <summary>
    /// Validates each device, resolves zone scopes (-1 means the whole device), widens broadcast
    /// boards' zones to their Maximum, selects each device's direct mode and builds the frame
    /// batch. The setup shares one 15-second limit. If anything fails after the session exists, it
    /// is finished with restoreOriginal set before the exception propagates.
    /// </summary>
    public async Task<RgbSyncSession> BeginSyncAsync(
        IReadOnlyCollection<RgbDevice> expected,
        IReadOnlyDictionary<string, int[]>? scopes,
        bool spatial,
        CancellationToken token = default)
    {
        await gate.WaitAsync(token);
        RgbSyncSession? session = null;
        try
        {
            if (syncSession is not null)
                throw new IOException("请先停止正在运行的同步灯效。");
            if (expected.Count == 0) throw new IOException("没有选择同步设备。");
            // Rejecting duplicate ids or identities keeps the Identity-keyed session dictionaries
            // one entry per device.
            if (expected.Select(d => d.Id).Distinct().Count() != expected.Count ||
                expected.Select(d => d.Identity).Distinct().Count() != expected.Count)
                throw new IOException("同步列表包含重复设备。");
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(15));
            var prepared = new List<RgbDevice>();
            foreach (var device in expected)
            {
                var current = ParseDevice(device.Id, await RequestAsync(device.Id, 1, UInt32(Version), timeout.Token));
                if (stale || current.Identity != device.Identity || !current.Zones.SequenceEqual(device.Zones))
                    throw new IOException("设备布局已改变，请更新设备后重试。");
                if (!LightingCompatibility.CanSync(current))
                    throw new IOException(current.Name + "：" + LightingCompatibility.SyncReason(current));
                if (current.ActiveMode >= (uint)current.Modes.Count)
                    throw new IOException("设备当前模式索引无效。");
                // A broadcast board may only have zones with minimum 0, maximum 120 and an
                // "Addressable RGB Header" name.
                if (current.SupportsBoardBroadcast && current.Zones.Any(z =>
                        z.Minimum != 0 || z.Maximum != 120 ||
                        !z.Name.StartsWith("Addressable RGB Header", StringComparison.Ordinal)))
                    throw new IOException("主板接口结构不匹配，未开始同步。");
                if (!current.SupportsBoardBroadcast && current.Colors.Length == 0)
                    throw new IOException("内存没有可用灯珠。");
                prepared.Add(current);
            }
            var sessionScopes = new Dictionary<string, HashSet<int>>();
            var broadcast = new HashSet<string>();
            foreach (var device in prepared)
            {
                // A null scopes map or a missing entry means {-1}, the whole device.
                var chosen = scopes?.GetValueOrDefault(device.Identity) ?? new[] { -1 };
                var whole = chosen.Contains(-1);
                // Explicit zone ids must each name an existing zone with LEDs.
                if (!whole && (chosen.Length == 0 || chosen.Any(i => !device.Zones.Any(z => z.Index == i && z.Count > 0))))
                    throw new IOException("所选接口没有有效布局。");
                // Spatial frames need an LED count in every zone the scope covers.
                if (spatial && device.Zones.Where(z => whole || chosen.Contains(z.Index)).Any(z => z.Count == 0))
                    throw new IOException("逐灯珠灯效需要先配置实际灯珠数量。");
                sessionScopes[device.Identity] = chosen.ToHashSet();
                // Only whole-device, non-spatial selections on boards that support broadcast use
                // the broadcast path.
                if (device.SupportsBoardBroadcast && whole && !spatial) broadcast.Add(device.Identity);
            }
            // The session is created before any write, so the catch block can undo the resizes and
            // mode changes made below.
            session = new RgbSyncSession(this, prepared) { HasFrame = false };
            syncSession = session;
            foreach (var (identity, scope) in sessionScopes)
                session.Scopes[identity] = scope;
            session.Broadcast.UnionWith(broadcast);
            foreach (var device in prepared)
            {
                if (session.Broadcast.Contains(device.Identity))
                    foreach (var zone in device.Zones.Where(z => z.Count != z.Maximum))
                    {
                        // Recorded before sending, so a rollback covers it; zone keeps the count
                        // it had before.
                        session.Resizes.Add((device, zone));
                        await SendAsync(device.Id, 1000, EncodeZoneSize(zone.Index, (int)zone.Maximum), timeout.Token);
                    }
                // The re-read gives Prepared the colour layout after resizing; a broadcast board
                // must now show every zone at its Maximum.
                var refreshed = ParseDevice(device.Id, await RequestAsync(device.Id, 1, UInt32(Version), timeout.Token));
                if (refreshed.Identity != device.Identity || refreshed.Colors.Length == 0 ||
                    (session.Broadcast.Contains(device.Identity) && refreshed.Zones.Any(z => z.Count != z.Maximum)))
                    throw new IOException("同步输出通道准备失败。");
                session.Prepared.Add(refreshed);
                await SelectColorModeAsync(refreshed, LightingCompatibility.DirectMode(refreshed), timeout.Token);
            }
            // Runs once all devices are prepared, because the batch offsets depend on their final
            // colour counts.
            session.PrepareBuffers();
            await Task.Delay(600, timeout.Token);
            return session;
        }
        catch
        {
            if (session is not null)
            {
                // On a failed start, the colours and modes from the start snapshot are restored.
                try { await FinishSyncLocked(session, true); }
                finally { syncSession = null; }
            }
            throw;
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Handle for one running sync. Its methods call into the owner, which takes the gate, so
    /// frames and stopping are serialized with the client's other operations. Once the session is
    /// no longer current, writes throw.
    /// </summary>
    public sealed class RgbSyncSession
    {
        private readonly RgbClient owner;
        /// <summary>
        /// Device snapshots from sync start, used for restoring and for the final zone check.
        /// </summary>
        internal readonly List<RgbDevice> Original;
        /// <summary>
        /// Snapshots after resizing; frames are written against these layouts.
        /// </summary>
        internal readonly List<RgbDevice> Prepared = [];
        /// <summary>
        /// Zones widened for broadcast, each holding its count from before the resize.
        /// </summary>
        internal readonly List<(RgbDevice Device, RgbZone Zone)> Resizes = [];
        /// <summary>
        /// Zone indexes per device; -1 selects every zone.
        /// </summary>
        internal readonly Dictionary<string, HashSet<int>> Scopes = [];
        internal readonly HashSet<string> Broadcast = [];
        /// <summary>
        /// Per-device colour arrays reused across frames, so LEDs outside the scope keep their
        /// earlier values.
        /// </summary>
        internal readonly Dictionary<string, uint[]> Buffers = [];
        /// <summary>
        /// Position in Batch where each device's colours begin.
        /// </summary>
        internal readonly Dictionary<string, int> PayloadOffsets = [];
        /// <summary>
        /// One command 1050 message per prepared device, concatenated and rewritten in place each
        /// frame.
        /// </summary>
        internal byte[] Batch = [];
        /// <summary>
        /// Set after the first successful batch write. It decides whether finishing keeps the last
        /// frame or restores the start state.
        /// </summary>
        internal bool HasFrame;
        /// <summary>
        /// Starts at its default value, so the first frame always probes.
        /// </summary>
        internal DateTimeOffset NextCheck;

        /// <summary>
        /// Builds Batch and the per-device offsets into it.
        /// </summary>
        internal void PrepareBuffers()
        {
            using var batch = new MemoryStream();
            foreach (var device in Prepared)
            {
                Buffers[device.Identity] = (uint[])device.Colors.Clone();
                var colors = RgbClient.EncodeColors(device.Colors);
                var header = new byte[16];
                "ORGB"u8.CopyTo(header);
                BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(4), device.Id);
                BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), 1050);
                BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(12), (uint)colors.Length);
                // 22 = 16 header + 4 length + 2 count. A first device with 10 colours sits at 22
                // and fills 16 + 46 = 62 bytes, so a second device's colours start at 84.
                PayloadOffsets[device.Identity] = (int)batch.Position + 22;
                batch.Write(header);
                batch.Write(colors);
            }
            Batch = batch.ToArray();
        }

        internal RgbSyncSession(RgbClient owner, List<RgbDevice> original)
        {
            this.owner = owner;
            Original = original;
        }
        /// <summary>
        /// Every in-scope LED gets the same colour.
        /// </summary>
        public Task WriteAsync(uint color, CancellationToken token)
            => owner.WriteSyncAsync(this, (_, _, _) => color, token);

        /// <summary>
        /// colorAt receives the device, the LED's position within its zone and that zone's LED
        /// count.
        /// </summary>
        public Task WriteFrameAsync(Func<RgbDevice, int, int, uint> colorAt, CancellationToken token)
            => owner.WriteSyncAsync(this, colorAt, token);

        /// <summary>
        /// Stopping keeps the last frame (as Static on broadcast boards); RestoreOriginalAsync
        /// resends the colours and mode from sync start.
        /// </summary>
        public Task StopAsync() => owner.FinishSyncAsync(this);

        public Task RestoreOriginalAsync() => owner.FinishSyncAsync(this, restoreOriginal: true);
    }

    /// <summary>
    /// Checks that the session is still current, probes every device at most once per 2 seconds,
    /// fills the buffers from colorAt and writes the batch, all within 3 seconds.
    /// </summary>
    private async Task WriteSyncAsync(RgbSyncSession session, Func<RgbDevice, int, int, uint> colorAt, CancellationToken token)
    {
        await gate.WaitAsync(token);
        try
        {
            if (!ReferenceEquals(syncSession, session))
                throw new IOException("同步会话已结束。");
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromSeconds(3));
            if (DateTimeOffset.UtcNow >= session.NextCheck)
            {
                // Ordinary 1050 frames do not enumerate zones. Probe occasionally so an
                // unplugged selected device stops the whole session even without firmware
                // change notifications.
                foreach (var device in session.Prepared)
                {
                    var current = ParseDevice(device.Id, await RequestAsync(device.Id, 1, UInt32(Version), timeout.Token));
                    if (stale || current.Identity != device.Identity || !current.Zones.SequenceEqual(device.Zones))
                        throw new IOException("同步设备或接口已变化，已停止发送。");
                }
                session.NextCheck = DateTimeOffset.UtcNow.AddSeconds(2);
            }
            foreach (var device in session.Prepared)
            {
                var scope = session.Scopes[device.Identity];
                var colors = session.Buffers[device.Identity];
                // Positions restart at each zone: a 12-LED zone calls colorAt with 0 through 11
                // and count 12.
                foreach (var zone in device.Zones.Where(z => scope.Contains(-1) || scope.Contains(z.Index)))
                    for (var i = 0; i < zone.Count; i++)
                        colors[zone.Offset + i] = colorAt(device, i, zone.Count) & 0x00FFFFFF;
                var payloadOffset = session.PayloadOffsets[device.Identity];
                // The whole buffer is copied, including LEDs outside the scope, since the batch is
                // reused between frames.
                for (var i = 0; i < colors.Length; i++)
                    BinaryPrimitives.WriteUInt32LittleEndian(session.Batch.AsSpan(payloadOffset + i * 4), colors[i]);
            }
            try
            {
                // The entire selection leaves in a single write so that no device is
                // updated ahead of the others.
                await stream!.WriteAsync(session.Batch, timeout.Token);
                // Set only after the write completes, so a failed first write still leads to the
                // start state being restored.
                session.HasFrame = true;
            }
            catch { stale = true; Dispose(); throw; }
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Does nothing when the session is no longer current, so a second stop call is harmless.
    /// syncSession is cleared even if restoring throws.
    /// </summary>
    private async Task FinishSyncAsync(RgbSyncSession session, bool restoreOriginal = false)
    {
        await gate.WaitAsync();
        try
        {
            if (ReferenceEquals(syncSession, session))
            {
                try { await FinishSyncLocked(session, restoreOriginal); }
                finally { syncSession = null; }
            }
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Makes three passes, each continuing past per-device failures: restore modes, restore zone
    /// sizes, then check each device's zones against the snapshot from sync start. All failures are
    /// thrown together as an AggregateException. Its own 15-second source is not linked to any
    /// caller token.
    /// </summary>
    private async Task FinishSyncLocked(RgbSyncSession session, bool restoreOriginal)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        var token = timeout.Token;
        // Wait for the last colour packet before returning modes.
        await Task.Delay(600, token);
        var errors = new List<Exception>();
        foreach (var original in session.Original)
            try
            {
                var current = ParseDevice(original.Id, await RequestAsync(original.Id, 1, UInt32(Version), token));
                if (current.Identity != original.Identity)
                    throw new IOException("设备已更换，未向新设备发送恢复指令。");
                // Devices that are neither broadcast boards nor being restored get nothing in this
                // pass once a frame was sent, so they keep showing the last frame.
                if (!restoreOriginal && session.HasFrame && session.Broadcast.Contains(original.Identity))
                {
                    var static_ = current.Modes.Single(m => m.Name == "Static");
                    var descriptor = (byte[])static_.Descriptor.Clone();
                    if (descriptor.Length < 6 || BinaryPrimitives.ReadUInt16LittleEndian(descriptor.AsSpan(descriptor.Length - 6)) != 1)
                        throw new IOException("恒亮结构不匹配。");
                    // The controller switches back to Static, so it keeps showing the last
                    // frame's colour rather than the Static colour from entry.
                    BinaryPrimitives.WriteUInt32LittleEndian(descriptor.AsSpan(descriptor.Length - 4), session.Buffers[original.Identity][0]);
                    await SendAsync(original.Id, 1101, ModePacket(current.Modes.IndexOf(static_), descriptor), token);
                }
                else if (restoreOriginal || !session.HasFrame)
                {
                    // Colours are resent only when the count still matches; the mode from sync
                    // start is sent either way.
                    if (original.Colors.Length == current.Colors.Length) await SendAsync(original.Id, 1050, EncodeColors(original.Colors), token);
                    await SendAsync(original.Id, 1101, ModePacket((int)original.ActiveMode, original.Modes[(int)original.ActiveMode].Descriptor), token);
                }
            }
            catch (Exception exception) { errors.Add(exception); }
        // Zone sizes are restored only after mode restoring and a further 600 ms pause.
        await Task.Delay(600, token);
        foreach (var (original, zone) in session.Resizes)
            try
            {
                var current = ParseDevice(original.Id, await RequestAsync(original.Id, 1, UInt32(Version), token));
                if (current.Identity != original.Identity) throw new IOException("设备身份已变化，未恢复接口。");
                // zone.Count is the size from before sync widened it.
                await SendAsync(original.Id, 1000, EncodeZoneSize(zone.Index, zone.Count), token);
            }
            catch (Exception exception) { errors.Add(exception); }
        foreach (var original in session.Original)
            try
            {
                var current = ParseDevice(original.Id, await RequestAsync(original.Id, 1, UInt32(Version), token));
                if (current.Identity != original.Identity || !current.Zones.SequenceEqual(original.Zones))
                    throw new IOException("接口数量未恢复。");
            }
            catch (Exception exception) { errors.Add(exception); }
        if (errors.Count > 0) throw new AggregateException(errors);
    }

    /// <summary>
    /// Payload for command 1101: a uint total length, a uint mode index, then the descriptor. A
    /// 60-byte descriptor gives 68 bytes with 68 in the first field.
    /// </summary>
    private static byte[] ModePacket(int index, byte[] description)
    {
        var payload = new byte[8 + description.Length];
        BinaryPrimitives.WriteUInt32LittleEndian(payload, (uint)payload.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(payload.AsSpan(4), (uint)index);
        description.CopyTo(payload, 8);
        return payload;
    }
}
