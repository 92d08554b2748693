/*
 * Turns the data object of a Windows Forms drop into a list of file paths. Plain file drops return
 * their paths directly. Shell virtual files are handled in steps: VirtualNames parses the
 * descriptor block into names whose positions are the item indexes, ReadFiles creates a fresh temp
 * folder with one numbered subfolder per item, and WriteItem asks the COM IDataObject for each
 * index and writes whichever medium the source hands back. CleanUp later deletes those folders,
 * and only paths under the drop-folder prefix, so callers should pass it the same list ReadFiles
 * returned once they have finished with the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zentevik.Controls;

/// <summary>
/// Liest abgelegte Dateien aus dem Datenobjekt eines Windows-Forms-Drops.
/// <para>
/// Ein Drop kann zwei verschiedene Dinge enthalten:
///  - <b>FileDrop</b> (CF_HDROP): die echten lokalen Dateien.
///  - <b>FileGroupDescriptorW / FileContents</b> (Shell Virtual Files): z. B. Anhaenge aus E-Mail-Programmen,
///    die nicht auf der Festplatte liegen. Der Inhalt kommt dort als IStream, IStorage oder HGLOBAL.
/// Fuer FileContents mit Index bietet Windows Forms keinen Zugriff, daher hier der manuelle Weg ueber das COM-IDataObject.
/// </para>
/// </summary>
public static class ShellDataObject
{
    /// <summary>
    /// The Unicode (W) descriptor is preferred whenever the source offers it; the ANSI name is only
    /// the fallback.
    /// </summary>
    const string FileGroupDescriptorW = "FileGroupDescriptorW";
    const string FileGroupDescriptorA = "FileGroupDescriptor";
    const string FileContents = "FileContents";

    /// <summary>Groesse einer FILEDESCRIPTOR-Struktur (Win32): 592 Bytes im Unicode-, 332 im ANSI-Layout.</summary>
    const int DescriptorSizeW = 592;
    const int DescriptorSizeA = 332;
    /// <summary>Offset des Dateinamens innerhalb der Struktur: 4 + 16 + 8 + 8 + 4 + 3 * 8 (FileTime) + 8 (FileSize).</summary>
    const int NameOffsetW = 72;
    /// <summary>
    /// Both layouts put the name at the same offset; the ANSI record is shorter only because its
    /// 260-character name field uses one byte per character: 592 - 72 = 520 = 260 * 2, and 332 - 72
    /// = 260.
    /// </summary>
    const int NameOffsetA = 72;

    /// <summary>
    /// Creates the compound file that receives an item delivered as IStorage.
    /// </summary>
    [DllImport("ole32.dll")]
    static extern int StgCreateDocfile([MarshalAs(UnmanagedType.LPWStr)] string name, int grfMode, int reserved, out IStorage storage);

    /// <summary>
    /// Frees whatever the medium holds after GetData; WriteItem calls it on every path, including
    /// early returns.
    /// </summary>
    [DllImport("ole32.dll")]
    static extern void ReleaseStgMedium(ref System.Runtime.InteropServices.ComTypes.STGMEDIUM medium);

    /// <summary>
    /// FORMATETC takes a numeric clipboard format, so the FileContents name is turned into its
    /// registered id here.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern uint RegisterClipboardFormat(string format);

    /// <summary>
    /// GlobalLock, GlobalUnlock and GlobalSize are used together to copy an HGLOBAL item into a
    /// managed array.
    /// </summary>
    [DllImport("kernel32.dll")]
    static extern IntPtr GlobalLock(IntPtr handle);

    [DllImport("kernel32.dll")]
    static extern bool GlobalUnlock(IntPtr handle);

    [DllImport("kernel32.dll")]
    static extern UIntPtr GlobalSize(IntPtr handle);

    /// <summary>
    /// WriteItem combines these into 0x1012: create or overwrite the file, read-write, exclusive.
    /// </summary>
    const int STGM_READWRITE = 2;
    const int STGM_SHARE_EXCLUSIVE = 0x10;
    const int STGM_CREATE = 0x1000;

    /// <summary>
    /// A null data object counts as having no file drop.
    /// </summary>
    public static bool HasFileDrop(System.Windows.Forms.IDataObject? data) => data is not null && data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop);

    /// <summary>
    /// Either descriptor variant counts as virtual files.
    /// </summary>
    public static bool HasVirtualFiles(System.Windows.Forms.IDataObject? data) => data is not null
        && (data.GetDataPresent(FileGroupDescriptorW) || data.GetDataPresent(FileGroupDescriptorA));

    /// <summary>Namen der Virtual-File-Eintraege in ihrer Reihenfolge. Die Position entspricht dem lindex bei FileContents.</summary>
    public static List<string> VirtualNames(System.Windows.Forms.IDataObject? data)
    {
        // Any failure yields fewer names rather than an exception: null data, a missing
        // descriptor, a payload that isn't a MemoryStream, or anything thrown while parsing.
        var names = new List<string>();
        if (data is null) return names;
        try
        {
            bool wide = data.GetDataPresent(FileGroupDescriptorW);
            // The wide flag picks both the format to fetch and the record layout ReadDescriptor
            // uses, so the two always match.
            if (data.GetData(wide ? FileGroupDescriptorW : FileGroupDescriptorA) is not MemoryStream ms) return names;
            ReadDescriptor(ms.ToArray(), wide, names);
        }
        catch { }
        return names;
    }

    /// <summary>
    /// Reads a 4-byte item count followed by fixed-size records. Example, Unicode record i = 1:
    /// start = 4 + 1 * 592 + 72 = 668, reading 520 bytes up to offset 1188. A record that would run
    /// past the end of the block stops the loop, so a short block gives fewer names, and a zero or
    /// negative count gives none.
    /// </summary>
    static void ReadDescriptor(byte[] block, bool wide, List<string> names)
    {
        // Fewer than four bytes can't even hold the count.
        if (block.Length < 4) return;
        int count = BitConverter.ToInt32(block, 0); // cItems steht am Anfang
        int size = wide ? DescriptorSizeW : DescriptorSizeA;
        int offset = wide ? NameOffsetW : NameOffsetA;
        for (int i = 0; i < count; i++)
        {
            int start = 4 + i * size + offset;
            // The name field is 260 characters wide, which is 520 bytes in Unicode.
            int max = wide ? 260 * 2 : 260;
            if (start + max > block.Length) break;
            string name = wide
                ? System.Text.Encoding.Unicode.GetString(block, start, max)
                : System.Text.Encoding.Default.GetString(block, start, max);
            // The field is padded with NULs, so the name ends at the first one; without a NUL the
            // whole field is kept.
            int nul = name.IndexOf('\0');
            names.Add(nul >= 0 ? name[..nul] : name);
        }
    }

    /// <summary>
    /// Liest alle Dateien aus einem Drop. Virtual Files werden in ein Temp-Verzeichnis geschrieben
    /// ($TEMP\DalreTec\drop_...).
    /// <paramref name="errors"/> sammelt die Namen, deren Inhalt nicht gelesen werden konnte (ein einzelner
    /// Defekt verwirft nicht die anderen Dateien).
    /// </summary>
    public static List<string> ReadFiles(System.Windows.Forms.IDataObject? data, List<string>? errors = null)
    {
        // Null data returns an empty list rather than throwing.
        var files = new List<string>();
        if (data is null) return files;
        // A real file drop takes precedence: virtual files in the same object are then ignored.
        if (HasFileDrop(data))
        {
            // Empty paths are dropped from the list.
            if (data.GetData(System.Windows.Forms.DataFormats.FileDrop) is string[] paths) files.AddRange(paths.Where(n => n != ""));
            return files;
        }
        // Items can only be fetched by index through the COM interface; if the object doesn't
        // expose it, the list stays empty.
        if (!HasVirtualFiles(data) || data is not System.Runtime.InteropServices.ComTypes.IDataObject com) return files;
        var names = VirtualNames(data);
        // With no names there is nothing to fetch, and no temp folder is created.
        if (names.Count == 0) return files;

        // A new GUID-named folder per call ("N" gives 32 hex digits without hyphens), so two drops
        // never share a folder; CleanUp recognizes it by the "drop_" prefix.
        string dir = Path.Combine(Path.GetTempPath(), "DalreTec", "drop_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // The id is cast through ushort here and to short in FORMATETC, which keeps its 16 bits
        // unchanged.
        ushort format = (ushort)RegisterClipboardFormat(FileContents);
        // The loop index is the lindex WriteItem requests, matching the name's position in the
        // descriptor.
        for (int i = 0; i < names.Count; i++)
        {
            try
            {
                // Eigenes Unterverzeichnis je Datei, damit gleiche Namen nicht kollidieren
                string sub = Path.Combine(dir, i.ToString());
                // Produces dir\0\name, dir\1\name and so on; CleanUp relies on this two-level
                // layout to find the drop folder from a file path.
                Directory.CreateDirectory(sub);
                string path = Path.Combine(sub, SafeName(names[i]));
                // A false result (an unsupported medium or a failed storage copy) records the bare
                // name; an exception records the name plus its message, and the loop moves on to
                // the next item.
                if (WriteItem(com, format, i, path)) files.Add(path);
                else errors?.Add(names[i]);
            }
            catch (Exception ex) { errors?.Add($"{names[i]}: {ex.Message}"); }
        }
        // Only paths that were actually written are returned.
        return files;
    }

    /// <summary>Schreibt einen FILECONTENTS-Eintrag auf die Festplatte: TYMED_HGLOBAL (Byte-Feld), TYMED_ISTREAM oder TYMED_ISTORAGE.</summary>
    static bool WriteItem(System.Runtime.InteropServices.ComTypes.IDataObject data, ushort format, int index, string path)
    {
        // Asks for item index in any of the three media; the source chooses which one it fills,
        // and the switch below reads medium.tymed to see which.
        var fe = new System.Runtime.InteropServices.ComTypes.FORMATETC
        {
            cfFormat = (short)format,
            dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT,
            lindex = index,
            ptd = IntPtr.Zero,
            tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM | System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE,
        };
        // Through the ComTypes interface a failing GetData throws instead of returning an HRESULT;
        // ReadFiles catches that per item.
        data.GetData(ref fe, out var medium);
        // The finally releases the medium after every case, including the early returns inside the
        // switch.
        try
        {
            switch (medium.tymed)
            {
                case System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM:
                    // The stream is copied in 64 KiB chunks until a read reports zero bytes.
                    var st = (System.Runtime.InteropServices.ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    try
                    {
                        using var fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                        var buf = new byte[64 * 1024];
                        // IStream.Read reports the count through a pointer, so four unmanaged
                        // bytes are allocated to receive it and freed in the finally.
                        IntPtr p = Marshal.AllocCoTaskMem(4);
                        try
                        {
                            while (true)
                            {
                                st.Read(buf, buf.Length, p);
                                int n = Marshal.ReadInt32(p);
                                // Zero (or less) bytes read marks the end of the stream.
                                if (n <= 0) break;
                                fs.Write(buf, 0, n);
                            }
                        }
                        finally { Marshal.FreeCoTaskMem(p); }
                    }
                    finally { Marshal.ReleaseComObject(st); }
                    return true;
                // The storage is copied whole into a new compound file at path; a nonzero HRESULT
                // from creation or CopyTo returns false, which ReadFiles records as a failed name.
                case System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE:
                    // Virtuelle Datei als OLE-Ablage: in ein neues Compound File kopieren.
                    var ist = (IStorage)Marshal.GetObjectForIUnknown(medium.unionmember);
                    IStorage? dst = null;
                    try
                    {
                        const int grfMode = STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE;
                        if (StgCreateDocfile(path, grfMode, 0, out dst) != 0 || dst is null) return false;
                        // Keine Ausschluesse: Anzahl 0, Nullzeiger fuer IIDs und Namen.
                        if (ist.CopyTo(0, IntPtr.Zero, IntPtr.Zero, dst) != 0) return false;
                        // Commit writes the copied contents into the new file before both storages
                        // are released.
                        dst.Commit(0);
                    }
                    finally
                    {
                        // Both runtime wrappers are released even when an early return happens
                        // inside the try.
                        if (dst is not null) Marshal.ReleaseComObject(dst);
                        Marshal.ReleaseComObject(ist);
                    }
                    return true;
                // The memory block is locked, copied whole into a byte array and written out in a
                // single call.
                case System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL:
                    IntPtr ptr = GlobalLock(medium.unionmember);
                    try
                    {
                        // GlobalSize returns the size of the whole allocated block.
                        int size = (int)GlobalSize(medium.unionmember);
                        var buf = new byte[size];
                        Marshal.Copy(ptr, buf, 0, size);
                        File.WriteAllBytes(path, buf);
                    }
                    finally { GlobalUnlock(medium.unionmember); }
                    return true;
            }
            // Any other medium type is reported as a failure.
            return false;
        }
        finally { ReleaseStgMedium(ref medium); }
    }

    /// <summary>Dateiname ohne Pfad und ohne Zeichen, die das Dateisystem ablehnt.</summary>
    static string SafeName(string name)
    {
        // Forward slashes become backslashes so GetFileName strips any folder part, for example
        // "a/b/c.txt" becomes "c.txt".
        name = Path.GetFileName(name.Replace('/', '\\'));
        foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
        // Leading and trailing spaces and trailing dots are removed after the character
        // replacement.
        name = name.Trim().TrimEnd('.');
        // Long names keep their extension: a 200-character name ending in ".pdf" becomes its first
        // 120 characters plus ".pdf", 124 in all.
        if (name.Length > 150) name = name[..120] + Path.GetExtension(name);
        // A name that ends up empty gets a fixed fallback name.
        return name == "" ? "Anhang" : name;
    }

    /// <summary>Entfernt die vorbereiteten Dateien. Fremde Pfade werden nicht angefasst.</summary>
    public static void CleanUp(IEnumerable<string> files)
    {
        // Only paths under the temp drop-folder prefix are considered; any other path in the list
        // is skipped untouched.
        string root = Path.Combine(Path.GetTempPath(), "DalreTec", "drop_");
        foreach (string f in files)
        {
            try
            {
                if (!f.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
                // Two levels up from dir\i\name is the drop folder, which is deleted with all
                // items; later files from the same drop then find it gone, and Directory.Exists
                // skips them.
                string? dir = Path.GetDirectoryName(Path.GetDirectoryName(f));
                if (dir is not null && dir.StartsWith(root, StringComparison.OrdinalIgnoreCase) && Directory.Exists(dir))
                    Directory.Delete(dir, recursive: true);
            }
            catch { /* Aufraeumen ist kein Muss */ }
        }
    }
}

