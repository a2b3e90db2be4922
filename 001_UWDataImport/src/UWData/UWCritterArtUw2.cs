using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData;

/// <summary>
/// Creature pictures for UW2, read from the CRIT folder: AS.AN maps each of the 64
/// object types onto a sprite map and a palette set; CR.AN holds, per map, 8 sequences
/// of 64 bytes (8 angles of 8 frame numbers); PG.MP gives the highest frame number on
/// each of a map's 8 pages; each CRmm.0p page is four 32-byte palettes followed by a
/// table of 256 frame offsets. A frame is packed as runs of 5 bits (format 6) or
/// 4 bits (format 8).
/// </summary>
public sealed class UWCritterArtUw2
{
    public const string AssociationFile  = "AS.AN";
    public const string SequenceFile     = "CR.AN";
    public const string PageMapFile      = "PG.MP";
    public const int    TypeCount        = 64;
    public const int    MapCount         = 32;
    public const int    SequenceCount    = 8;
    public const int    AngleCount       = 8;
    public const int    AngleSize        = 8;     // frame numbers per angle
    public const int    SequenceSize     = 64;
    public const int    PagesPerMap      = 8;
    public const int    SequenceLengthByte = 7;   // frames per direction in CR.AN
    public const int    PaletteSize      = 32;
    public const int    PaletteCount     = 4;
    public const int    FrameTableOffset = 128;   // frame N's location is the word at 128 + 2*N
    public const int    FrameNumbers     = 256;
    public const int    NoMap            = 255;
    public const int    FormatFiveBitRuns = 6;
    public const int    FormatFourBitRuns = 8;
    public const int    FrameHeaderSize  = 7;     // width, height, hotspot x and y, format; pixel data follows

    private readonly string  msCritPath;
    private readonly byte[]? myAssociations;     // 128 bytes: {map, palette set} per type
    private readonly byte[]? mySequences;        // 32 * 8 * 64 bytes: 8 angles of 8 frame numbers per sequence
    private readonly byte[]? myPageMap;          // 32 * 8 bytes: highest frame number on each page

    public const int   CreatureScale      = 24;
    public const int   ObjectScaleX       = 32;
    public const float CreaturePixelScale = 0.75f;

    public bool IsLoaded { get; }

