using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UWDataImport.UWData;

namespace UWDataImport.Install;

/// <summary>
/// An installed copy's game image (<c>game.gog</c>, <c>game.bin</c>, <c>DATA/game.bin</c>): found in
/// its folder, asked which game it holds, and copied out ("extracted") into a folder of plain files
/// the game reads. Also where the copy keeps its save games.
/// </summary>
public static class UWGogInstall
{
    /// <summary>Where the save games are taken from (the setting SaveFolder, by name).</summary>
    public enum SaveFolderModeEnum
    {
        /// <summary>The folder the original last played from, else cloud_saves when GOG's DOSBox mounts it.</summary>
        Automatic,
        CloudSaves,
        Installation,
    }

    /// <summary>The folder GOG's DOSBox puts the saves in, over the installation's own.</summary>
    public const string CloudSavesFolder = "cloud_saves";

    /// <summary>The slot the original plays from.</summary>
    public const string WorkingSlot = "SAVE0";

    /// <summary>The folder of the game files inside an extraction.</summary>
    public const string DataFolder = "DATA";

    /// <summary>The image names, in the order they are tried: GOG, Steam, the EA app.</summary>
    private static readonly string[] msImageNames = { "game.gog", "game.bin", Path.Combine(UWInstallRegistry.EaDataFolder, "game.bin") };

    /// <summary>The game image in <paramref name="psFolder"/>, or null when there is none.</summary>
    public static string FindImage(string psFolder)
    {
        if (string.IsNullOrEmpty(psFolder)) { return null; }
        try
        {
            if (!Directory.Exists(psFolder)) { return null; }
            foreach (string lsName in msImageNames)
            {
                string lsImage = fExisting(psFolder, lsName);
                if (lsImage != null) { return Path.GetFullPath(lsImage); }
            }
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // A folder that cannot be read holds no image.
        }
        return null;
    }

    /// <summary>Whether the image holds the game: its executable in its own folder. False for an image that cannot be read.</summary>
    public static bool HasGame(string psImage, IUWGameProfile pOGame)
    {
        if (string.IsNullOrEmpty(psImage) || pOGame == null) { return false; }
        try
        {
            using (Disc lODisc = Disc.Open(psImage))
            {
                return lODisc != null && lODisc.Find(pOGame.ImageFolder + "/" + pOGame.Executable) is { IsFolder: false };
            }
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            return false;
        }
    }

    /// <summary>
    /// Copies the game's folder out of the image into <paramref name="psTarget"/> and answers the
    /// data folder in it; null with <paramref name="psError"/> set when that fails. An extraction
    /// whose marker names the same image (path, size, time) is kept as it is.
    /// </summary>
    public static string Extract(string psImage, IUWGameProfile pOGame, string psTarget, out string psError)
    {
        psError = null;
        string lsData = Path.Combine(psTarget, DataFolder);
        // The marker lies in the data folder, the folder the mods' copy is made of (UWModGameFiles.KeyOf).
        string lsMarker = Path.Combine(lsData, UWModGameFiles.ExtractionMarker);
        try
        {
            string lsKey = fImageKey(psImage);
            if (Directory.Exists(lsData) && File.Exists(lsMarker) && File.ReadAllText(lsMarker).Trim() == lsKey) { return lsData; }
            using (Disc lODisc = Disc.Open(psImage))
            {
                if (lODisc == null) { psError = psImage + " is no disc image"; return null; }
                Disc.Entry lOFolder = lODisc.Find(pOGame.ImageFolder);
                if (lOFolder == null || !lOFolder.IsFolder || lODisc.Find(pOGame.ImageFolder + "/" + pOGame.Executable) == null)
                {
                    psError = psImage + " does not hold " + pOGame.Title;
                    return null;
                }
                // The marker goes first and is written last, so a broken copy is never taken for a finished one.
                if (File.Exists(lsMarker)) { File.Delete(lsMarker); }
                lODisc.CopyOut(lOFolder, psTarget);
            }
            if (!Directory.Exists(lsData)) { psError = psImage + ": no " + DataFolder + " folder in " + pOGame.ImageFolder; return null; }
            File.WriteAllText(lsMarker, lsKey);
            UWLog.Info("[Install] " + pOGame.ImageFolder + " extracted from " + psImage + " into " + psTarget);
            return lsData;
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            psError = psImage + ": " + lOException.Message;
            return null;
        }
    }

    /// <summary>The save folder mode a setting names, ignoring case; Automatic for empty or unknown text.</summary>
    public static SaveFolderModeEnum ParseSaveFolderMode(string psMode)
    {
        return !string.IsNullOrEmpty(psMode) && Enum.TryParse(psMode.Trim(), true, out SaveFolderModeEnum leMode)
            && Enum.IsDefined(typeof(SaveFolderModeEnum), leMode) ? leMode : SaveFolderModeEnum.Automatic;
    }

