/*
 * Holds RGB device records with their zones, modes and colors, and derives capability flags from
 * them. The direct and static flags ask the LightingCompatibility helpers for a matching mode, and
 * the broadcast flag matches one specific board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using static BrimeMex.LightingCompatibility;

namespace BrimeMex
{
    public sealed record RgbZone(
        int Index,
        string Name,
        uint Minimum,
        uint Maximum,
        int Count,
        int Offset
    );

    public sealed class RgbDevice
    {
        public uint Id { get; init; }
        public string Name { get; init; } = "";
        public string Vendor { get; init; } = "";
        public uint Type { get; init; }
        public uint ActiveMode { get; init; }
        public List<RgbMode> Modes { get; init; } = new();
        public List<RgbZone> Zones { get; init; } = new();
        public string Location { get; init; } = "";
        public uint[] Colors { get; init; } = Array.Empty<uint>();

        /// <summary>
        /// All five checks must pass, so a missing "Off" or "Static" mode yields false. The
        /// Location match ignores case, but the Name match is exact.
        /// </summary>
        public bool SupportsBoardBroadcast =>
            Type == 0 &&
            Name == "ASUS TUF GAMING B760M-PLUS WIFI II" &&
            Location.Contains("VID_0B05&PID_19AF", StringComparison.OrdinalIgnoreCase) &&
            Modes.Any(m => m.Name == "Off") &&
            Modes.Any(m => m.Name == "Static");

        /// <summary>
        /// True when DirectMode finds a mode for this device.
        /// </summary>
        public bool SupportsDirect => DirectMode(this) is not null;
        public bool SupportsStatic => ColorMode(this) is not null;
        /// <summary>
        /// For example, Name "A" with Location "L" gives "A|L", so same-named devices at different
        /// locations stay distinct.
        /// </summary>
        public string Identity => Name + "|" + Location;
    }
}
