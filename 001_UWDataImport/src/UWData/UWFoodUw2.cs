using System;

namespace UWDataImport.UWData
{
    // What eating or drinking an object does in UW2. Food with nutrition raises hunger and makes a
    // sound. Plants and a few named things say their own line, and a mushroom also runs its
    // effects. A drink of negative nutrition may refresh the player or make the player pass out.
    public static class UWFoodUw2
    {
        // Nutrition of what is not food.
        const int NoNutrition = 255;

        // The food classes run 176-191.
        const int FirstFoodClass = 176, LastFoodClass = 191;

        // Object ids of the eaten things and of their leftovers.
        const int Candle = 146, Mushroom = 185, Honeycomb = 186, Ale = 187, Water = 188, Wine = 189,
            MeatOnAStick = 190, PieceOfMeat = 176,
            BoneLeft = 197, PlantThorny = 206, PlantPlain = 207, WaxLeft = 210, Eyeball = 272,
            DreamPlant = 276, Leeches = 293, BottleLeft = 317, StickLeft = 318;

        // The plants' fixed nutrition, and the string number of each eaten thing's line.
        const int ThornyNutrition = 4, PlainNutrition = 23;
        /// <summary>
        /// Each string number is passed to UWText.Block of block 1 with one added, so TooFullString
        /// 140 is read as 141.
        /// </summary>
        const int TooFullString = 140, LeechesString = 244, CandleString = 245, EyeballString = 246,
            MushroomString = 247, PlainString = 248, ThornyString = 251, WaterString = 252,
            WineString = 253, AleString = 254, QuaffString = 255;

        // Sounds: drinking, and eating by how hungry the body is after the meal.
        public const int DrinkSound = 30, FullSound = 37, FedSound = 31, HungrySound = 33;

        // Hunger from which eating sounds full, and above which it sounds fed.
        const int FullHungerFrom = 192, FedHungerAbove = 90;

        /// <summary>
        /// The lines fDrink says on passing out, on a refreshing drink and on coming to.
        /// </summary>
        const int PassOutString = 256, RefreshedString = 257, WakeString = 258;

        const int FirstTasteString = 187;
        /// <summary>
        /// The base message UWItemMessages.Taste counts the taste step from.
        /// </summary>
        internal const int FirstTasteMessage = 188;
        /// <summary>
        /// The taste step is capped at LastTasteStep, and the roll is scaled to TasteRoll.
        /// </summary>
        const int LastTasteStep = 4, TasteRoll = 20;

        // Nutrition below WeakestDrink and above NoDrink is a drink of that strength.
        const int WeakestDrink = -1, NoDrink = -127;

        // Food, the plants and the potions are used up when used.
        public static bool IsEatenOnUse(int piId)
        {
            // The range is inclusive, so PieceOfMeat (176) and MeatOnAStick (190) count as food,
            // and Candle (146) does not.
            return (piId >= FirstFoodClass && piId <= LastFoodClass) ||
                piId == PlantThorny || piId == PlantPlain || piId == DreamPlant ||
                UWCarriedSpellRulesUw2.IsPotion(piId);
        }

        // Eating from the head also takes the candle, the eyeball and the leeches.
        public static bool IsEatenFromHead(int piId)
        {
            return IsEatenOnUse(piId) || piId == Candle || piId == Eyeball || piId == Leeches;
        }

        // The leftover of an eaten object, 0 for none.
        public static int LeftoverOf(int piId)
        {
            // Ids not listed here, the plants and potions among them, leave nothing behind.
            switch (piId)
            {
                case MeatOnAStick: return StickLeft;
                case PieceOfMeat: return BoneLeft;
                case Honeycomb: return WaxLeft;
                case Ale:
                case Water:
                case Wine: return BottleLeft;
                default: return 0;
            }
        }

        /// <summary>
        /// Returns the object's own line, or 0 for none. For a plant it also sets the nutrition,
        /// because plants lie outside the food classes and arrive with NoNutrition.
        /// </summary>
        private static int fLineOf(int piId, ref int piNutrition)
        {
            switch (piId)
            {
                case Mushroom: return MushroomString;
                case Eyeball: return EyeballString;
                case Candle: return CandleString;
                case Leeches: return LeechesString;
                case Ale: return AleString;
                case Wine: return WineString;
                case Water: return WaterString;
                case PlantThorny:
                    piNutrition = ThornyNutrition;
                    return ThornyString;
                case PlantPlain:
                case DreamPlant:
                    piNutrition = PlainNutrition;
                    return PlainString;
            }
            // Potions say the quaff line, and everything else has no line.
            return UWCarriedSpellRulesUw2.IsPotion(piId) ? QuaffString : 0;
        }