    /// <summary>
    /// The folder the slots <c>SAVEn</c> lie in for an installation: its own save folder, or the one
    /// under cloud_saves. Automatic takes the one whose working slot was written last, and without a
    /// working slot cloud_saves when a DOSBox configuration of the installation mounts it. Null
    /// without an installation.
    /// </summary>
    public static string SaveRootOf(string psInstallation, IUWGameProfile pOGame, SaveFolderModeEnum peMode)
    {
        if (string.IsNullOrEmpty(psInstallation) || pOGame == null) { return null; }
        string lsOwn = Path.Combine(psInstallation, pOGame.SaveFolder);
        string lsCloud = Path.Combine(psInstallation, CloudSavesFolder, pOGame.SaveFolder);
        switch (peMode)
        {
            case SaveFolderModeEnum.CloudSaves: return lsCloud;
            case SaveFolderModeEnum.Installation: return lsOwn;
        }
        DateTime ldOwn = fWritten(Path.Combine(lsOwn, WorkingSlot));
        DateTime ldCloud = fWritten(Path.Combine(lsCloud, WorkingSlot));
        if (ldOwn != DateTime.MinValue || ldCloud != DateTime.MinValue) { return ldCloud > ldOwn ? lsCloud : lsOwn; }
        return fMountsCloudSaves(psInstallation) ? lsCloud : lsOwn;
    }

    /// <summary>
    /// For a save folder under cloud_saves, the installation's own save folder beneath it, where a
    /// slot empty in the overlay is read from (as DOSBox shows it); null for any other folder.
    /// </summary>
    public static string OverlayBaseOf(string psSaveRoot)
    {
        if (string.IsNullOrEmpty(psSaveRoot)) { return null; }
        try
        {
            DirectoryInfo lOSaves = new DirectoryInfo(psSaveRoot.TrimEnd('\\', '/'));
            DirectoryInfo lOCloud = lOSaves.Parent;
            if (lOCloud == null || lOCloud.Parent == null
                || !string.Equals(lOCloud.Name, CloudSavesFolder, StringComparison.OrdinalIgnoreCase)) { return null; }
            string lsBase = Path.Combine(lOCloud.Parent.FullName, lOSaves.Name);
            return Directory.Exists(lsBase) ? lsBase : null;
        }
        catch (Exception lOException) when (lOException is ArgumentException or IOException or NotSupportedException or System.Security.SecurityException)
        {
            return null;
        }
    }

    /// <summary>The entry under <paramref name="psFolder"/> whose relative path matches, ignoring case; null when none.</summary>
    private static string fExisting(string psFolder, string psRelative)
    {
        string lsAt = psFolder;
        foreach (string lsPart in psRelative.Split('/', '\\'))
        {
            string lsFound = null;
            foreach (string lsEntry in Directory.EnumerateFileSystemEntries(lsAt))
            {
                if (string.Equals(Path.GetFileName(lsEntry), lsPart, StringComparison.OrdinalIgnoreCase)) { lsFound = lsEntry; break; }
            }
            if (lsFound == null) { return null; }
            lsAt = lsFound;
        }
        return File.Exists(lsAt) ? lsAt : null;
    }

    private static string fImageKey(string psImage)
    {
        FileInfo lOInfo = new FileInfo(psImage);
        return lOInfo.FullName + "|" + lOInfo.Length + "|" + lOInfo.LastWriteTimeUtc.Ticks;
    }

    private static DateTime fWritten(string psFolder)
    {
        if (!Directory.Exists(psFolder)) { return DateTime.MinValue; }
        // A slot is as new as its newest file.
        DateTime ldNewest = Directory.GetLastWriteTimeUtc(psFolder);
        foreach (string lsFile in Directory.GetFiles(psFolder))
        {
            DateTime ldFile = File.GetLastWriteTimeUtc(lsFile);
            if (ldFile > ldNewest) { ldNewest = ldFile; }
        }
        return ldNewest;
    }

    /// <summary>Whether a DOSBox configuration beside the image names cloud_saves.</summary>
    private static bool fMountsCloudSaves(string psInstallation)
    {
        try
        {
            foreach (string lsFile in Directory.GetFiles(psInstallation, "*.conf"))
            {
                if (File.ReadAllText(lsFile).IndexOf(CloudSavesFolder, StringComparison.OrdinalIgnoreCase) >= 0) { return true; }
            }
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
        }
        return false;
    }

    /// <summary>
    /// An ISO 9660 disc image, read-only: 2048-byte sectors (an .iso) or raw 2352-byte ones (a .bin,
    /// mode 1 or mode 2 form 1), told apart by where the volume descriptor's "CD001" lies.
    /// </summary>
    private sealed class Disc : IDisposable
    {
        private const int UserBytes = 2048;
        private const int DescriptorSector = 16;

        public sealed class Entry
        {
            public string Name;
            public bool IsFolder;
            public long Sector;
            public long Length;
        }

        private readonly FileStream mOFile;
        private readonly int miSectorBytes;
        private readonly int miHeaderBytes;
        private Entry mORoot;

        private Disc(FileStream pOFile, int piSectorBytes, int piHeaderBytes)
        {
            mOFile = pOFile;
            miSectorBytes = piSectorBytes;
            miHeaderBytes = piHeaderBytes;
        }

