using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// A creature's picture: the frame its brain last showed, from the creature art in CRIT beside
/// the data folder, turned to the side of the creature the view sees. Idling and walking are
/// drawn from eight sides (their slots run in eights, the fourth of each facing the view); the
/// other animations from the front. The picture stands on the body's billboard, its hotspot on
/// the floor.
/// </summary>
public sealed class UWCritterAnimator : MonoBehaviour
{
    /// <summary>From this animation on the slots run in eights, one for each side.</summary>
    private const int FirstTurningAnimation = UWCritterBrain.AnimationIdle;

    /// <summary>The side that faces the view.</summary>
    private const int FrontSide = 4;

    private static readonly Dictionary<string, Texture2D> msOPictures = new Dictionary<string, Texture2D>();

    private int miAnimation = -1;
    private int miFrame;
    private string msShown;
    private Mesh mOQuad;

    /// <summary>The art slot shown; -1 before the first.</summary>
    public int CurrentSlot { get; private set; } = -1;

    /// <summary>The frame shown within the slot's run.</summary>
    public int CurrentFrameInSegment { get; private set; }

    /// <summary>Shows an animation's frame; the side is worked out again each frame as the view moves.</summary>
    public void ShowMotion(int piAnimation, int piFrame)
    {
        miAnimation = piAnimation;
        miFrame = piFrame;
        fShow();
    }

    private void LateUpdate()
    {
        if (miAnimation >= 0)
        {
            fShow();
        }
    }

    /// <summary>The side of the creature the view sees, 0 to 7; FrontSide when it looks at the view.</summary>
    private int fSide()
    {
        Camera lOCamera = Camera.main;
        UWCritter lOCritter = GetComponent<UWCritter>();
        if (lOCamera == null || lOCritter == null)
        {
            return FrontSide;
        }
        int liToView = ((UWCritter.DirectionToHeading(lOCamera.transform.position - transform.position) + 4096) >> 13) & 7;
        return (lOCritter.FacingEighth - liToView + FrontSide) & 7;
    }

    private void fShow()
    {
        UWEntityInfo lOInfo = GetComponent<UWEntityInfo>();
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        DataImport lOData = lOLoader != null ? lOLoader.UWDataImporter : null;
        if (lOInfo == null || lOInfo.ObjectData == null || lOData == null || lOData.GameData == null)
        {
            return;
        }
        int liType = lOInfo.ObjectData.ID - UWObjectIds.FirstCreature;
        int liSide = fSide();
        UWCritterArtUw2 lOArtUw2 = lOData.GameData.CritterArtUw2;
        Picture lOPicture = lOArtUw2 != null
            ? fPictureUw2(lOArtUw2, lOData, lOInfo.ObjectData as UWNpc, liType, liSide)
            : fPictureUw1(lOData, liType, liSide);
        if (lOPicture == null || lOPicture.Key == msShown)
        {
            return;
        }
        msShown = lOPicture.Key;
        fPlace(lOPicture);
    }

    // ---- the picture on the billboard ----

    private sealed class Picture
    {
        public string Key;
        public Texture2D Texture;
        public int HotspotX;
        public int HotspotY;
    }

    /// <summary>Puts the picture on the body's quad, sized to it and standing on its hotspot.</summary>
    private void fPlace(Picture pOPicture)
    {
        MeshRenderer lORenderer = GetComponent<MeshRenderer>();
        MeshFilter lOFilter = GetComponent<MeshFilter>();
        if (lORenderer == null || lOFilter == null || lORenderer.sharedMaterial == null)
        {
            return;
        }
        if (mOQuad == null)
        {
            mOQuad = new Mesh { name = "Critter" };
            mOQuad.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
            lOFilter.sharedMesh = mOQuad;
        }
        float lfScale = UWObjectSpawner.WorldPerPixel * UWCritterArtUw2.CreaturePixelScale;
        Texture2D lOTexture = pOPicture.Texture;
        float lfLeft = -pOPicture.HotspotX * lfScale;
        float lfRight = (lOTexture.width - pOPicture.HotspotX) * lfScale;
        float lfBottom = -(lOTexture.height - pOPicture.HotspotY) * lfScale;
        float lfTop = pOPicture.HotspotY * lfScale;
        mOQuad.vertices = new[] { new Vector3(lfLeft, lfBottom, 0f), new Vector3(lfRight, lfBottom, 0f), new Vector3(lfRight, lfTop, 0f), new Vector3(lfLeft, lfTop, 0f) };
        mOQuad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        mOQuad.RecalculateBounds();
        lORenderer.sharedMaterial.mainTexture = lOTexture;
    }

