// A stand-in for the game's data: the objects the levels hold and the tables that describe them.
using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.UWData;

namespace GameData
{
    /// <summary>
    /// The object ids the stand-in levels use, their names, and the class tables (OBJECTS.DAT,
    /// COMOBJ.DAT), the terrain, combination, creation and weapon-placement files.
    /// </summary>
    public static class StandInObjects
    {
        public const int Dagger = 0x03;
        public const int Rat = 0x44;
        public const int Storekeeper = 0x4D;
        public const int Sack = 0x80;
        public const int RuneBag = UWObjectIds.RuneBag;
        public const int Torch = UWObjectIds.Torch;
        public const int Coins = 0xA0;
        public const int Apple = UWObjectIds.FirstFood;
        public const int Bread = UWObjectIds.FirstFood + 1;
        public const int FirstRune = UWContainerCapacity.FirstRune;
        // The first key: the game's rules read 0x101 as the lockpick in both games.
        public const int Key = 0x100;
        public const int Lock = UWLockRules.LockObjectId;
        public const int Book = 0x130;
        public const int Scroll = 0x138;
        public const int Map = 0x13B;
        public const int MapUw2 = 0x13A;
        public const int Door = UWObjectIds.FirstClosedDoor;
        public const int Lever = 0x175;

        private static readonly Dictionary<int, string> msNames = new Dictionary<int, string>
        {
            { Dagger, "a_dagger&daggers" },
            { Rat, "a_giant rat&giant rats" },
            { Storekeeper, "a_storekeeper&storekeepers" },
            { Sack, "a_sack&sacks" },
            { Sack + 1, "an_open sack&open sacks" },
            { RuneBag, "a_rune bag&rune bags" },
            { Torch, "a_torch&torches" },
            { Torch + UWObjectIds.LitLightOffset, "a_lit torch&lit torches" },
            { Coins, "a_gold coin&gold coins" },
            { Apple, "an_apple&apples" },
            { Bread, "a_loaf of bread&loaves of bread" },
            { Key, "a_brass key&brass keys" },
            { Lock, "a_lock&locks" },
            { Book, "a_book&books" },
            { Scroll, "a_scroll&scrolls" },
            { Map, "a_map&maps" },
            { MapUw2, "a_map&maps" },
            { Door, "a_door&doors" },
            { Door + UWObjectIds.OpenDoorOffset, "an_open door&open doors" },
            { Lever, "a_lever&levers" },
            { UWObjectIds.Adventurer, "an_adventurer&adventurers" },
        };

        private static readonly string[] msRunes =
        {
            "An", "Bet", "Corp", "Des", "Ex", "Flam", "Grav", "Hur", "In", "Jux", "Kal", "Lor",
            "Mani", "Nox", "Ort", "Por", "Quas", "Rel", "Sanct", "Tym", "Uus", "Vas", "Wis", "Ylem",
        };

        /// <summary>An object's name as the strings hold it ("a_dagger&amp;daggers"); others are named by their kind.</summary>
        public static string NameOf(int piObjectId)
        {
            if (msNames.TryGetValue(piObjectId, out string lsName)) return lsName;
            if (piObjectId >= FirstRune && piObjectId < FirstRune + msRunes.Length) return "a_" + msRunes[piObjectId - FirstRune] + " stone&" + msRunes[piObjectId - FirstRune] + " stones";
            string lsKind = UWObject.CategoryOf(piObjectId).ToString().ToLowerInvariant();
            return "a_" + lsKind + "&" + lsKind + "s";
        }

