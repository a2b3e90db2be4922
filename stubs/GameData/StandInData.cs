// A stand-in for the game's data: the game folders, and a save in each made through the game's own save code.
using System;
using System.IO;
using UWDataImport.UWData;

namespace GameData
{
    /// <summary>
    /// Writes FOLDER/UW1 and FOLDER/UW2, each laid out as an installation the game accepts: the
    /// executable (the first game's holds the start square where the game looks for it), DATA
    /// with every file the game reads, SOUND, CUTS, CRIT, the second game's disc image, and the
    /// save slot SAVE1 in the installation's save folder (and SAVE4, the same under another name). The save is the world after a few steps
    /// of play: the player a tile on from the start, carrying a torch and a map, at the level of
    /// the second circle, with the runes of a spell on the caster and of one that waits for its target.
    /// </summary>
    public static class StandInData
    {
        public sealed class Folders
        {
            public string Uw1;
            public string Uw2;
            public string Uw1Save;
            public string Uw2Save;
        }

        public const string SaveDescription = "Stand-in save";
        public const string SecondDescription = "Stand-in spare";
        public const string PlayerName = "Tester";

        /// <summary>The level the saved character has reached: the second circle, where the target spells begin.</summary>
        public const int CharacterLevel = 3;

        /// <summary>
        /// The runes in the saved rune bag: In Mani Ylem (create food) and In Lor (light) cast at
        /// once, Quas Corp (cause fear) waits for a creature's click.
        /// </summary>
        public static readonly UWPlayerData.Rune[] Runes =
        {
            UWPlayerData.Rune.In, UWPlayerData.Rune.Mani, UWPlayerData.Rune.Ylem, UWPlayerData.Rune.Lor,
            UWPlayerData.Rune.Quas, UWPlayerData.Rune.Corp,
        };

        public static Folders Write(string psFolder)
        {
            Folders lOFolders = new Folders
            {
                Uw1 = Path.Combine(psFolder, UWGameProfiles.Uw1.GameFolder),
                Uw2 = Path.Combine(psFolder, UWGameProfiles.Uw2.GameFolder),
            };
            lOFolders.Uw1Save = WriteGame(UWGameProfiles.Uw1, lOFolders.Uw1);
            lOFolders.Uw2Save = WriteGame(UWGameProfiles.Uw2, lOFolders.Uw2);
            return lOFolders;
        }

        /// <summary>One game's folder and its save; the save folder's path.</summary>
        public static string WriteGame(IUWGameProfile pOGame, string psGame)
        {
            UWGame leGame = pOGame.Game;
            string lsData = Path.Combine(psGame, UWDataImport.Install.UWGogInstall.DataFolder);
            Directory.CreateDirectory(lsData);

            byte[] lyProgram = fProgram(leGame);
            File.WriteAllBytes(Path.Combine(psGame, pOGame.Executable), lyProgram);
            // The image marks the folder as an installation: the folder window takes it, and the second game is offered.
            File.WriteAllBytes(Path.Combine(psGame, "game.gog"), StandInSound.DiscBytes(pOGame.ImageFolder, pOGame.Executable, lyProgram));

            StandInArt.WritePalettes(lsData);
            StandInArt.WritePictureFiles(lsData, leGame);
            StandInArt.WriteTextures(lsData, leGame);
            StandInArt.WriteScreens(lsData, leGame);
            StandInArt.WriteFonts(lsData);
            StandInArt.WriteCritterNames(psGame);
            StandInText.Write(lsData, leGame);
            StandInObjects.WriteTables(lsData, leGame);
            StandInTalk.Write(lsData, leGame);
            StandInSound.WriteSound(psGame, leGame);
            StandInSound.WriteCutscene(psGame);
            if (leGame == UWGame.Uw2)
            {
                // Every level lit a little; one schedule block with no rows.
                byte[] lyDarkness = new byte[UWDarknessUw2.LevelCount];
                for (int liLevel = 0; liLevel < lyDarkness.Length; liLevel++) lyDarkness[liLevel] = 5;
                File.WriteAllBytes(Path.Combine(lsData, UWDarknessUw2.FileName), lyDarkness);
                UWArk lOSchedules = UWArk.Create(UWArk.LayoutEnum.Uw2, 1);
                lOSchedules.WriteBlock(0, new byte[UWScheduleUw2.HeaderSize], 0);
                File.WriteAllBytes(Path.Combine(lsData, UWSaveCodec.ScheduleFileName), lOSchedules.ToBytes());
            }

            UWPalettes lOPalettes = new UWPalettes(lsData);
            File.WriteAllBytes(Path.Combine(lsData, "LEV.ARK"), StandInLevels.LevArk(leGame, new UWTextures(lsData, lOPalettes, leGame)));

            string lsSave = Path.Combine(psGame, pOGame.SaveFolder, UWSavegameSlots.SlotPrefix + "1");
            fWriteSave(pOGame, lsData, lsSave);
            // A second slot with the same world under another name, for the save and load screens.
            string lsSecond = Path.Combine(psGame, pOGame.SaveFolder, UWSavegameSlots.SlotPrefix + "4");
            Directory.CreateDirectory(lsSecond);
            foreach (string lsFile in Directory.GetFiles(lsSave)) File.Copy(lsFile, Path.Combine(lsSecond, Path.GetFileName(lsFile)), true);
            File.WriteAllBytes(Path.Combine(lsSecond, UWSavegameStore.DescriptionFile), UWSavegameStore.EncodeDescription(SecondDescription));
            return lsSave;
        }

