/*
 * Tests the preview helpers: sorting extensions into preview kinds, pulling paragraph text out of
 * a .docx, and decoding raw bytes as text or a hex dump. It also tests that AppPreferences survive
 * a save and reload and fall back to defaults on bad JSON, and that Explorer integration reports
 * itself unsupported off Windows.
 */
using System.IO.Compression;
using System.Text;
using Prism.Core;

namespace Prism.Core.Tests;

public sealed class PreviewAndPreferencesTests
{
    [Fact]
    public void Preview_classifies_extensions_ignoring_case()
    {
        Assert.True(PreviewContent.Images.Contains(".PNG") && PreviewContent.Media.Contains(".wav") && PreviewContent.Documents.Contains(".docx"));
        Assert.True(PreviewContent.Text.Contains(".mcmeta") && PreviewContent.Text.Contains(".svg") && !PreviewContent.Text.Contains(".exe"));
    }

    [Fact]
    public void Document_text_has_one_paragraph_a_line()
    {
        var bytes = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, and the archive
        // must be disposed before ToArray so the zip is complete.
        using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
            writer.Write("<w:document xmlns:w=\"urn:w\"><w:p><w:t>Prism document</w:t><w:t xml:space=\"preserve\"> preview</w:t></w:p><w:p><w:t>Second</w:t></w:p></w:document>");
        // Runs within a paragraph are joined, keeping the preserved leading space of " preview",
        // and each paragraph becomes one line.
        Assert.Equal("Prism document preview\nSecond", PreviewContent.Document(bytes.ToArray(), ".docx", default));
    }

    [Fact]
    public void Text_is_decoded_by_its_mark_and_a_cut_character_is_dropped()
    {
        // The leading bytes FF FE select UTF-16 little-endian, and the mark itself doesn't appear
        // in the text.
        Assert.Equal("hé", PreviewContent.DecodeText([0xFF, 0xFE, .. Encoding.Unicode.GetBytes("hé")], false));
        // "hé" cut inside the two bytes of é.
        Assert.StartsWith("h\n", PreviewContent.DecodeText([(byte)'h', 0xC3], true));
        // Bytes that aren't valid UTF-8 come back as one character per byte with the same code
        // value.
        Assert.Equal("\u00E9\u00FF", PreviewContent.DecodeText([0xE9, 0xFF], false));
        // A row shows an eight-digit offset, the bytes in hex, padding that keeps the text column
        // aligned, and then the bytes as text with the zero byte shown as a dot.
        Assert.Equal("00000000  48 69 00" + new string(' ', 40) + " Hi.", PreviewContent.Hex([0x48, 0x69, 0x00], false));
        // Passing true for the flag that marks cut-off input adds a closing truncated note.
        Assert.EndsWith("truncated", PreviewContent.Hex(new byte[20], true));
    }

    [Fact]
    public void Preferences_are_saved_and_reloaded()
    {
        var folder = Directory.CreateTempSubdirectory("prism-prefs-").FullName;
        try
        {
            var file = Path.Combine(folder, "Prism", "preferences.json");
            // The Prism subfolder doesn't exist yet, so Load must give defaults and Save must
            // create the folder.
            var preferences = AppPreferences.Load(file);
            Assert.Equal(("System", 20, true), (preferences.Theme, preferences.ExtractionLimitGb, preferences.AutoPreview));
            preferences.Theme = "Dark";
            preferences.ExtractionLimitGb = 7;
            preferences.AutoPreview = false;
            preferences.Favorites.Add(folder);
            // The second Location adds an archive path and a folder inside it, and the later Equal
            // compares the tabs by value.
            preferences.SessionTabs = [new Location(folder), new Location(folder, Path.Combine(folder, "a.zip"), "in/")];
            preferences.Save();

            var reloaded = AppPreferences.Load(file);
            Assert.Equal(("Dark", 7, false), (reloaded.Theme, reloaded.ExtractionLimitGb, reloaded.AutoPreview));
            Assert.Equal(preferences.Favorites, reloaded.Favorites);
            Assert.Equal(preferences.SessionTabs, reloaded.SessionTabs);

            // A corrupt file loads as defaults instead of throwing.
            File.WriteAllText(file, "{ not json");
            Assert.Equal("System", AppPreferences.Load(file).Theme);
        }
        finally { Directory.Delete(folder, true); }
    }

    [Fact]
    public void Explorer_integration_is_reported_unsupported_off_Windows()
    {
        // On Windows the test returns without checking anything.
        if (OperatingSystem.IsWindows()) return;
        Assert.Throws<PlatformNotSupportedException>(() => ExplorerIntegration.SetEnabled(true));
    }
}