        /// <summary>Every table file of the data folder.</summary>
        public static void WriteTables(string psData, UWGame peGame)
        {
            File.WriteAllBytes(Path.Combine(psData, UWCommonObjectProperties.FileName), fCommonTable());
            File.WriteAllBytes(Path.Combine(psData, UWObjectClassProperties.FileName), fClassTable(peGame));
            // Every texture is plain ground: no water, lava or ice.
            File.WriteAllBytes(Path.Combine(psData, UWTerrain.FileName), new byte[peGame == UWGame.Uw2 ? 512 : 1024]);
            // No combinations: only the end mark.
            File.WriteAllBytes(Path.Combine(psData, UWObjectCombining.FileName), new byte[UWObjectCombining.RecordSize]);
            File.WriteAllBytes(Path.Combine(psData, UWMiscDataFiles.CharacterGenerationFile), fCreationQuestions());
            File.WriteAllBytes(Path.Combine(psData, UWMiscDataFiles.UWSkillChoices.FileName), fSkillChoices());
            File.WriteAllBytes(Path.Combine(psData, peGame == UWGame.Uw2 ? "WEAP.CM" : "WEAPONS.CM"), fColourMaps());
            if (peGame == UWGame.Uw2)
            {
                File.WriteAllBytes(Path.Combine(psData, "WEAP.DAT"), fWeaponRecordsUw2());
            }
            else
            {
                File.WriteAllBytes(Path.Combine(psData, "WEAPONS.DAT"), fWeaponPlaces());
            }
        }

        // COMOBJ.DAT: height, radius and mass, the flags, value, quality and look bits of each id.
        private static byte[] fCommonTable()
        {
            const int liCount = 512;
            byte[] lyFile = new byte[UWCommonObjectProperties.HeaderSize + liCount * UWCommonObjectProperties.RecordSize];
            for (int liId = 0; liId < liCount; liId++)
            {
                int liAt = UWCommonObjectProperties.HeaderSize + liId * UWCommonObjectProperties.RecordSize;
                UWObject.ObjectCategoryEnum leKind = UWObject.CategoryOf(liId);
                int liHeight = 4, liRadius = 1, liMass = 5, liFlags = 0, liValue = 5;
                switch (leKind)
                {
                    case UWObject.ObjectCategoryEnum.Creature:
                        liHeight = 40; liRadius = 2; liMass = 400; liValue = 0;
                        break;
                    case UWObject.ObjectCategoryEnum.Door:
                        // A shut door fills its tile (radius 4 is the motor's whole tile); an open one lets through.
                        bool lbOpen = UWObjectIds.IsOpenDoor(liId);
                        liHeight = 64; liRadius = lbOpen ? 0 : 4; liMass = 0; liFlags = lbOpen ? 0 : 1;
                        break;
                    case UWObject.ObjectCategoryEnum.Weapon:
                        liMass = 10; liValue = 30;
                        break;
                    case UWObject.ObjectCategoryEnum.Treasure:
                        liMass = 1; liValue = 1; liFlags = 8;
                        break;
                    case UWObject.ObjectCategoryEnum.Runes:
                    case UWObject.ObjectCategoryEnum.KeysLockpickLock:
                        liMass = 1; liValue = 2;
                        break;
                    case UWObject.ObjectCategoryEnum.Trap:
                        liHeight = 0; liRadius = 0; liMass = 0; liValue = 0;
                        break;
                    case UWObject.ObjectCategoryEnum.Trigger:
                        // A trigger stands a unit above the floor: the motor passes over flat still objects.
                        liHeight = 1; liRadius = 0; liMass = 0; liValue = 0;
                        break;
                    case UWObject.ObjectCategoryEnum.Switch:
                    case UWObject.ObjectCategoryEnum.Button:
                    case UWObject.ObjectCategoryEnum.Lever:
                        liMass = 0; liFlags = 2; liValue = 0;
                        break;
                }
                lyFile[liAt] = (byte)liHeight;
                UWBinary.Write16(lyFile, liAt + 1, liRadius | liMass << 4);
                lyFile[liAt + 3] = (byte)liFlags;
                UWBinary.Write16(lyFile, liAt + 4, liValue);
                lyFile[liAt + 7] = 0x80;
                lyFile[liAt + 10] = 0x10;
            }
            return lyFile;
        }

