using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    // One game's loaded resources: every file of the data set, parsed once, behind one handle.
    // The start square and height are read on request from the data folder.
    public sealed class UWGameData
    {
        /// <summary>
        /// Never null; the constructor throws without a profile.
        /// </summary>
        public IUWGameProfile Profile { get; }

        // The folder the data was read from.
        public string DataPath { get; }

        // The start height on the tile at (x, y); UW1 only.
        public bool TryGetStartHeight(int piX, int piY, out int piZ)
        {
            return TryReadStartHeight(DataPath, Profile, piX, piY, out piZ);
        }

        // The start height, read from the first level's tile at (x, y) in LEV.ARK. False when the
        // game is not UW1 or the file is missing or unreadable.
        public static bool TryReadStartHeight(string psDataPath, IUWGameProfile pOProfile, int piX, int piY, out int piZ)
        {
            piZ = 0;
            string sLevArk = string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, "LEV.ARK");
            // The checks short-circuit, so LEV.ARK is read only for UW1 with an existing file.
            if (pOProfile == null || pOProfile.Game != UWGame.Uw1 || sLevArk == null || !File.Exists(sLevArk)
                || !UWStartSquare.TryReadFirstLevelTile(File.ReadAllBytes(sLevArk), piX, piY, out int iNibble, out int iHeight)) return false;

            piZ = UWStartSquare.HeightOnTile(iNibble, iHeight);
            return true;
        }

        // The start square, read once and then remembered; false when it could not be read.
        public bool TryGetStartSquare(out int piX, out int piY)
        {
            // The flag is set before reading, so a failed read is not retried and leaves both
            // coordinates at -1.
            if (!mbStartRead)
            {
                mbStartRead = true;
                if (TryReadStartSquare(DataPath, Profile, out int iX, out int iY)) { miStartX = iX; miStartY = iY; }
            }
            piX = miStartX;
            piY = miStartY;
            // -1 marks a start square that could not be read.
            return miStartX >= 0;
        }

        // The start square as the UW1 executable in the folder above the data folder holds it.
        public static bool TryReadStartSquare(string psDataPath, IUWGameProfile pOProfile, out int piX, out int piY)
        {
            piX = -1;
            piY = -1;
            if (pOProfile == null || pOProfile.Game != UWGame.Uw1 || string.IsNullOrEmpty(psDataPath)) return false;

            // Trimming keeps a trailing separator from making GetDirectoryName return the data
            // folder itself: "game/DATA/" gives "game".
            string sParent = Path.GetDirectoryName(psDataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // GetDirectoryName gives null for a root path, and then there is no executable to
            // read.
            string sExe = sParent != null ? Path.Combine(sParent, pOProfile.Executable) : null;
            return sExe != null && File.Exists(sExe) && UWStartSquare.TryRead(File.ReadAllBytes(sExe), out piX, out piY);
        }

        public UWPalettes Palettes { get; }
        public UWLightLevels LightLevels { get; }
        public UWTextures Textures { get; }
        public UWStrings Strings { get; }
        public UWWeaponAnimations WeaponAnimations { get; }
        public UWWearables Wearables { get; }
        public UWCursors Cursors { get; }
        public UWPowerGem PowerGem { get; }
        public UWFlasks Flasks { get; }
        public UWObjectProperties ObjectProperties { get; }
        public UWCommonObjectProperties CommonObjectProperties { get; }
        public UWObjectClassProperties ObjectClassProperties { get; }
        public UWCritterAnimations CritterAnimations { get; }

        // UW2's critter art; null for UW1.
        public UWCritterArtUw2 CritterArtUw2 { get; }
        public UWConversations Conversations { get; }
        public UWTerrain Terrain { get; }
        public UWFonts Fonts { get; }
        public UWObjectCombining ObjectCombining { get; }
        public UWTransparencyTables TransparencyTables { get; }
        public UWShades Shades { get; }
        public UWMiscDataFiles MiscDataFiles { get; }
        public UWDataImport.Audio.UWSound Sound { get; }

        // The grammar of the loaded text pack; English when none is loaded.
        public IUWGrammar Grammar { get; private set; } = UWGrammar.English;

        public UWGameTextPack GameText { get; private set; }

        public string GameTextFile { get; private set; }

        // Rereads the bank from STRINGS.PAK, loads the text pack over it when one is named, and
        // puts each block's strings into the loaded bank in place, adding the blocks it lacks.
        // False when the bank cannot be read.
        public bool UseGameText(string psGameTextFile, out UWGameTextPack pOPack)
        {
            pOPack = null;
            UWStrings oGraph;
            // A read or parse failure returns before anything here has changed.
            try { oGraph = new UWStrings(File.ReadAllBytes(Path.Combine(DataPath, "STRINGS.PAK"))); }
            catch (Exception) { return false; }

            // The pack loads over the fresh bank, so its text is what is copied below.
            if (!string.IsNullOrEmpty(psGameTextFile)) pOPack = UWGameTextPack.Load(psGameTextFile, oGraph);

            foreach (KeyValuePair<int, UWStringBlock> oPackBlock in oGraph.Blocks)
            {
                // Existing blocks keep their identity and only their string lists are refilled, so
                // references held to them see the new text. Blocks missing from the fresh bank
                // stay as they were.
                if (Strings.Blocks.TryGetValue(oPackBlock.Key, out UWStringBlock oOwn) && oOwn != null && oOwn.Strings != null)
                {
                    oOwn.Strings.Clear();
                    oOwn.Strings.AddRange(oPackBlock.Value.Strings);
                }
                else Strings.Blocks[oPackBlock.Key] = oPackBlock.Value;
            }
            // State changes only after a successful reread. Without a pack, Grammar returns to
            // English.
            GameTextFile = psGameTextFile;
            GameText = pOPack;
            Grammar = pOPack != null ? UWGrammar.For(UWGrammar.CodeOfPackFile(psGameTextFile)) : UWGrammar.English;
            return true;
        }

        public string GetTextureDescription(int piTextureIndex)
        {
            // These getters do no range check: an index past the block's list throws.
            return Strings.Blocks[10].Strings[piTextureIndex];
        }

        public string GetObjectDescription(int pObjectId)
        {
            return Strings.Blocks[4].Strings[pObjectId];
        }

        // Block 5, parallel to block 4 and also indexed by object id.
        public string GetObjectLookAndQualityDescription(int pObjectId)
        {
            return Strings.Blocks[5].Strings[pObjectId];
        }

        public string GetWallTextBookDescription(int pObjectId)
        {
            return Strings.Blocks[3].Strings[pObjectId];
        }

        public string GetReadableText(int piIndex)
        {
            return Strings.Blocks[8].Strings[piIndex];
        }

        // Book texts (block 3); empty when the block or the index is absent.
        public string GetBookText(int piIndex)
        {
            if (piIndex < 0 || Strings == null || !Strings.Blocks.ContainsKey(3)) return string.Empty;
            List<string> oBlock = Strings.Blocks[3].Strings;
            return piIndex < oBlock.Count ? oBlock[piIndex] : string.Empty;
        }

        public string GetGeneralMessage(int piIndex)
        {
            return Strings.Blocks[1].Strings[piIndex];
        }

        public string GetLevelMessage(int piIndex)
        {
            return Strings.Blocks[9].Strings[piIndex];
        }

        /// <summary>
        /// Missing files are cached as null too, so they are not looked up again.
        /// </summary>
        private readonly Dictionary<string, UWCutscene> mOCutscenes = new Dictionary<string, UWCutscene>();

        // A cutscene from the CUTS folder beside the data folder, loaded once; null when missing.
        public UWCutscene GetCutscene(string psFileName)
        {
            if (mOCutscenes.TryGetValue(psFileName, out UWCutscene oCut)) return oCut;

            // The game folder is the data folder's parent, trimmed as in TryReadStartSquare.
            string sGameFolder = Path.GetDirectoryName(DataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            string sPath = Path.Combine(Path.Combine(sGameFolder, "CUTS"), psFileName);
            oCut = File.Exists(sPath) ? new UWCutscene(sPath) : null;
            mOCutscenes[psFileName] = oCut;
            return oCut;
        }

        private bool mbStartRead = false;
        private int miStartX = -1;
        private int miStartY = -1;

        public UWGameData(string psPath, string psGameTextFile, IUWGameProfile pOProfile)
        {
            Profile = pOProfile ?? throw new ArgumentNullException(nameof(pOProfile), "name the game whose data this is");
            DataPath = psPath;
            GameTextFile = psGameTextFile;
            UWGame eGame = Profile.Game;
            Palettes = new UWPalettes(psPath);
            LightLevels = new UWLightLevels(psPath);
            // Textures come before PowerGem, Flasks, WeaponAnimations, Wearables and Cursors,
            // which are built from them.
            Textures = new UWTextures(psPath, Palettes, eGame);
            PowerGem = new UWPowerGem(Textures);
            Flasks = new UWFlasks(Textures);
            WeaponAnimations = new UWWeaponAnimations(psPath, Textures.GetTexturesByType(UWTexture.TextureTypes.WEAPONS), eGame);
            // Needs WeaponAnimations, which is built just above, for its Black.
            Wearables = new UWWearables(Textures, WeaponAnimations.Black);
            Cursors = new UWCursors(Textures.GetTexturesByType(UWTexture.TextureTypes.CURSORS));
            ObjectProperties = new UWObjectProperties(psPath);
            CommonObjectProperties = new UWCommonObjectProperties(psPath);
            ObjectClassProperties = new UWObjectClassProperties(psPath);
            CritterAnimations = new UWCritterAnimations(psPath);
            CritterArtUw2 = eGame == UWGame.Uw2 ? new UWCritterArtUw2(psPath) : null;
            Conversations = new UWConversations(psPath, eGame);
            Terrain = new UWTerrain(psPath, eGame);
            // Fonts must exist before Textures.Words is built from them.
            Fonts = new UWFonts(psPath);

            // The words drawn on pictures, in this data set's fonts.
            Textures.Words = new UWPictureWords(Fonts, eGame);

            ObjectCombining = new UWObjectCombining(psPath);
            TransparencyTables = new UWTransparencyTables(psPath, eGame);
            Shades = new UWShades(psPath);
            MiscDataFiles = new UWMiscDataFiles(psPath, eGame);
            Sound = new UWDataImport.Audio.UWSound(psPath, eGame);

            // A missing STRINGS.PAK throws out of the constructor. The text pack is loaded over
            // this bank.
            Strings = new UWStrings(File.ReadAllBytes(Path.Combine(psPath, "STRINGS.PAK")));

            if (!string.IsNullOrEmpty(psGameTextFile))
            {
                GameText = UWGameTextPack.Load(psGameTextFile, Strings);
            }
            // Grammar stays English unless the pack actually loaded.
            if (GameText != null) Grammar = UWGrammar.For(UWGrammar.CodeOfPackFile(psGameTextFile));
        }
    }
}