    public UWCritterArtUw2(string psDataPath)
    {
        // TrimEnd makes a path given with a trailing separator still yield its parent, so CRIT is
        // looked up beside the data folder, not inside it.
        string lsGameRoot = Path.GetDirectoryName(psDataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))!;
        msCritPath     = Path.Combine(lsGameRoot, "CRIT");
        myAssociations = fRead(AssociationFile, TypeCount * 2);
        mySequences    = fRead(SequenceFile, MapCount * PagesPerMap * SequenceSize);
        myPageMap      = fRead(PageMapFile, MapCount * PagesPerMap);
        // The accessors below index these arrays without checking, so callers must test IsLoaded
        // first; only MapOf and PaletteOf guard themselves.
        IsLoaded       = myAssociations != null && mySequences != null && myPageMap != null;
    }

    private byte[]? fRead(string psName, int piLength)
    {
        string lsPath = Path.Combine(msCritPath, psName);
        if (!File.Exists(lsPath))
            return null;
        byte[] lyData = File.ReadAllBytes(lsPath);
        // A file shorter than the expected size counts as missing, while a longer one is accepted
        // as is.
        return lyData.Length >= piLength ? lyData : null;
    }

    /// <summary>Sprite map of an object type, or 255 if the object type has no picture.</summary>
    public int MapOf(int piType)
        => IsLoaded && piType >= 0 && piType < TypeCount ? myAssociations![piType * 2] : NoMap;

    public int PaletteOf(int piType)
        => IsLoaded && piType >= 0 && piType < TypeCount ? myAssociations![piType * 2 + 1] : 0;

    /// <summary>Highest frame number on a page of a map.</summary>
    public int LastFrameOfPage(int piMap, int piPage)
        => myPageMap![piMap * PagesPerMap + piPage];

    public int PageOfFrame(int piMap, int piFrame)
    {
        // The last page takes every frame above page 6's limit, so its own limit is never read.
        // With page limits 20 and 40, frame 30 lands on page 1.
        for (int i = 0; i < PagesPerMap - 1; i++)
            if (piFrame <= LastFrameOfPage(piMap, i))
                return i;
        return PagesPerMap - 1;
    }

    /// <summary>Frames per direction in a (map, sequence) entry: byte 7 of its 64 bytes.</summary>
    public int SequenceLength(int piMap, int piSequence)
        => mySequences![(piMap * PagesPerMap + piSequence) * SequenceSize + SequenceLengthByte];

    public byte[] SequenceBytes(int piMap, int piSequence, int piAngle)
    {
        byte[] lyBytes = new byte[AngleSize];
        // Sequences per map and pages per map are both 8, so PagesPerMap serves as the sequence
        // stride. Map 2, sequence 3, angle 5 starts at (2*8+3)*64 + 5*8 = 1256.
        Array.Copy(mySequences!, (piMap * PagesPerMap + piSequence) * SequenceSize + piAngle * AngleSize, lyBytes, 0, AngleSize);
        return lyBytes;
    }

    /// <summary>Page file name for a (map, page) pair, e.g. map 37, page 2 = "CR45.02".</summary>
    public static string PageFileName(int piMap, int piPage)
        => "CR" + (char)('0' + ((piMap >> 3) & 7)) + (char)('0' + (piMap & 7)) + ".0" + (char)('0' + (piPage & 7));

    /// <summary>A page is cached even when the file is missing.</summary>
    public Page? GetPage(int piMap, int piPage)
    {
        // The key is unique because the page number stays below 8.
        int liKey = piMap * PagesPerMap + piPage;
        if (mOPages.TryGetValue(liKey, out Page? loPage))
            return loPage;
        string lsPath = Path.Combine(msCritPath, PageFileName(piMap, piPage));
        loPage = File.Exists(lsPath) ? ReadPage(File.ReadAllBytes(lsPath)) : null;
        // A missing file is cached as null, so it is looked up only once per instance.
        mOPages[liKey] = loPage;
        return loPage;
    }

    /// <summary>The frame, wherever it lives on its map's page chain; null if it is not stored.</summary>
    public Frame? GetFrame(int piMap, int piFrame)
    {
        Page? lo = GetPage(piMap, PageOfFrame(piMap, piFrame));
        return lo != null && lo.Frames.TryGetValue(piFrame, out Frame? loFrame) ? loFrame : null;
    }

    /// <summary>The frame number an object's type, sequence, view and frame pick out.</summary>
    public int PictureFor(int piType, int piSequence, int piView, int piFrame)
    {
        int liMap = MapOf(piType);
        // Sequence, view and frame wrap into 0..7 instead of failing, and a type with no map
        // yields 255, the same value as NoPicture.
        return liMap == NoMap ? NoMap : SequenceBytes(liMap, piSequence & 7, piView & (AngleCount - 1))[piFrame & 7];
    }

    public static int SequenceOf(UWNpc? pONpc)
        => pONpc == null || pONpc.RawNpcBytes == null ? 0 : pONpc.RawNpcBytes[13] & 63;

    public const int NoPicture = 255;
    public const int StoneGoal = 0xF;

    public static int GoalOf(UWNpc? pONpc)
        => pONpc == null || pONpc.RawNpcBytes == null ? 0 : UWBinary.Read16(pONpc.RawNpcBytes, 3) & StoneGoal;

    public static int FrameOf(UWNpc? pONpc)
        => pONpc == null || pONpc.RawNpcBytes == null ? 0 : (UWBinary.Read16(pONpc.RawNpcBytes, 3) >> 12) & 0xF;

    // Goal 0xF draws with palette 3; every other goal uses the type's palette set.
    public const int StonePalette = 3;

    public int DrawPaletteOf(int piType, int piGoal)
        => piGoal == StoneGoal ? StonePalette : PaletteOf(piType);

    /// <summary>
    /// Page layout: four 32-byte palettes, then 256 frame offsets at 128, each pointing
    /// at a frame header within the page. Formats 6 and 8 are run-length packed; frames
    /// of any other format carry no pixels.
    /// </summary>
    public static Page ReadPage(byte[] pyData)
    {
        // The page must hold at least the 128 palette bytes, or Array.Copy throws.
        Page loPage = new Page { Palettes = new byte[PaletteCount][] };
        for (int i = 0; i < PaletteCount; i++)
        {
            loPage.Palettes[i] = new byte[PaletteSize];
            Array.Copy(pyData, i * PaletteSize, loPage.Palettes[i], 0, PaletteSize);
        }
        // Both bytes of an entry must lie inside the data, so a short page just ends the table
        // early.
        for (int liFrame = 0; liFrame < FrameNumbers && FrameTableOffset + 2 * liFrame + 1 < pyData.Length; liFrame++)
        {
            int liOffset = UWBinary.Read16(pyData, FrameTableOffset + 2 * liFrame);
            // An offset of 0 marks an unused frame number, and a header that would run past the
            // end is skipped.
            if (liOffset == 0 || liOffset + FrameHeaderSize > pyData.Length)
                continue;
            Frame loFrame = new Frame
            {
                Width    = pyData[liOffset],
                Height   = pyData[liOffset + 1],
                HotspotX = pyData[liOffset + 2],
                HotspotY = pyData[liOffset + 3],
                Format   = pyData[liOffset + 4],
            };
            if (loFrame.Format == FormatFiveBitRuns || loFrame.Format == FormatFourBitRuns)
                loFrame.Pixels = UWRleDecoder.Decode(pyData, liOffset + FrameHeaderSize,
                    loFrame.Format == FormatFiveBitRuns ? 5 : 4, loFrame.Width * loFrame.Height);
            loPage.Frames[liFrame] = loFrame;
        }
        return loPage;
    }

    public sealed class Frame
    {
        public int    Width;
        public int    Height;
        public int    HotspotX;
        public int    HotspotY;
        public int    Format;
        public byte[]? Pixels;
    }

    public sealed class Page
    {
        public byte[][]                       Palettes = null!;
        public readonly Dictionary<int, Frame> Frames  = new Dictionary<int, Frame>();
    }

    private readonly Dictionary<int, Page?> mOPages = new Dictionary<int, Page?>();
}
