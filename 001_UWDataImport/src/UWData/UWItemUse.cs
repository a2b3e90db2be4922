using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Using a carried thing that acts at once, with no target: eating and drinking, the lights,
    /// the bedroll, the seed, an instrument or the pole, incense, and the spell a wand or potion
    /// carries. The engine's side of each (sleep, fishing, sound, the message scroll) goes through
    /// the host.
    /// </summary>
    public static class UWItemUse
    {
        public const int IncenseId = 277;
        public const int LeechesId = 0x125;

        // The strength a drink makes its drinker drunk with.
        public const int AleStrength = 2;
        public const int PortStrength = 3;
        public const int WineStrength = 4;
        public const int LeechDice = UWToolRulesUw2.LeechDice;

        /// <summary>The first game's "you are too full to eat that".</summary>
        public const int TooFullMessage = 127;
        /// <summary>The incense's smoke and the vision it gives.</summary>
        public const int IncenseMessage = 229;
        public const int IncenseFlashColour = 0x60;
        public const float IncenseFlashSeconds = 1f;

        /// <summary>The spell a thing casts when used; Exists false for none.</summary>
        public struct SpellRef
        {
            public bool Exists;
            /// <summary>The effect's class; negative when Effect is a place in the spell list.</summary>
            public int MajorClass;
            public int Effect;
        }

        public static SpellRef SpellOf(UWObject pOItem, DataImport pOData)
        {
            SpellRef lRef = new SpellRef();
            UWObject lOSpell;
            int liId, liPower;
            bool lbBlast;
            if (pOItem != null && !pOItem.HasQuantity
                && UWObjectMechanics.TryDecodeSpell(pOItem, null, false, out lOSpell, out liId, out liPower, out lbBlast) && lbBlast)
            {
                lRef.Exists = true;
                lRef.MajorClass = liId;
                lRef.Effect = liPower;
            }

            return lRef;
        }

        /// <summary>Uses a carried thing that needs no target; false when it is not one of those.</summary>
        public static bool TryUseImmediately(UWObject pOItem, DataImport pOData, UWPlayerVitals pOVitals, UWInventoryModel pOInventory, IUWItemUseHost pIHost)
        {
            if (pOItem == null || pIHost == null)
            {
                return false;
            }

            int liId = pOItem.ID;
            if (UWFoodTable.TryGet(liId, out UWFoodTable.Row _) || fPlainNutrition(liId, pOData) != UWObjectClassProperties.NoNutrition)
            {
                if (TryEat(pOItem, pOData, pOVitals, pIHost) && pOInventory != null)
                {
                    Consume(pOItem, pOInventory);
                }

                return true;
            }

            if (liId == UWObjectIds.Bedroll)
            {
                return pIHost.TrySleep();
            }

            if (liId == UWObjectIds.SilverSeed)
            {
                return pIHost.TryPlantSeed();
            }

            if (pIHost.IsInstrument(liId))
            {
                return pIHost.PlayInstrument(pOItem);
            }

            if (liId == UWToolRulesUw2.FishingPole)
            {
                return pIHost.TryFish();
            }

            if (UWObjectMechanics.IsUnlitLight(liId) || UWObjectMechanics.IsLitLight(liId))
            {
                ToggleLight(pOItem, pOData, pOInventory, pIHost.AddGeneralMessage, null);
                return true;
            }

            if (liId == IncenseId)
            {
                BurnIncense(pOItem, pOData, pOVitals, pIHost);
                return true;
            }

            return TryCastCarriedSpell(pOItem, pOData, pOInventory, pIHost);
        }

        /// <summary>
        /// Eats or drinks the thing: its nutrition, a drink's drunkenness, the mushroom's dreams,
        /// the toadstool's poison, the leeches' bite, and its reply. False when it is no food or
        /// the player is too full; the caller takes the eaten one away.
        /// </summary>
        public static bool TryEat(UWObject pOItem, DataImport pOData, UWPlayerVitals pOVitals, IUWItemUseHost pIHost)
        {
            UWFoodTable.Row lORow;
            if (pOItem == null || pOVitals == null || pIHost == null)
            {
                return false;
            }

            if (!UWFoodTable.TryGet(pOItem.ID, out lORow))
            {
                return fEatPlainFood(pOItem, pOData, pOVitals, pIHost);
            }

            if (lORow.HasOwnNutrition && !pOVitals.ChangeHunger(lORow.Nutrition))
            {
                pIHost.AddGeneralMessage(TooFullMessage);
                return false;
            }

            switch (lORow.Effect)
            {
                case UWFoodTable.Effect.Mushroom:
                    MushroomEffects(pOVitals);
                    break;
                case UWFoodTable.Effect.Toadstool:
                    if (pOVitals.Poison < UWPlayerVitals.ToadstoolPoisonLimit)
                    {
                        pOVitals.ApplyPoison(UWPlayerVitals.ToadstoolPoison);
                    }

                    break;
            }

            int liStrength = fDrinkStrength(pOItem.ID);
            pIHost.AddGeneralMessage(lORow.Message);
            if (liStrength > 0 && pOVitals.Drink(liStrength) == UWPlayerVitals.DrinkResult.PassedOut)
            {
                pIHost.SleepPassedOut();
            }

            if (pOItem.ID == LeechesId)
            {
                // The leeches draw the poison out, and blood with it.
                pOVitals.CurePoison();
                pIHost.CursePlayer(LeechDice);
            }

            return true;
        }

        /// <summary>
        /// Food of the food classes with no row of its own (an apple, bread): it feeds by its
        /// class table's nutrition and tells its taste. False when it is no food or the player is
        /// too full.
        /// </summary>
        private static bool fEatPlainFood(UWObject pOItem, DataImport pOData, UWPlayerVitals pOVitals, IUWItemUseHost pIHost)
        {
            int liNutrition = fPlainNutrition(pOItem.ID, pOData);
            if (liNutrition == UWObjectClassProperties.NoNutrition)
            {
                return false;
            }

            if (liNutrition > 0 && !pOVitals.ChangeHunger(liNutrition))
            {
                pIHost.AddGeneralMessage(TooFullMessage);
                return false;
            }

            pIHost.AddMessage(UWItemMessages.Taste(pOData, pOItem.ID, UWFoodUw2.TasteStep(pOItem)));
            return true;
        }

        private static int fPlainNutrition(int piId, DataImport pOData)
        {
            return pOData != null && pOData.ObjectClassProperties != null
                ? pOData.ObjectClassProperties.GetFoodNutrition(piId)
                : UWObjectClassProperties.NoNutrition;
        }

        /// <summary>The mushroom's visions: the world's colours run.</summary>
        public static void MushroomEffects(UWPlayerVitals pOVitals)
        {
            if (pOVitals != null)
            {
                pOVitals.StartHallucination();
            }
        }

        /// <summary>
        /// Lights an unlit light or puts a lit one out; a spent one only says so. psSay takes a
        /// general message, pfSound the lighting's sound (either may be null).
        /// </summary>
        public static void ToggleLight(UWObject pOItem, DataImport pOData, UWInventoryModel pOInventory, Action<int> pfSay, Action pfSound)
        {
            if (pOItem == null)
            {
                return;
            }

            if (UWObjectMechanics.IsUnlitLight(pOItem.ID))
            {
                if (pOItem.Quality == 0)
                {
                    IUWGameProfile lOGame = UWGameSession.Current != null ? UWGameSession.Current.Game : UWGameProfiles.Uw1;
                    pfSay?.Invoke(lOGame.Objects.LightUsedUpString);
                    return;
                }

                pOItem.ID = (ushort)(pOItem.ID + UWObjectIds.LitLightOffset);
            }
            else if (UWObjectMechanics.IsLitLight(pOItem.ID))
            {
                pOItem.ID = (ushort)(pOItem.ID - UWObjectIds.LitLightOffset);
            }
            else
            {
                return;
            }

            pfSound?.Invoke();
            if (pOInventory != null)
            {
                pOInventory.NotifyChanged();
            }
        }

        /// <summary>Incense smoulders: a flash of its smoke and the vision; each burning takes it down a step.</summary>
        public static void BurnIncense(UWObject pOIncense, DataImport pOData, UWPlayerVitals pOVitals, IUWItemUseHost pIHost)
        {
            if (pOIncense == null || pIHost == null)
            {
                return;
            }

            pIHost.FlashWindow(IncenseFlashColour, IncenseFlashSeconds);
            pIHost.AddGeneralMessage(IncenseMessage);
            if (pOIncense.Quality > 0)
            {
                pOIncense.Quality = (ushort)(pOIncense.Quality - 1);
            }
        }

        /// <summary>
        /// A wand's or potion's spell: refused while the last one still cools down, otherwise cast
        /// and a charge spent; a drunk potion is gone.
        /// </summary>
        public static bool TryCastCarriedSpell(UWObject pOItem, DataImport pOData, UWInventoryModel pOInventory, IUWItemUseHost pIHost)
        {
            SpellRef lSpell = SpellOf(pOItem, pOData);
            if (!lSpell.Exists || pIHost == null)
            {
                return false;
            }

            if (pIHost.IsWandCoolingDown)
            {
                pIHost.PlayMagicItemRefused();
                return true;
            }

            pIHost.StartWandCooldown();
            bool lbCast = lSpell.MajorClass < 0 ? pIHost.CastSpellFromObject(lSpell.Effect) : pIHost.CastSpellByClass(lSpell.MajorClass, lSpell.Effect);
            UWCarriedSpellRulesUw2.UseCharges(pOItem, null, 1);
            if (lbCast && pOItem.GetCategory() == UWObject.ObjectCategoryEnum.Food && pOInventory != null)
            {
                Consume(pOItem, pOInventory);
            }
            else if (pOInventory != null)
            {
                pOInventory.NotifyChanged();
            }

            return true;
        }

        private static int fDrinkStrength(int piId)
        {
            switch (piId)
            {
                case UWFoodTable.AleObjectId:
                    return AleStrength;
                case UWFoodTable.PortObjectId:
                    return PortStrength;
                case UWFoodTable.WineObjectId:
                    return WineStrength;
                default:
                    return 0;
            }
        }

        /// <summary>Takes the eaten or spent one away: one of a stack, or the whole from wherever it is carried.</summary>
        public static void Consume(UWObject pOItem, UWInventoryModel pOInventory)
        {
            if (!UWStackRules.TryTakeOne(pOItem))
            {
                pOInventory.RemoveItem(pOItem);
            }

            pOInventory.NotifyChanged();
        }
    }
}