/// <summary>IStorage in VTBL-Reihenfolge; Enum- und Zeigerparameter als int bzw. IntPtr.</summary>
[ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
interface IStorage
{
    /// <summary>
    /// With PreserveSig each method returns its HRESULT as an int instead of throwing. Only CopyTo
    /// and Commit are called in this code; the members before them keep those two at their correct
    /// vtable slots.
    /// </summary>
    [PreserveSig] int CreateStream([MarshalAs(UnmanagedType.LPWStr)] string name, int mode, int r1, int r2, out System.Runtime.InteropServices.ComTypes.IStream stream);
    [PreserveSig] int OpenStream([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr r1, int mode, int r2, out System.Runtime.InteropServices.ComTypes.IStream stream);
    [PreserveSig] int CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string name, int mode, int r1, int r2, out IStorage storage);
    [PreserveSig] int OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string name, IStorage priority, int mode, IntPtr exclude, int r, out IStorage storage);
    [PreserveSig] int CopyTo(int excludeCount, IntPtr excludeIids, IntPtr excludeNames, IStorage destination);
    [PreserveSig] int MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string name, IStorage destination, [MarshalAs(UnmanagedType.LPWStr)] string newName, int flags);
    [PreserveSig] int Commit(int flags);
    [PreserveSig] int Revert();
    [PreserveSig] int EnumElements(int r1, IntPtr r2, int r3, out object enumerator);
    [PreserveSig] int DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string name);
    [PreserveSig] int RenameElement([MarshalAs(UnmanagedType.LPWStr)] string oldName, [MarshalAs(UnmanagedType.LPWStr)] string newName);
    [PreserveSig] int SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr c, IntPtr a, IntPtr m);
    [PreserveSig] int SetClass(ref Guid clsid);
    [PreserveSig] int SetStateBits(int bits, int mask);
    [PreserveSig] int Stat(IntPtr stat, int flags);
}