        // Eats or drinks the object. Positive nutrition feeds the player (or is refused when too
        // full). Negative nutrition is a drink. Nothing is not food when it has no line of its own.
        public static OutcomeEnum Eat(UWObject pOFood, DataImport pOData, UWPlayerVitals pOVitals,
            Action<string> pfSay, Action pfPassOut, Action<int> pfSound = null)
        {
            int iId = pOFood.ID;
            // Only the food classes read a nutrition from the table. Every other id starts at
            // NoNutrition, so it is edible only through a line from fLineOf.
            int iNutrition = iId >= FirstFoodClass && iId <= LastFoodClass ? pOData.ObjectClassProperties.GetFoodNutrition(iId) : NoNutrition;
            int iLine = fLineOf(iId, ref iNutrition);
            // Candle, eyeball, leeches and potions keep NoNutrition but have a line, so they pass
            // this check.
            if (iNutrition == NoNutrition && iLine == 0) return OutcomeEnum.NotFood;

            // The mushroom is in the food classes, so it has both table nutrition and a line.
            if (iId == Mushroom)
            {
                // The mushroom's effects come before the hunger change.
                UWItemUse.MushroomEffects(pOVitals);
            }

            // NoNutrition (255) is positive, so line-only things such as potions and the candle
            // also come this way.
            if (iNutrition > 0)
            {
                // NoNutrition skips ChangeHunger. A false result refuses the meal before any sound
                // or line.
                if (iNutrition != NoNutrition && !pOVitals.ChangeHunger(iNutrition))
                {
                    pfSay(fLine(pOData, TooFullString));
                    return OutcomeEnum.TooFull;
                }

                // A potion sounds like drinking, food by how hungry the body now is.
                if (pfSound != null)
                    pfSound(UWCarriedSpellRulesUw2.IsPotion(iId) ? DrinkSound :
                        pOVitals.Hunger >= FullHungerFrom ? FullSound :
                        pOVitals.Hunger > FedHungerAbove ? FedSound : HungrySound);

                // The sound is played before the line is said.
                if (iLine != 0)
                {
                    pfSay(fLine(pOData, iLine));
                    return OutcomeEnum.Eaten;
                }

                // Plain food tells its taste, by a roll and the food's quality.
                pfSay(UWItemMessages.Taste(pOData, iId, TasteStep(pOFood), FirstTasteMessage));
                return OutcomeEnum.Eaten;
            }

            // A drink sounds, says its line and works by its strength.
            if (iNutrition < 0)
            {
                if (pfSound != null) pfSound(DrinkSound);
                pfSay(fLine(pOData, iLine));
                // Only nutrition from -2 to -126 acts, with its sign flipped: -5 drinks at
                // strength 5. A drink at -1 or -127 only sounds and says its line.
                if (iNutrition < WeakestDrink && iNutrition > NoDrink) fDrink(pOData, pOVitals, -iNutrition, pfSay, pfPassOut);
            }
            else pfSay(fLine(pOData, iLine));

            // Zero-nutrition food and every drink end as Eaten, whatever fDrink did.
            return OutcomeEnum.Eaten;
        }

        /// <summary>
        /// The step of plain food's taste: the roll scaled by TasteRoll/32768, plus the quality,
        /// shifted right by 4 and capped at LastTasteStep. A scaled roll of 10 with quality 30
        /// gives 40 >> 4 = 2.
        /// </summary>
        public static int TasteStep(UWObject pOFood)
        {
            return Math.Min(LastTasteStep, (UWRandom.Next(32768) * TasteRoll / 32768 + pOFood.Quality) >> 4);
        }

        /// <summary>
        /// Only the Refreshing and PassedOut results say anything; other results are silent.
        /// </summary>
        private static void fDrink(DataImport pOData, UWPlayerVitals pOVitals, int piStrength, Action<string> pfSay, Action pfPassOut)
        {
            UWPlayerVitals.DrinkResult eResult = pOVitals.Drink(piStrength);

            if (eResult == UWPlayerVitals.DrinkResult.Refreshing) pfSay(fLine(pOData, RefreshedString));
            if (eResult != UWPlayerVitals.DrinkResult.PassedOut) return;

            pfSay(fLine(pOData, PassOutString));
            // The pass-out line is said before the optional callback.
            if (pfPassOut != null) pfPassOut();

            // HP is read after pfPassOut has run, so what that callback does to HP decides whether
            // the player wakes.
            if (pOVitals.CurrentHP > 0)
            {
                // Still alive: the player comes to and shakes it off.
                pfSay(fLine(pOData, WakeString));
                pOVitals.ShakeAfterPassingOut();
            }
        }

        private static string fLine(DataImport pOData, int piString)
        {
            return UWText.Block(pOData, 1, piString + 1, string.Empty);
        }

        // NotFood: not edible; TooFull: refused for hunger; Eaten: used up.
        public enum OutcomeEnum { NotFood, TooFull, Eaten, Unknown }
    }
}