        /// <summary>The disc in the file; null when the file is no ISO 9660 image.</summary>
        public static Disc Open(string psImage)
        {
            FileStream lOFile = new FileStream(psImage, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                foreach ((int liSector, int liHeader) in new[] { (2048, 0), (2352, 16), (2352, 24) })
                {
                    Disc lODisc = new Disc(lOFile, liSector, liHeader);
                    byte[] lyDescriptor = lODisc.fRead(DescriptorSector, UserBytes);
                    if (lyDescriptor != null && lyDescriptor[0] == 1 && Encoding.ASCII.GetString(lyDescriptor, 1, 5) == "CD001")
                    {
                        lODisc.mORoot = fEntry(lyDescriptor, 156);
                        return lODisc;
                    }
                }
            }
            catch
            {
                lOFile.Dispose();
                throw;
            }
            lOFile.Dispose();
            return null;
        }

        /// <summary>The entry at a path of '/'-joined names, ignoring case and version suffixes.</summary>
        public Entry Find(string psPath)
        {
            Entry lOAt = mORoot;
            foreach (string lsPart in psPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (lOAt == null || !lOAt.IsFolder) { return null; }
                lOAt = List(lOAt).Find(pOEntry => string.Equals(pOEntry.Name, lsPart, StringComparison.OrdinalIgnoreCase));
            }
            return lOAt;
        }

        public List<Entry> List(Entry pOFolder)
        {
            List<Entry> lOEntries = new List<Entry>();
            byte[] lyRecords = fRead(pOFolder.Sector, (int)pOFolder.Length) ?? throw new InvalidDataException("a folder lies past the image's end");
            int liAt = 0;
            while (liAt < lyRecords.Length)
            {
                int liLength = lyRecords[liAt];
                // A record never crosses a sector; a 0 length ends the sector's records.
                if (liLength == 0) { liAt = (liAt / UserBytes + 1) * UserBytes; continue; }
                if (liAt + liLength > lyRecords.Length || liLength < 34) { throw new InvalidDataException("a folder record is cut short"); }
                Entry lOEntry = fEntry(lyRecords, liAt);
                // The first two records are the folder itself and its parent.
                if (lOEntry.Name != null) { lOEntries.Add(lOEntry); }
                liAt += liLength;
            }
            return lOEntries;
        }

        /// <summary>Writes the folder's files and subfolders under <paramref name="psTarget"/>.</summary>
        public void CopyOut(Entry pOFolder, string psTarget)
        {
            Directory.CreateDirectory(psTarget);
            foreach (Entry lOEntry in List(pOFolder))
            {
                string lsTo = Path.Combine(psTarget, lOEntry.Name);
                if (lOEntry.IsFolder) { CopyOut(lOEntry, lsTo); continue; }
                byte[] lyBytes = fRead(lOEntry.Sector, (int)lOEntry.Length) ?? throw new InvalidDataException(lOEntry.Name + " lies past the image's end");
                File.WriteAllBytes(lsTo, lyBytes);
            }
        }

        public void Dispose()
        {
            mOFile.Dispose();
        }

        /// <summary>The user bytes of consecutive sectors; null when the image ends first.</summary>
        private byte[] fRead(long piSector, int piLength)
        {
            byte[] lyBytes = new byte[piLength];
            int liDone = 0;
            for (long liSector = piSector; liDone < piLength; liSector++)
            {
                long llAt = liSector * miSectorBytes + miHeaderBytes;
                int liWant = Math.Min(UserBytes, piLength - liDone);
                if (llAt + liWant > mOFile.Length) { return null; }
                mOFile.Position = llAt;
                int liRead = 0;
                while (liRead < liWant)
                {
                    int liGot = mOFile.Read(lyBytes, liDone + liRead, liWant - liRead);
                    if (liGot <= 0) { return null; }
                    liRead += liGot;
                }
                liDone += liWant;
            }
            return lyBytes;
        }

        /// <summary>A directory record: extent and length little-endian, flag 2 a folder, the name without ";1" and a bare final dot.</summary>
        private static Entry fEntry(byte[] pyRecord, int piAt)
        {
            int liNameLength = pyRecord[piAt + 32];
            string lsName = null;
            // Names 0 and 1 are the folder itself and its parent.
            if (!(liNameLength == 1 && pyRecord[piAt + 33] <= 1))
            {
                lsName = Encoding.ASCII.GetString(pyRecord, piAt + 33, liNameLength);
                int liVersion = lsName.IndexOf(';');
                if (liVersion >= 0) { lsName = lsName.Substring(0, liVersion); }
                lsName = lsName.TrimEnd('.');
            }
            return new Entry
            {
                Name = lsName,
                IsFolder = (pyRecord[piAt + 25] & 2) != 0,
                Sector = BinaryPrimitives.ReadUInt32LittleEndian(pyRecord.AsSpan(piAt + 2)),
                Length = BinaryPrimitives.ReadUInt32LittleEndian(pyRecord.AsSpan(piAt + 10)),
            };
        }
    }
}
