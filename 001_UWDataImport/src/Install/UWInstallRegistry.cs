using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UWDataImport.Install;

/// <summary>
/// What the storefront clients recorded in the Windows registry about where a game is installed: GOG
/// Galaxy under <c>HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\GOG.com\Games\&lt;product id&gt;</c> (value
/// <c>path</c>) and the EA app under <c>HKLM\SOFTWARE\WOW6432Node\Electronic Arts\&lt;key&gt;</c> with
/// its <c>Install Dir</c> below which the <c>DATA</c> folder lies. Both the WOW6432Node and the native
/// key are asked.
///
/// Windows only: elsewhere there is no registry to be asked.
/// </summary>
public static class UWInstallRegistry
{
    /// <summary>The EA app's data folder, appended to the <c>Install Dir</c> it records.</summary>
    public const string EaDataFolder = "DATA";

    /// <summary>Folders an installed copy of <paramref name="pOGame"/> could be read from.
    /// Empty where there is no Windows registry, or no record of the game there. Order: GOG, EA.</summary>
    public static List<string> FoldersOf(UWData.IUWGameProfile pOGame)
    {
        if (pOGame == null) { throw new ArgumentNullException(nameof(pOGame), "name the game"); }
        var lFolders = new List<string>();
        if (!fIsWindows()) { return lFolders; }
        // The native key is asked only when the WOW6432Node key yields nothing, so at most one GOG
        // folder is added, and it is added without a subfolder.
        fAdd(lFolders, fRead($@"SOFTWARE\WOW6432Node\GOG.com\Games\{pOGame.GogProductId}", "path")
            ?? fRead($@"SOFTWARE\GOG.com\Games\{pOGame.GogProductId}", "path"), null);
        // The EA app records the folder above its data, so DATA is appended and the entry names
        // the folder the image lies in.
        fAdd(lFolders, fRead($@"SOFTWARE\WOW6432Node\Electronic Arts\{pOGame.EaKey}", "Install Dir")
            ?? fRead($@"SOFTWARE\Electronic Arts\{pOGame.EaKey}", "Install Dir"), EaDataFolder);
        return lFolders;
    }

    private static void fAdd(List<string> pOFolders, string psFolder, string psBelow)
    {
        if (string.IsNullOrWhiteSpace(psFolder)) { return; }
        // Trailing separators are cut so "C:\G\" and "C:\G" collapse into one entry. Contains
        // compares case-sensitively, so spellings that differ only in case stay separate.
        string lFolder = psFolder.Trim().TrimEnd('\\', '/');
        if (psBelow != null) { lFolder = Path.Combine(lFolder, psBelow); }
        if (!pOFolders.Contains(lFolder)) { pOFolders.Add(lFolder); }
    }

    private static bool fIsWindows()
    {
        try { return RuntimeInformation.IsOSPlatform(OSPlatform.Windows); }
        catch (Exception) { return false; }
    }

    /// <summary>The predefined HKEY_LOCAL_MACHINE handle.</summary>
    private static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
    /// <summary>RRF_RT_REG_SZ: only string values are read.</summary>
    private const uint RegistryStringsOnly = 0x00000002;

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegGetValueW")]
    private static extern int fRegGetValue(UIntPtr phKey, string psSubKey, string psValue,
        uint piFlags, IntPtr pType, StringBuilder pOData, ref uint piSize);

    /// <summary>Reads a string value below HKEY_LOCAL_MACHINE; null where there is none or it
    /// cannot be read.</summary>
    private static string fRead(string psSubKey, string psValue)
    {
        try
        {
            uint liSize = 0;
            // The first call passes no buffer and only learns the size, which is counted in bytes
            // including the terminator.
            if (fRegGetValue(HKEY_LOCAL_MACHINE, psSubKey, psValue, RegistryStringsOnly, IntPtr.Zero, null, ref liSize) != 0
                || liSize == 0) { return null; }
            // Bytes become chars, plus one spare: a value of 4 chars reports 10 bytes, which gives
            // a capacity of 6.
            var lOValue = new StringBuilder((int)(liSize / 2) + 1);
            if (fRegGetValue(HKEY_LOCAL_MACHINE, psSubKey, psValue, RegistryStringsOnly, IntPtr.Zero, lOValue, ref liSize) != 0)
            { return null; }
            return lOValue.ToString();
        }
        catch (Exception)
        {
            // A missing key or an unavailable advapi32 reads as "no record" rather than failing
            // the whole search.
            return null;
        }
    }
}
