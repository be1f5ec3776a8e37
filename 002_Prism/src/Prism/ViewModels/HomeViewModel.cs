/*
 * Keeps the Home page's quick-access tiles, a user-chosen subset of a fixed catalog, and saves
 * them under local app data as a JSON array of tag strings. The constructor loads the saved tags,
 * or a default set when none can be read, and builds a tile for each tag it finds in the catalog.
 * AddTile and RemoveTile change the collection and save it straight away. Toggling IsEditing
 * pushes the edit flag onto every shown tile.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Models;

namespace PRISM.ViewModels
{
    public partial class HomeViewModel : ObservableObject
    {
        /// <summary>
        /// This is a per-user path: the PRISM folder under the local application data folder,
        /// holding quickaccess.json.
        /// </summary>
        private static readonly string SavePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PRISM", "quickaccess.json");
        /// <summary>
        /// Used only when no saved list can be read; "chainextractor" and "clearpass" are not on
        /// the home page at first.
        /// </summary>
        private static readonly string[] DefaultTags = ["csr", "pfx", "chainbuilder", "cryptwalk", "keyextractor"];

        /// <summary>
        /// Tag is the key written to disk and matched on load, so changing a tag here makes saved
        /// entries with the old tag get skipped.
        /// </summary>
        public static readonly IReadOnlyList<QuickAccessTile> AllTiles =
        [
            new QuickAccessTile { Tag = "csr",          Title = "CSR Generator", Description = "Generate signing requests", Glyph = "\uE8A5" },
            new QuickAccessTile { Tag = "pfx",          Title = "PFX Generator", Description = "Bundle certs & keys",      Glyph = "\uE8D7" },
            new QuickAccessTile { Tag = "chainbuilder", Title = "Chain Builder", Description = "Build certificate chains",  Glyph = "\uE71C" },
            new QuickAccessTile { Tag = "cryptwalk",    Title = "Crypt Walk",    Description = "Analyze certificates",     Glyph = "\uE8A4" },
            new QuickAccessTile { Tag = "chainextractor", Title = "Chain Extractor", Description = "Split chains into parts", Glyph = "\uE71C" },
            new QuickAccessTile { Tag = "keyextractor",   Title = "Key Extractor",   Description = "Extract keys from PFX",         Glyph = "\uE8D4" },
            new QuickAccessTile { Tag = "clearpass",      Title = "ClearPass",       Description = "Deploy to ClearPass",           Glyph = "\uE774" },
        ];

        public ObservableCollection<QuickAccessTile> Tiles { get; } = new();

        [ObservableProperty]
        private bool _isEditing;

        /// <summary>
        /// Recomputed on every read: the catalog entries whose Tag is not already shown.
        /// </summary>
        public IEnumerable<QuickAccessTile> AddableTiles =>
            AllTiles.Where(t => Tiles.All(x => x.Tag != t.Tag));

        public HomeViewModel() => Load();

        public void RemoveTile(QuickAccessTile tile)
        {
            tile.IsEditingMode = false;
            Tiles.Remove(tile);
            Save();
        }

        public void AddTile(QuickAccessTile source)
        {
            // A new instance is added rather than the catalog object, so edit-mode changes never
            // touch AllTiles, and it takes on the current editing mode.
            Tiles.Add(new QuickAccessTile
            {
                Tag = source.Tag, Title = source.Title,
                Description = source.Description, Glyph = source.Glyph,
                IsEditingMode = IsEditing
            });
            Save();
        }

        /// <summary>
        /// This hook is generated for IsEditing and runs after its value changes.
        /// </summary>
        partial void OnIsEditingChanged(bool value)
        {
            foreach (var t in Tiles) t.IsEditingMode = value;
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SavePath)!);
                // Only the tags are saved, in display order, for example ["csr","pfx"]; any write
                // failure is swallowed.
                File.WriteAllText(SavePath, JsonSerializer.Serialize(Tiles.Select(t => t.Tag).ToArray()));
            }
            catch { }
        }

        private void Load()
        {
            string[]? tags = null;
            // A missing, unreadable or malformed file leaves tags null so the defaults apply, and
            // a file holding JSON null does the same; a valid empty array gives no tiles.
            try { if (File.Exists(SavePath)) tags = JsonSerializer.Deserialize<string[]>(File.ReadAllText(SavePath)); }
            catch { }

            foreach (var tag in tags ?? DefaultTags)
            {
                var src = AllTiles.FirstOrDefault(t => t.Tag == tag);
                // Unknown tags are skipped, while a tag repeated in the file adds the tile more
                // than once.
                if (src is null) continue;
                Tiles.Add(new QuickAccessTile { Tag = src.Tag, Title = src.Title, Description = src.Description, Glyph = src.Glyph });
            }
        }
    }
}