        // OBJECTS.DAT: the weapon, armour, creature, container, light and food rows.
        private static byte[] fClassTable(UWGame peGame)
        {
            byte[] lyFile = new byte[UWObjectClassProperties.FoodTableOffset + 16];
            for (int liWeapon = 0; liWeapon < 16; liWeapon++)
            {
                int liAt = UWObjectClassProperties.MeleeTableOffset + liWeapon * UWObjectClassProperties.MeleeWeapon.RecordSize;
                // Slash, bash, stab; the charge from half to full (over 128); speed; the sword's
                // skill, the fist (15) its own; durability.
                byte[] lyRow = { 4, 3, 5, 64, 128, 8, (byte)(liWeapon == 15 ? 6 : 3), 30 };
                lyRow.CopyTo(lyFile, liAt);
            }
            for (int liArmour = 0; liArmour < 32; liArmour++)
            {
                int liAt = UWObjectClassProperties.ArmourTableOffset + liArmour * UWObjectClassProperties.ArmourRecordSize;
                lyFile[liAt] = 2;
                lyFile[liAt + 1] = 20;
                lyFile[liAt + 3] = (byte)(liArmour % 5);
            }
            for (int liCritter = 0; liCritter < 64; liCritter++)
            {
                int liAt = UWObjectClassProperties.CritterTableOffset + liCritter * UWObjectClassProperties.Critter.RecordSize;
                bool lbRat = UWObjectIds.FirstCreature + liCritter == Rat;
                lyFile[liAt] = 1;
                // The rat is of its own kind: its cry calls no storekeeper to the fight.
                lyFile[liAt + 1] = (byte)(lbRat ? 2 : 1);
                lyFile[liAt + 2] = (byte)(lbRat ? 2 : 1);
                lyFile[liAt + 3] = (byte)(lbRat ? 0x10 : 0x14);
                UWBinary.Write16(lyFile, liAt + 4, lbRat ? 12 : 40);
                lyFile[liAt + 6] = 4;
                lyFile[liAt + 12] = 8;
                lyFile[liAt + 13] = 10;
                lyFile[liAt + 14] = 4;
                lyFile[liAt + 16] = 4;
                lyFile[liAt + 17] = 3;
                lyFile[liAt + 18] = 4;
                lyFile[liAt + 19] = 4;
                lyFile[liAt + 20] = 8;
                lyFile[liAt + 21] = 4;
                lyFile[liAt + 22] = 4;
                lyFile[liAt + 23] = 8;
                lyFile[liAt + 24] = 4;
                for (int liAttack = 0; liAttack < 3; liAttack++)
                {
                    lyFile[liAt + 29 + liAttack * 3] = 6;
                    lyFile[liAt + 30 + liAttack * 3] = (byte)(lbRat ? 1 : 3);
                    lyFile[liAt + 31 + liAttack * 3] = 1;
                }
                UWBinary.Write16(lyFile, liAt + 38, lbRat ? 15 : 30);
            }
            for (int liContainer = 0; liContainer < 16; liContainer++)
            {
                int liAt = UWObjectClassProperties.ContainerTableOffset + liContainer * UWObjectClassProperties.ContainerRecordSize;
                bool lbRuneBag = UWObjectIds.FirstContainer + liContainer == RuneBag;
                lyFile[liAt] = (byte)(lbRuneBag ? 10 : 100);
                // The mask: runes only, or anything, as each game reads it.
                int liMask = peGame == UWGame.Uw2
                    ? (lbRuneBag ? UWInventoryVariantUw2.RunesMask : 0xFFFF)
                    : (lbRuneBag ? UWContainerCapacity.RunesClass : UWContainerCapacity.AnyClass);
                UWBinary.Write16(lyFile, liAt + 1, liMask);
            }
            for (int liLight = 0; liLight < 16; liLight++)
            {
                int liAt = UWObjectClassProperties.LightTableOffset + liLight * UWObjectClassProperties.LightRecordSize;
                lyFile[liAt] = 3;
                lyFile[liAt + 1] = 60;
            }
            for (int liFood = 0; liFood < 16; liFood++)
            {
                lyFile[UWObjectClassProperties.FoodTableOffset + liFood] = 24;
            }
            return lyFile;
        }

