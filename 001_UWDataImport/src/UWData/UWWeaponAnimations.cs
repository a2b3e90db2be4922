using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The weapons in the hand. The first game: WEAPONS.GR holds 28 pictures for each of the four
    /// kinds (sword, axe, mace, fist), the right hand's 112 first; WEAPONS.DAT gives each
    /// picture's place, all the x bytes and then all the y bytes. The second game: WEAP.DAT holds
    /// eight records, the left hand's four kinds first, each a picture count, the frames of the
    /// three swings, 36 step bytes (nine to a swing, then the ready steps; the low five bits a
    /// picture, the top three flags) and the 31 x and 31 y bytes of its pictures.
    /// </summary>
    public sealed class UWWeaponAnimations
    {
        public const int KindsPerHand = 4;
        /// <summary>Where the left hand's pictures begin, as UWPictureExtensions.Uw1LeftHand says.</summary>
        public const int LeftHandFirst = 112;
        public const int Uw2Pictures = 31;
        public const int Uw2Steps = 36;
        public const int Uw2RecordSize = 1 + 3 + Uw2Steps + Uw2Pictures * 2;
        public const int Uw2RecordCount = 8;

        /// <summary>One kind in one hand of the second game.</summary>
        public sealed class Uw2Record
        {
            public int PictureCount;
            public int[] FrameTotals = new int[3];
            public byte[] Steps = new byte[Uw2Steps];
            public int[] X = new int[Uw2Pictures];
            public int[] Y = new int[Uw2Pictures];
        }

        private readonly Dictionary<WeaponTypes, UWWeaponAnimation> mOAnimations = new Dictionary<WeaponTypes, UWWeaponAnimation>();

        public UWWeaponAnimations(string psPath, List<UWTexture> pOPictures, UWGame peGame)
        {
            List<UWTexture> lOPictures = pOPictures ?? new List<UWTexture>();
            Black = fDarkest(lOPictures);
            string lsPath = psPath ?? string.Empty;
            if (peGame == UWGame.Uw2)
            {
                Uw2Records = fReadUw2(Path.Combine(lsPath, "WEAP.DAT"));
                return;
            }
            byte[] lyPlaces = fRead(Path.Combine(lsPath, "WEAPONS.DAT"));
            int liCount = lyPlaces == null ? 0 : lyPlaces.Length / 2;
            List<WeaponCoordinate> lOPlaces = new List<WeaponCoordinate>();
            for (int liAt = 0; liAt < liCount; liAt++)
            {
                lOPlaces.Add(new WeaponCoordinate(lyPlaces[liAt], lyPlaces[liCount + liAt]));
            }
            // Right-handed kinds 0 to 3, then the left-handed ones from 112.
            for (int liKind = 0; liKind < KindsPerHand * 2; liKind++)
            {
                int liFirst = (liKind / KindsPerHand) * LeftHandFirst + (liKind % KindsPerHand) * UWWeaponAnimation.Pictures;
                mOAnimations[(WeaponTypes)liKind] = new UWWeaponAnimation(lOPictures, lOPlaces, liFirst);
            }
        }

        /// <summary>The second game's records; null for the first game or without WEAP.DAT.</summary>
        public List<Uw2Record> Uw2Records { get; }

        /// <summary>The darkest palette index the weapon pictures draw with; 0 when they draw none.</summary>
        public byte Black { get; }

        /// <summary>A weapon kind's animation; the first game only, and null for no weapon.</summary>
        public UWWeaponAnimation GetWeaponAnimation(WeaponTypes peWeapon)
        {
            return mOAnimations.TryGetValue(peWeapon, out UWWeaponAnimation lOAnimation) ? lOAnimation : null;
        }

        private static byte[] fRead(string psFile)
        {
            return File.Exists(psFile) ? File.ReadAllBytes(psFile) : null;
        }

        private static List<Uw2Record> fReadUw2(string psFile)
        {
            byte[] lyData = fRead(psFile);
            if (lyData == null) return null;
            List<Uw2Record> lORecords = new List<Uw2Record>();
            for (int liAt = 0; liAt + Uw2RecordSize <= lyData.Length && lORecords.Count < Uw2RecordCount; liAt += Uw2RecordSize)
            {
                Uw2Record lORecord = new Uw2Record { PictureCount = System.Math.Min(Uw2Pictures, (int)lyData[liAt]) };
                for (int liSwing = 0; liSwing < 3; liSwing++) lORecord.FrameTotals[liSwing] = lyData[liAt + 1 + liSwing];
                System.Array.Copy(lyData, liAt + 4, lORecord.Steps, 0, Uw2Steps);
                for (int liPicture = 0; liPicture < Uw2Pictures; liPicture++)
                {
                    lORecord.X[liPicture] = lyData[liAt + 4 + Uw2Steps + liPicture];
                    lORecord.Y[liPicture] = lyData[liAt + 4 + Uw2Steps + Uw2Pictures + liPicture];
                }
                lORecords.Add(lORecord);
            }
            return lORecords;
        }

        private static byte fDarkest(List<UWTexture> pOPictures)
        {
            int liBest = int.MaxValue;
            byte lyBest = 0;
            foreach (UWTexture lOPicture in pOPictures)
            {
                if (lOPicture == null || lOPicture.Palettes == null || lOPicture.Palettes.Count == 0) continue;
                UWPalette lOPalette = lOPicture.Palettes.GetPalette(lOPicture.MainPaletteIndex);
                foreach (byte lyIndex in lOPicture.GetMainPaletteIndices())
                {
                    if (lyIndex == 0) continue;
                    UWColor32 lOColour = lOPalette.GetUWColor(lyIndex);
                    int liLight = lOColour.R * 3 + lOColour.G * 6 + lOColour.B;
                    if (liLight < liBest)
                    {
                        liBest = liLight;
                        lyBest = lyIndex;
                    }
                }
                // The first picture that draws anything decides.
                if (liBest != int.MaxValue) break;
            }
            return lyBest;
        }
    }
}