        /// <summary>
        /// The executable: a few bytes of a program header, and for the first game the opening
        /// code that sets the start square (UWStartSquare reads it from there).
        /// </summary>
        private static byte[] fProgram(UWGame peGame)
        {
            byte[] lyProgram = new byte[64];
            lyProgram[0] = (byte)'M';
            lyProgram[1] = (byte)'Z';
            if (peGame == UWGame.Uw1)
            {
                byte[] lySetup = { 0x6A, 0x01, 0x6A, StandInLevels.StartY, 0x6A, StandInLevels.StartX, 0x9A, 0xD1, 0x06, 0x48, 0x00, 0x83, 0xC4, 0x06 };
                lySetup.CopyTo(lyProgram, 32);
            }
            return lyProgram;
        }

        /// <summary>The new character both saves start from.</summary>
        public static UWPlayerData.NewCharacter Character()
        {
            UWPlayerData.NewCharacter lOCharacter = new UWPlayerData.NewCharacter
            {
                Name = PlayerName,
                Strength = 20,
                Dexterity = 16,
                Intelligence = 14,
                Attack = 10,
                Defense = 8,
                MaxVitality = 40,
                MaxMana = 24,
                Body = 1,
                CharacterClass = 0,
            };
            for (int liSkill = 0; liSkill < lOCharacter.Skills.Length; liSkill++) lOCharacter.Skills[liSkill] = 4;
            // A practised caster, so a spell cast takes more often than not.
            lOCharacter.Skills[(int)UWPlayerData.Skill.Mana] = 30;
            lOCharacter.Skills[(int)UWPlayerData.Skill.Casting] = 30;
            return lOCharacter;
        }

        /// <summary>What the saved player carries in the pack: a torch, and the game's map.</summary>
        private static UWObject[] fCarried(UWGame peGame)
        {
            UWObject[] lOPack = new UWObject[UWInventoryWorkspace.BackpackSlotCount];
            lOPack[0] = new UWObject((ushort)StandInObjects.Torch) { Quality = 40, XPos = 4, YPos = 4 };
            lOPack[1] = new UWObject((ushort)(peGame == UWGame.Uw2 ? StandInObjects.MapUw2 : StandInObjects.Map)) { Quality = 40, XPos = 4, YPos = 4 };
            return lOPack;
        }

        // The save, through the game's own save code: the game's levels and a new character, the
        // player moved a tile east of the start and facing east, a torch and a map in the pack.
        private static void fWriteSave(IUWGameProfile pOGame, string psData, string psSave)
        {
            if (Directory.Exists(psSave)) Directory.Delete(psSave, true);
            UWGameData lOData = new UWGameData(psData, null, pOGame);
            UWGameSession lOSession = UWSaveCodec.Load(lOData, null);
            UWGameSession.MakeCurrent(lOSession);
            // A tile east of the start, where the game would begin a new character.
            (int liStartX, int liStartY) = StandInLevels.StartOf(pOGame.Game);
            int liX = (liStartX + 1 << 8) + 128;
            int liY = (liStartY << 8) + 128;
            int liZ = StandInLevels.FloorHeight * 8 << 3;
            // The heading is on the game's circle of 65536 from north: a quarter turn is east.
            const int liHeading = UWEasyMovement.Circle / 4;
            string lsError;
            if (pOGame.Game == UWGame.Uw2)
            {
                UWSaveCodec.StartNewCharacterUw2(lOSession, Character());
                UWAutomapStateUw2.TurnOn(lOSession.PlayerFileUw2);
                lsError = UWInventoryWorkspace.WriteInto(lOSession.PlayerFileUw2, new UWObject[UWInventoryWorkspace.EquipmentSlotCount], fCarried(UWGame.Uw2), null, null, 20);
                lsError = lsError ?? UWSaveCodec.SaveUw2(lOSession, psSave, SaveDescription, 0, liX, liY, liZ, liHeading, true, true);
            }
            else
            {
                lOSession.ReplacePlayer(new UWPlayerData(UWCharacterCreationScreen.PlainBytesOf(Character())));
                fCarried(UWGame.Uw1).CopyTo(lOSession.Player.Backpack, 0);
                UWSavegameStore.Snapshot lOPlace = new UWSavegameStore.Snapshot
                {
                    LevelIndex = 0,
                    PositionX = liX,
                    PositionY = liY,
                    PositionZ = liZ,
                    Heading = liHeading,
                };
                lsError = UWSaveCodec.Save(lOSession, psSave, lOPlace, SaveDescription);
                // The save code keeps what a slot held before; a fresh slot had nothing.
                File.Delete(Path.Combine(psSave, "LEV.ARK.bak"));
            }
            UWGameSession.MakeCurrent(null);
            if (lsError != null) throw new InvalidOperationException(pOGame.Title + ": the save was not written: " + lsError);
            fSchool(Path.Combine(psSave, UWSaveCodec.PlayerFileName), pOGame.Game);
        }

        // The saved player's level and runes: both games read the runes in the bag from the
        // record's rune bits, and the circles the player casts from the level.
        private static void fSchool(string psPlayer, UWGame peGame)
        {
            UWPlayerFile lOFile = UWPlayerFile.Read(File.ReadAllBytes(psPlayer), peGame);
            int liExperience = UWRules.Current.Experience.LevelUpAt[CharacterLevel - 1] * UWRules.Current.Experience.PointsPerLevelUnit;
            UWPlayerRecordUw2.WriteExperience(lOFile, liExperience, CharacterLevel, UWPlayerRecordUw2.SkillPoints(lOFile),
                UWExperience.SkillPointsEarned(liExperience));
            foreach (UWPlayerData.Rune leRune in Runes) UWPlayerRecordUw2.SetRune(lOFile, (int)leRune);
            File.WriteAllBytes(psPlayer, lOFile.ToBytes());
        }
    }
}
