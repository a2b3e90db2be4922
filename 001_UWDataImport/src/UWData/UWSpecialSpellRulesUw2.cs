using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The special spell bodies of major class 13: Line of Power, the mind spells, Map Area, the acid and snowball
    /// missiles and the mana restores.
    /// </summary>
    public static class UWSpecialSpellRulesUw2
    {
        public const int MajorClass = 13, LinesOfPowerSpell = 0, MindBlastSpell = 2, MapAreaSpell = 7;
        public const int AcidSpell = 8, SnowballSpell = 9, FirstManaSpell = 12, LastManaSpell = 15;

        /// <summary> Message numbers of the vision distortion and of the Map Area success. </summary>
        public const int VisionDistortsString = 244, SuddenAwarenessString = 276;

        /// <summary> The view swing of the mind spells. </summary>
        public const int SwingSteps = 3;

        /// <summary> The intelligence check's target. </summary>
        public const int ResistTarget = 20;

        /// <summary> The clear-mind flash. </summary>
        public const int ClearMindFlashColour = 0x5F;
        public const float ClearMindFlashSeconds = 0.1f;

        /// <summary> The object the Line of Power cuts. </summary>
        public const int GuardianSignetRing = 53;

        /// <summary> The radius of the square searched around the caster. </summary>
        public const int MarkerRadius = 2;

        /// <summary> The two sounds played when a line is cut. </summary>
        public const int CutSoundA = 18, CutSoundB = 42, CutVolumeA = 40, CutVolumeB = 20;

        public const int CutSparkleEighths = 7;

        /// <summary> The screen shake when a line is cut. </summary>
        public const int CutShake = 30;

        /// <summary> The missile types of the acid and snowball spells. </summary>
        public const int AcidMissile = 4, SnowballMissile = 6;

        /// <summary>
        /// Whether one of the major-class-13 minor classes has its effect body — all but minor 2.
        /// </summary>
        public static bool IsBuilt(int piMinor)
        {
            return piMinor != MindBlastSpell;
        }

        /// <summary>
        /// Casts one of the major-class-13 minor classes; the unknown minors return false.
        /// </summary>
        public static bool Cast(int piMinor, IUWSpellHost pIHost)
        {
            if(pIHost == null)
                return false;
            IUWSpellHostUw2 lIPlayer = pIHost.HasPlayer ? pIHost as IUWSpellHostUw2 : null;
            // The amount is (minor - 11) * 4 - 1. Without a player nothing is restored, but true
            // is still returned.
            if(piMinor >= 12 && piMinor <= 15) // mana restores: 3, 7, 11 and 15
            {
                if(pIHost.HasPlayer)
                    pIHost.RestoreManaFromSpell((piMinor - FirstManaSpell + 1) * 4 - 1);
                return true;
            }
            // Acid and Snowball run before the player check, so they work without a player.
            if(piMinor == 8) // Acid
                return UWSpellCasting.ApplyEffect(new UWRunicMagic.Spell(-1, 5, AcidMissile, 0), false, pIHost, 0);
            if(piMinor == 9) // Snowball
                return UWSpellCasting.ApplyEffect(new UWRunicMagic.Spell(-1, 5, SnowballMissile, 0), false, pIHost, 0);
            if(lIPlayer == null)
                return false;

            switch(piMinor)
            {
                case LinesOfPowerSpell: // Line of Power
                    return fCutLineOfPower(pIHost, lIPlayer);
                case 3:
                case 4: // mind spells: a view swing, then an intelligence check
                    // The direction of the swing is picked at random.
                    lIPlayer.SwingView(UWRandom.Next(2) == 0 ? -SwingSteps : SwingSteps);
                    // A player already hallucinating, or one who passes the check, only sees the
                    // flash, and the level is left as it is.
                    if(lIPlayer.Vitals.Hallucination > 0 || UWSkillCheck.IsSuccess(UWSkillCheck.Check(lIPlayer.Vitals.Intelligence, ResistTarget)))
                    {
                        pIHost.World.Presentation.FlashWindow(ClearMindFlashColour, ClearMindFlashSeconds);
                        return true;
                    }
                    fHallucinate(pIHost, lIPlayer, 2);
                    return true;
                case 5:
                    // MindBlastSpell + 1 sets level 3.
                    fHallucinate(pIHost, lIPlayer, MindBlastSpell + 1);
                    return true;
                case MapAreaSpell: // Map Area
                    return fMapArea(pIHost, lIPlayer);
                default:
                    return false;
            }
        }

        /// <summary> Shows the vision-distortion message and sets the hallucination level. </summary>
        private static void fHallucinate(IUWSpellHost pIHost, IUWSpellHostUw2 pIPlayer, int piLevel)
        {
            // 2 * 2 + 240 gives the vision-distortion message.
            pIHost.World.Presentation.AddGeneralMessage(MindBlastSpell * 2 + 240); // 244
            pIPlayer.Vitals.SetHallucination(piLevel);
        }

        /// <summary>
        /// The Map Area circle radius from the casting skill: skill above <see cref="LastManaSpell"/> counts its excess
        /// over <see cref="MajorClass"/> once more; the radius is a fifth of that plus two.
        /// </summary>
        public static int MapAreaRadius(int piCasting)
        {
            int liPad = piCasting;
            // For example, casting 20 becomes 20 + 7 = 27 and gives radius 27 / 5 + 2 = 7, while
            // casting 15 gives 3 + 2 = 5.
            liPad += liPad > LastManaSpell ? liPad - MajorClass : 0;
            return liPad / 5 + MindBlastSpell;
        }

        /// <summary> Maps the circle of <see cref="MapAreaRadius"/> around the caster's tile; in world 8 or without a level
        /// only message 323 is shown. </summary>
        private static bool fMapArea(IUWSpellHost pIHost, IUWSpellHostUw2 pIPlayer)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            if(lOLevel == null || UWExtraSpellRulesUw2.WorldOf(lOLevel.LevelNumber) == 8)
            {
                pIHost.World.Presentation.AddGeneralMessage(323);
                return true;
            }
            UWTerrainUw2 lOTerrain = pIHost.Data != null && pIHost.Data.Terrain != null ? pIHost.Data.Terrain.Uw2 : null;
            UWTilePos lOPosition = UWSpellCasting.CasterTile(pIHost);
            MapCircle(lOLevel, lOTerrain, lOPosition.X, lOPosition.Y, MapAreaRadius(pIPlayer.Vitals.GetSkill(UWPlayerData.Skill.Casting)));
            pIHost.World.Presentation.AddGeneralMessage(SuddenAwarenessString);
            return true;
        }

        /// <summary>
        /// Writes the automap code of every tile in the circle, with the floor's terrain class, inside the automap bounds.
        /// </summary>
        public static void MapCircle(UWLevel pOLevel, UWTerrainUw2 pOTerrain, int piCentreX, int piCentreY, int piRadius)
        {
            if(pOLevel == null || pOLevel.AutomapTiles == null)
                return;

            for(int lY = piCentreY - piRadius; lY <= piCentreY + piRadius; ++lY)
                for(int lX = piCentreX - piRadius; lX <= piCentreX + piRadius; ++lX)
                {
                    int liDistanceX = lX - piCentreX, liDistanceY = lY - piCentreY;
                    if(liDistanceX * liDistanceX + liDistanceY * liDistanceY > piRadius * piRadius)
                        continue;
                    // Columns left of 1 are clamped to 1.
                    if(lX < 1)
                        lX = 1;
                    // The break leaves only the current row. Rows outside 1..62 write nothing, and
                    // a row stops at column 63.
                    if(lX >= 63 || lY < 1 || lY >= 63)
                        break;
                    UWTile lOTile = pOLevel.GetTile(lX, lY);
                    if(lOTile == null)
                        continue;
                    int liClass = pOTerrain != null ? pOTerrain.Class(lOTile.TextureFloor) : 0; // 0 without terrain data
                    pOLevel.AutomapTiles[new UWTilePos(lX, lY).Index] = UWAutomapCode.Compose((int) lOTile.TileType, 0, liClass, UWGame.Uw2);
                }
        }

        /// <summary>
        /// The Line of Power body: removes the hidden signet rings around the caster, records the world's bit once,
        /// and plays the cut sounds or shows message 323 when nothing was cut.
        /// </summary>
        private static bool fCutLineOfPower(IUWSpellHost pIHost, IUWSpellHostUw2 pIPlayer)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            bool lbCut = false;
            if(lOLevel != null && lOLevel.TileData != null)
            {
                int liWorld = UWExtraSpellRulesUw2.WorldOf(lOLevel.LevelNumber);
                // World 1 gives bit 0 and world 3 gives bit 2. World 0 gives an empty mask.
                int liBit = liWorld >= 1 ? 1 << liWorld - 1 : 0;
                UWAreaWalk.Square(lOLevel, UWSpellCasting.CasterTile(pIHost), MarkerRadius, 1, pIHost.Cast.AttackerIndex, 0x80,
                    (UWTile pOTile, UWObject pOTarget) =>
                    {
                        if(pOTarget == null || pOTarget.ID != GuardianSignetRing || !pOTarget.DoorDirection || !pOTarget.IsHidden)
                            return false;
                        pOTarget.DoorDirection = false;
                        int liState = UWPlayerRecordUw2.GetQuest(pIPlayer.Record, 128);
                        // The ring is always removed. The effect, the quests and the shake happen
                        // only the first time per world.
                        bool lbAlready = (liState & liBit) != 0;
                        if(!lbAlready)
                            pIHost.World.ShowEffectAtCreature(pOTarget, 455, 0.7f, 7);
                        pIHost.World.Remove(pOTarget);
                        if(lbAlready)
                            return true;
                        liState |= liBit; // recorded once per world
                        UWPlayerRecordUw2.SetQuest(pIPlayer.Record, 128, liState);
                        // When all eight world bits are set, quest 14 is marked.
                        if(liState == 255)
                            UWPlayerRecordUw2.SetQuest(pIPlayer.Record, 14, 1);
                        if(liWorld == 3)
                            UWPlayerRecordUw2.SetQuest(pIPlayer.Record, 52, 1);
                        lbCut = true;
                        if(pIHost.World.Presentation != null)
                            pIHost.World.Presentation.ShakeScreen(CutShake);
                        return true;
                    }, false);
            }
            // lbCut is set only when a new world bit is recorded, so a removal in an already
            // recorded world still shows message 323.
            if(lbCut)
            {
                pIHost.World.Presentation.PlaySoundAtPlayer(CutSoundA, CutVolumeA);
                pIHost.World.Presentation.PlaySoundAtPlayer(CutSoundB, CutVolumeB);
            }
            else
                pIHost.World.Presentation.AddGeneralMessage(323);
            return true;
        }
    }
}
