using System.Collections.Specialized;
using System.IO;
using System.Windows;

namespace Prism.App.Infrastructure;

/// <summary>
/// The Windows clipboard's file-drop list, with the "Preferred DropEffect" that Explorer reads to
/// tell a cut (move) from a copy.
/// </summary>
public sealed class FileClipboard
{
    private const string EffectFormat = "Preferred DropEffect";
    private const int Copy = 5, Move = 2; // DROPEFFECT_COPY | DROPEFFECT_LINK, DROPEFFECT_MOVE

    public void Set(string[] paths, bool move = false)
    {
        var data = new DataObject();
        if (paths.Length > 0)
        {
            var list = new StringCollection();
            list.AddRange(paths);
            data.SetFileDropList(list);
        }
        data.SetData(EffectFormat, new MemoryStream(BitConverter.GetBytes(move ? Move : Copy)));
        Clipboard.SetDataObject(data, true);
    }

    public string[] Get() => Clipboard.ContainsFileDropList() ? Clipboard.GetFileDropList().Cast<string>().ToArray() : [];

    public bool IsMove => Clipboard.GetData(EffectFormat) is MemoryStream effect && effect.Length >= 4
        && (BitConverter.ToInt32(effect.ToArray(), 0) & Move) != 0;
}
