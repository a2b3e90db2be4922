using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The word spells (major class 11) both games share - Tremor, Gate Travel and Armageddon -
    /// and the first game's others: the lasting motion effects, Detect Monster and Cure Poison.
    /// </summary>
    public static class UWMiscSpellRules
    {
        // The original values; the rules start from these (magic.tremor).
        public const int TremorDiceCount = 8;
        public const int TremorDieSides = 3;

        public const int SpeedSpell = 0;
        public const int StrengthenDoorSpell = 4;
        public const int DetectMonsterSpell = 5;
        public const int CurePoisonSpell = 6;
        public const int RoamingSightSpell = 7;
        public const int TelekinesisSpell = 8;
        public const int TremorSpell = 9;
        public const int GateTravelSpell = 10;
        public const int FreezeTimeSpell = 11;
        public const int ArmageddonSpell = 12;

        /// <summary>The tiles around the caster a tremor shakes.</summary>
        public const int TremorRadius = 4;
        /// <summary>The tiles around the player Detect Monster searches.</summary>
        public const int DetectRadius = 8;
        /// <summary>The first game's "you sense no creature" and "you sense creatures about".</summary>
        public const int DetectNothingMessage = 262;
        public const int DetectSomethingMessage = 263;
        private const int TremorShake = 64;

        /// <summary>The first game's word spells by effect; the shared three go to their own rules.</summary>
        public static bool Cast(int piEffect, int piMinorClass, IUWSpellHost pIHost, IUWMagicVariant pIMagic, int piManaCost)
        {
            if (pIHost == null)
            {
                return false;
            }

            switch (piEffect)
            {
                case TremorSpell:
                    return Tremor(pIHost, pIMagic);
                case GateTravelSpell:
                    return pIHost.HasPlayer && GateTravel(pIHost, pIMagic);
                case ArmageddonSpell:
                    return pIHost.HasPlayer && Armageddon(pIHost, pIMagic);
            }

            if (!pIHost.HasPlayer)
            {
                return false;
            }

            int liStability = UWSpellCasting.RollStability(UWRunicMagic.GetStabilityClass(piMinorClass));
            switch (piEffect)
            {
                case SpeedSpell:
                    return fLasting(UWPlayerVitals.SpeedEffect, liStability, pIHost);
                case FreezeTimeSpell:
                    return fLasting(UWPlayerVitals.FreezeTimeEffect, liStability, pIHost);
                case TelekinesisSpell:
                    return fLasting(UWPlayerVitals.TelekinesisEffect, liStability, pIHost);
                case RoamingSightSpell:
                    if (!fLasting(UWPlayerVitals.RoamingSightEffect, liStability, pIHost))
                    {
                        pIHost.BeginRoamingSightWithoutSpell();
                    }

                    return true;
                case CurePoisonSpell:
                    pIHost.CurePoison();
                    return true;
                case DetectMonsterSpell:
                    return fDetectMonster(pIHost);
                case StrengthenDoorSpell:
                    // The door is picked by a click, as a target spell's creature is.
                    pIHost.BeginTargetSpell(UWRunicMagic.MagicClassWord, piEffect, piManaCost);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Boulders fall on open tiles around the caster, as many as the running rules' dice; what
        /// falls is the game's (IUWMagicVariant.TremorThing).
        /// </summary>
        public static bool Tremor(IUWSpellHost pIHost, IUWMagicVariant pIMagic)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            if (lOLevel == null || pIHost.World.Session == null)
            {
                return false;
            }

            UWRulesMagic.TremorRules lORules = pIHost.World.Session.Rules.Magic.Tremor;
            UWTilePos lOCentre = UWSpellCasting.CasterTile(pIHost);
            int liBoulders = UWRandom.RollDice(lORules.Dice, lORules.Sides);
            pIHost.World.Presentation.ShakeScreen(TremorShake);
            for (int liBoulder = 0; liBoulder < liBoulders; liBoulder++)
            {
                int liX = lOCentre.X + UWRandom.Next(-TremorRadius, TremorRadius + 1);
                int liY = lOCentre.Y + UWRandom.Next(-TremorRadius, TremorRadius + 1);
                UWTile lOTile = lOLevel.GetTile(liX, liY);
                // A boulder for a solid tile or the map's edge is lost, not moved elsewhere.
                if (lOTile == null || lOTile.TileType == UWTile.TileTypeEnum.solid)
                {
                    continue;
                }

                int liThing = pIMagic.TremorThing(lOLevel, lOTile);
                if (liThing >= 0)
                {
                    pIHost.World.DropBoulder(liThing, liX, liY);
                }
            }

            return true;
        }

        /// <summary>
        /// The player goes to the moonstone: on the level the game names, to the stone's tile. No
        /// level or no stone there says so.
        /// </summary>
        public static bool GateTravel(IUWSpellHost pIHost, IUWMagicVariant pIMagic)
        {
            int liLevel = pIMagic.GateTravelLevel(pIHost);
            UWLevel lOLevel = liLevel >= 1 && pIHost.Data != null && pIHost.Data.Levels != null && liLevel <= pIHost.Data.Levels.Count
                ? pIHost.Data.Levels[liLevel - 1]
                : null;
            UWObject lOStone = lOLevel != null ? UWMoonstoneRules.FindHolderInLevel(lOLevel) : null;
            if (lOStone == null)
            {
                pIHost.World.Presentation.AddGeneralMessage(pIMagic.NoMoonstoneString);
                return true;
            }

            pIMagic.GateTravelTo(pIHost, liLevel, lOStone);
            return true;
        }

        /// <summary>Armageddon: the game's own steps before and after, the world's end between.</summary>
        public static bool Armageddon(IUWSpellHost pIHost, IUWMagicVariant pIMagic)
        {
            if (!pIMagic.BeforeArmageddon(pIHost))
            {
                return false;
            }

            pIHost.Armageddon();
            pIMagic.AfterArmageddon(pIHost);
            return true;
        }

        private static bool fLasting(int piEffect, int piStability, IUWSpellHost pIHost)
        {
            bool lbAdded = pIHost.TryAddActiveSpell(UWRunicMagic.MagicClassWord, piEffect, piStability);
            pIHost.RefreshSpellIcons();
            return lbAdded;
        }

        private static bool fDetectMonster(IUWSpellHost pIHost)
        {
            List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
            int liFound = pIHost.World.FindCreatures(UWTileArea.Around(UWSpellCasting.CasterTile(pIHost), DetectRadius, DetectRadius, UWCreatureTile.Body),
                UWCreatureFilter.Any, lOFound);
            pIHost.World.Presentation.AddGeneralMessage(liFound > 0 ? DetectSomethingMessage : DetectNothingMessage);
            return true;
        }
    }
}