    /// <summary>Pixels through a small palette into the game's first palette, 0 seen through; rows from the top.</summary>
    private static Texture2D fTexture(string psName, byte[] pyPixels, int piWidth, int piHeight, byte[] pyAux, DataImport pOData)
    {
        UWPalette lOPalette = pOData.Palettes.GetPalette(0);
        Color32[] laColours = new Color32[piWidth * piHeight];
        for (int liY = 0; liY < piHeight; liY++)
        {
            for (int liX = 0; liX < piWidth; liX++)
            {
                int liValue = pyPixels[liY * piWidth + liX];
                int liIndex = pyAux != null ? (liValue < pyAux.Length ? pyAux[liValue] : 0) : liValue;
                UWColor32 lOColour = lOPalette.GetUWColor(liIndex);
                laColours[(piHeight - 1 - liY) * piWidth + liX] = liValue == 0 ? new Color32(0, 0, 0, 0) : new Color32(lOColour.R, lOColour.G, lOColour.B, 255);
            }
        }
        Texture2D lOTexture = new Texture2D(piWidth, piHeight, TextureFormat.RGBA32, false) { name = psName, filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        lOTexture.SetPixels32(laColours);
        lOTexture.Apply();
        return lOTexture;
    }

    private static int fSlot(int piAnimation, int piSide)
    {
        return piAnimation >= FirstTurningAnimation ? (piAnimation & ~7) + piSide : piAnimation;
    }

    // ---- the second game's art ----

    private Picture fPictureUw2(UWCritterArtUw2 pOArt, DataImport pOData, UWNpc pONpc, int piType, int piSide)
    {
        int liMap = pOArt.MapOf(piType);
        if (!pOArt.IsLoaded || liMap == UWCritterArtUw2.NoMap)
        {
            return null;
        }
        // The sequence, side and frame wrap into the art's eights.
        int liLength = Mathf.Max(1, pOArt.SequenceLength(liMap, miAnimation & 7));
        int liFrame = pOArt.PictureFor(piType, miAnimation, piSide, miFrame % liLength);
        CurrentSlot = miAnimation & 7;
        CurrentFrameInSegment = miFrame % liLength;
        UWCritterArtUw2.Frame lOFrame = liFrame == UWCritterArtUw2.NoPicture ? null : pOArt.GetFrame(liMap, liFrame);
        UWCritterArtUw2.Page lOPage = pOArt.GetPage(liMap, pOArt.PageOfFrame(liMap, liFrame));
        if (lOFrame == null || lOFrame.Pixels == null || lOPage == null)
        {
            return null;
        }
        int liPalette = pOArt.DrawPaletteOf(piType, UWCritterArtUw2.GoalOf(pONpc)) & (UWCritterArtUw2.PaletteCount - 1);
        string lsKey = "2/" + liMap + "/" + liFrame + "/" + liPalette;
        if (!msOPictures.TryGetValue(lsKey, out Texture2D lOTexture))
        {
            lOTexture = fTexture("Critter " + lsKey, lOFrame.Pixels, lOFrame.Width, lOFrame.Height, lOPage.Palettes[liPalette], pOData);
            msOPictures[lsKey] = lOTexture;
        }
        return new Picture { Key = lsKey, Texture = lOTexture, HotspotX = lOFrame.HotspotX, HotspotY = lOFrame.HotspotY };
    }

    // ---- the first game's art ----

    private Picture fPictureUw1(DataImport pOData, int piType, int piSide)
    {
        Uw1Art lOArt = Uw1Art.For(pOData.GameData.DataPath);
        if (!lOArt.TryGetType(piType, out int liAnimation, out int liAux))
        {
            return null;
        }
        int liSlot = fSlot(miAnimation, piSide);
        if (!lOArt.TryGetFrame(liAnimation, liSlot, miFrame, out Uw1Page lOPage, out int liFrame, out int liInRun))
        {
            return null;
        }
        CurrentSlot = liSlot;
        CurrentFrameInSegment = liInRun;
        string lsKey = "1/" + liAnimation + "/" + lOPage.Number + "/" + liFrame + "/" + liAux;
        if (!msOPictures.TryGetValue(lsKey, out Texture2D lOTexture))
        {
            Uw1Frame lOFrame = lOPage.Frames[liFrame];
            byte[] lyAux = liAux < lOPage.AuxPalettes.Count ? lOPage.AuxPalettes[liAux] : null;
            lOTexture = fTexture("Critter " + lsKey, lOFrame.Pixels, lOFrame.Width, lOFrame.Height, lyAux, pOData);
            msOPictures[lsKey] = lOTexture;
        }
        Uw1Frame lOShown = lOPage.Frames[liFrame];
        return new Picture { Key = lsKey, Texture = lOTexture, HotspotX = lOShown.HotspotX, HotspotY = lOShown.HotspotY };
    }

    private sealed class Uw1Frame
    {
        public int Width;
        public int Height;
        public int HotspotX;
        public int HotspotY;
        public byte[] Pixels;
    }

    /// <summary>
    /// One page of a first-game animation (CRIT/CRnnPAGE.Nmm, nn in octal): the slots it holds
    /// (the first and how many, each naming a run or 255), the runs of eight frame numbers (255
    /// ends a run), the small palettes of 32 colours, and the frames at the offsets that follow
    /// (width, height, hotspot, format 6 for 5-bit runs else 4-bit, a length word, the packed
    /// pixels).
    /// </summary>
    private sealed class Uw1Page
    {
        public int Number;
        public int FirstSlot;
        public byte[] Slots = new byte[0];
        public readonly List<byte[]> Runs = new List<byte[]>();
        public readonly List<byte[]> AuxPalettes = new List<byte[]>();
        public readonly List<Uw1Frame> Frames = new List<Uw1Frame>();

        public static Uw1Page Read(byte[] pyData, int piNumber)
        {
            Uw1Page lOPage = new Uw1Page { Number = piNumber, FirstSlot = pyData[0] };
            int liAt = 2;
            lOPage.Slots = new byte[pyData[1]];
            System.Array.Copy(pyData, liAt, lOPage.Slots, 0, lOPage.Slots.Length);
            liAt += lOPage.Slots.Length;
            int liRuns = pyData[liAt++];
            for (int liRun = 0; liRun < liRuns; liRun++, liAt += 8)
            {
                byte[] lyRun = new byte[8];
                System.Array.Copy(pyData, liAt, lyRun, 0, 8);
                lOPage.Runs.Add(lyRun);
            }
            int liPalettes = pyData[liAt++];
            for (int liPalette = 0; liPalette < liPalettes; liPalette++, liAt += 32)
            {
                byte[] lyPalette = new byte[32];
                System.Array.Copy(pyData, liAt, lyPalette, 0, 32);
                lOPage.AuxPalettes.Add(lyPalette);
            }
            int liFrames = pyData[liAt];
            liAt += 2;
            for (int liFrame = 0; liFrame < liFrames; liFrame++)
            {
                int liOffset = UWBinary.Read16(pyData, liAt + liFrame * 2);
                if (liOffset + 7 > pyData.Length)
                {
                    lOPage.Frames.Add(null);
                    continue;
                }
                Uw1Frame lOFrame = new Uw1Frame
                {
                    Width = pyData[liOffset],
                    Height = pyData[liOffset + 1],
                    HotspotX = pyData[liOffset + 2],
                    HotspotY = pyData[liOffset + 3],
                };
                int liBits = pyData[liOffset + 4] == UWCritterArtUw2.FormatFiveBitRuns ? 5 : 4;
                lOFrame.Pixels = UWRleDecoder.Decode(pyData, liOffset + 7, liBits, lOFrame.Width * lOFrame.Height);
                lOPage.Frames.Add(lOFrame);
            }
            return lOPage;
        }
    }

    /// <summary>The first game's creature art, read once per data folder: ASSOC.ANM and the pages as they are needed.</summary>
    private sealed class Uw1Art
    {
        private const int LastPage = 7;

        private static Uw1Art msOCurrent;

        private readonly string msDataPath;
        private readonly string msCritPath;
        private readonly byte[] myTypes;
        private readonly Dictionary<int, List<Uw1Page>> mOPages = new Dictionary<int, List<Uw1Page>>();

        public static Uw1Art For(string psDataPath)
        {
            if (msOCurrent == null || msOCurrent.msDataPath != psDataPath)
            {
                msOCurrent = new Uw1Art(psDataPath);
            }
            return msOCurrent;
        }

        private Uw1Art(string psDataPath)
        {
            msDataPath = psDataPath;
            string lsRoot = Path.GetDirectoryName((psDataPath ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) ?? string.Empty;
            msCritPath = Path.Combine(lsRoot, "CRIT");
            string lsAssoc = Path.Combine(msCritPath, UWCritterAnimations.AssociationFile);
            int liTypesAt = UWCritterAnimations.NameCount * UWCritterAnimations.NameSize;
            byte[] lyData = File.Exists(lsAssoc) ? File.ReadAllBytes(lsAssoc) : null;
            if (lyData != null && lyData.Length >= liTypesAt + UWCritterAnimations.TypeCount * 2)
            {
                myTypes = new byte[UWCritterAnimations.TypeCount * 2];
                System.Array.Copy(lyData, liTypesAt, myTypes, 0, myTypes.Length);
            }
        }

        /// <summary>The animation a creature type draws with and its small palette.</summary>
        public bool TryGetType(int piType, out int piAnimation, out int piAux)
        {
            piAnimation = piAux = 0;
            if (myTypes == null || piType < 0 || piType >= UWCritterAnimations.TypeCount)
            {
                return false;
            }
            piAnimation = myTypes[piType * 2];
            piAux = myTypes[piType * 2 + 1];
            return true;
        }

        /// <summary>The frame of a slot's run (wrapping at the run's end) and the page that holds it.</summary>
        public bool TryGetFrame(int piAnimation, int piSlot, int piFrame, out Uw1Page pOPage, out int piPageFrame, out int piInRun)
        {
            piPageFrame = piInRun = 0;
            foreach (Uw1Page lOPage in fPages(piAnimation))
            {
                pOPage = lOPage;
                int liAt = piSlot - lOPage.FirstSlot;
                if (liAt < 0 || liAt >= lOPage.Slots.Length || lOPage.Slots[liAt] >= lOPage.Runs.Count)
                {
                    continue;
                }
                byte[] lyRun = lOPage.Runs[lOPage.Slots[liAt]];
                int liLength = 0;
                while (liLength < lyRun.Length && lyRun[liLength] != 255) liLength++;
                if (liLength == 0)
                {
                    continue;
                }
                piInRun = ((piFrame % liLength) + liLength) % liLength;
                piPageFrame = lyRun[piInRun];
                return piPageFrame < lOPage.Frames.Count && lOPage.Frames[piPageFrame] != null;
            }
            pOPage = null;
            return false;
        }

        private List<Uw1Page> fPages(int piAnimation)
        {
            if (mOPages.TryGetValue(piAnimation, out List<Uw1Page> lOPages))
            {
                return lOPages;
            }
            lOPages = new List<Uw1Page>();
            for (int liPage = 0; liPage <= LastPage; liPage++)
            {
                string lsFile = Path.Combine(msCritPath, "CR" + System.Convert.ToString(piAnimation, 8).PadLeft(2, '0') + "PAGE.N" + liPage.ToString("00"));
                if (!File.Exists(lsFile))
                {
                    break;
                }
                try
                {
                    lOPages.Add(Uw1Page.Read(File.ReadAllBytes(lsFile), liPage));
                }
                catch (System.IndexOutOfRangeException)
                {
                    Debug.LogWarning("UWCritterAnimator: " + lsFile + " is cut short.");
                    break;
                }
            }
            mOPages[piAnimation] = lOPages;
            return lOPages;
        }
    }
}
