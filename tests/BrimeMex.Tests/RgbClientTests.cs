/*
 * Tests RgbClient against an in-process OpenRgbServer.Server whose device list has one motherboard
 * and two memory sticks. Each test gets a fresh server and client: InitializeAsync connects before
 * the test, and DisposeAsync closes the client and then the server. Read fetches the device list
 * again and splits it into the board and the sticks. Tests compare what the client reads back with
 * the server's own Devices.
 */
using BrimeMex;
using OpenRgbServer;

namespace BrimeMex.Tests;

public sealed class RgbClientTests : IAsyncLifetime
{
    private readonly Server server = new();
    private readonly RgbClient client = new();

    public Task InitializeAsync() => client.ConnectAsync(server.Port);
    public async Task DisposeAsync() { client.Dispose(); await server.DisposeAsync(); }

    private async Task<(RgbDevice Board, RgbDevice[] Memory)> Read()
    {
        var devices = await client.ReadDevicesAsync();
        // Single throws unless exactly one motherboard is listed.
        return (devices.Single(d => d.Type == DeviceType.Motherboard), devices.Where(d => d.Type == DeviceType.Memory).ToArray());
    }

    [Fact]
    public async Task Connects_and_reads_the_board_and_two_memory_sticks()
    {
        var (board, memory) = await Read();
        // The client announces itself to the server under the name BrimeMex.
        Assert.Equal(["BrimeMex"], server.ClientNames);
        Assert.True(board.SupportsBoardBroadcast);
        Assert.Equal(2, memory.Length);
        Assert.All(memory, m => Assert.True(LightingCompatibility.CanSync(m)));
        // The two sticks must be told apart by Identity.
        Assert.Equal(2, memory.Select(m => m.Identity).Distinct().Count());
    }

    [Fact]
    public async Task Applied_colours_and_a_resize_show_in_the_next_read()
    {
        var (board, memory) = await Read();
        await client.ApplyAsync(memory[0], new Dictionary<int, uint> { [0] = 0x123456 });
        await client.BroadcastBoardAsync(board, false, 0xFF0000);
        await client.ResizeAsync(board, board.Zones[1], 10);
        var (boardAfter, memoryAfter) = await Read();
        // The next read shows the board in Static mode with the single colour 0xFF0000, stick 0 in
        // Direct mode with every colour 0x123456, and zone counts 0, 10, 0.
        Assert.Equal("Static", boardAfter.Modes[(int)boardAfter.ActiveMode].Name);
        Assert.Equal(0xFF0000u, server.Devices[0].Modes[(int)boardAfter.ActiveMode].Colors.Single());
        Assert.All(memoryAfter[0].Colors, c => Assert.Equal(0x123456u, c));
        Assert.Equal("Direct", memoryAfter[0].Modes[(int)memoryAfter[0].ActiveMode].Name);
        Assert.Equal([0, 10, 0], boardAfter.Zones.Select(z => z.Count));
        // A size of 121 for zone 0 is refused with ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => client.ResizeAsync(boardAfter, boardAfter.Zones[0], 121));
    }

    [Fact]
    public async Task Native_mode_is_written_with_its_speed_and_a_speed_out_of_range_is_refused()
    {
        var (_, memory) = await Read();
        await client.ApplyNativeAsync(memory[1], new NativeModeChoice { Mode = "Breathing", Speed = 3 });
        var after = (await Read()).Memory[1];
        var active = after.Modes[(int)after.ActiveMode];
        Assert.Equal(("Breathing", 3u), (active.Name, active.PrimarySpeed));
        // Speed 3 is accepted for Breathing and read back as PrimarySpeed, while 9 fails with
        // IOException.
        await Assert.ThrowsAsync<IOException>(() => client.ApplyNativeAsync(after, new NativeModeChoice { Mode = "Breathing", Speed = 9 }));
    }

    [Fact]
    public async Task All_off_switches_the_board_to_Off_and_writes_black_to_memory_and_gives_back_the_headers()
    {
        var (board, memory) = await Read();
        await client.ApplyAsync(memory[0], [0], 0xFFFFFF);
        await client.TurnOffAsync(board);
        await client.TurnOffAsync(memory[0]);
        var (boardAfter, memoryAfter) = await Read();
        Assert.Equal("Off", boardAfter.Modes[(int)boardAfter.ActiveMode].Name);
        // Turning the board Off leaves its zone sizes as they were.
        Assert.Equal(board.Zones, boardAfter.Zones);
        Assert.All(memoryAfter[0].Colors, c => Assert.Equal(0u, c));
    }

    [Fact]
    public async Task A_device_list_change_blocks_writes_until_the_devices_are_read_again()
    {
        var (_, memory) = await Read();
        // After the server rescans, CheckConnectionAsync notices the change. Writes with the old
        // RgbDevice then fail until the list is read again.
        await server.RescanAsync();
        await client.CheckConnectionAsync();
        await Assert.ThrowsAsync<IOException>(() => client.ApplyAsync(memory[0], [0], 0x00FF00));
        memory = (await Read()).Memory;
        await client.ApplyAsync(memory[0], [0], 0x00FF00);
    }

    [Fact]
    public async Task A_sync_session_sends_frames_and_stopping_restores_the_original_mode()
    {
        var (_, memory) = await Read();
        var session = await client.BeginSyncAsync([memory[0]]);
        // While the session holds the stick, ordinary writes to it fail.
        await Assert.ThrowsAsync<IOException>(() => client.ApplyAsync(memory[0], [0], 1));
        // The frame function receives each LED index, so the eight LEDs get 0x00, 0x10 up to 0x70,
        // as server.Devices[1] shows.
        await session.WriteFrameAsync((_, index, count) => (uint)(index * 0x10), CancellationToken.None);
        await client.CheckConnectionAsync();
        Assert.Equal(Enumerable.Range(0, 8).Select(i => (uint)i * 0x10), server.Devices[1].Colors);
        // Restoring puts back the mode and the colours the stick had before the session.
        await session.RestoreOriginalAsync();
        var after = (await Read()).Memory[0];
        Assert.Equal(memory[0].ActiveMode, after.ActiveMode);
        Assert.Equal(memory[0].Colors, after.Colors);
    }
}