        // CHRGEN.DAT: each question's string and its answers' strings (the character words).
        private static byte[] fCreationQuestions()
        {
            List<byte> lOFile = new List<byte>();
            void lFQuestion(int piQuestion, params int[] paAnswers)
            {
                lOFile.Add((byte)piQuestion);
                lOFile.Add((byte)paAnswers.Length);
                foreach (int liAnswer in paAnswers) lOFile.Add((byte)liAnswer);
            }
            lFQuestion(1, 10, 11);
            lFQuestion(2, 12, 13);
            lFQuestion(3, 24, 25, 26, 27, 28, 29, 30, 31);
            lFQuestion(4);
            lFQuestion(5);
            lFQuestion(6, 14, 15);
            lFQuestion(7);
            lFQuestion(8, 16, 17);
            return lOFile.ToArray();
        }

        // SKILLS.DAT: per class a count of groups, then each group's skills (a lone skill is given).
        private static byte[] fSkillChoices()
        {
            List<byte> lOFile = new List<byte>();
            for (int liClass = 0; liClass < UWMiscDataFiles.UWSkillChoices.ClassCount; liClass++)
            {
                lOFile.Add(2);
                lOFile.AddRange(new byte[] { 1, (byte)(3 + liClass % 4) });
                lOFile.AddRange(new byte[] { 3, 9, 11, 13 });
            }
            return lOFile.ToArray();
        }

        // The weapon colour maps: a 16-colour group per weapon look, each the greys.
        private static byte[] fColourMaps()
        {
            byte[] lyFile = new byte[16 * UWMiscDataFiles.UWColourMap.GroupSize];
            for (int liAt = 0; liAt < lyFile.Length; liAt++) lyFile[liAt] = (byte)(liAt % 16);
            return lyFile;
        }

        // WEAPONS.DAT: where each attack picture stands, every x then every y.
        private static byte[] fWeaponPlaces()
        {
            const int liCount = 232;
            byte[] lyFile = new byte[liCount * 2];
            for (int liAt = 0; liAt < liCount; liAt++)
            {
                lyFile[liAt] = (byte)(liAt < UWWeaponAnimations.LeftHandFirst ? 160 : 40);
                lyFile[liCount + liAt] = 120;
            }
            return lyFile;
        }

        // WEAP.DAT: the second game's attack records (pictures, frame totals, steps, places).
        private static byte[] fWeaponRecordsUw2()
        {
            byte[] lyFile = new byte[UWWeaponAnimations.Uw2RecordCount * UWWeaponAnimations.Uw2RecordSize];
            for (int liRecord = 0; liRecord < UWWeaponAnimations.Uw2RecordCount; liRecord++)
            {
                int liAt = liRecord * UWWeaponAnimations.Uw2RecordSize;
                lyFile[liAt] = 6;
                for (int liSwing = 0; liSwing < 3; liSwing++) lyFile[liAt + 1 + liSwing] = 6;
                // Each swing's third frame holds while the button is down (flag 64), its fifth
                // strikes (flag 128); the ready steps carry no flags.
                for (int liStep = 0; liStep < UWWeaponAnimations.Uw2Steps; liStep++)
                {
                    int liFlag = liStep >= 27 ? 0 : liStep % 9 == 2 ? 64 : liStep % 9 == 4 ? 128 : 0;
                    lyFile[liAt + 4 + liStep] = (byte)(liStep % 6 | liFlag);
                }
                for (int liPicture = 0; liPicture < UWWeaponAnimations.Uw2Pictures; liPicture++)
                {
                    lyFile[liAt + 4 + UWWeaponAnimations.Uw2Steps + liPicture] = 160;
                    lyFile[liAt + 4 + UWWeaponAnimations.Uw2Steps + UWWeaponAnimations.Uw2Pictures + liPicture] = 120;
                }
            }
            return lyFile;
        }
    }
}
