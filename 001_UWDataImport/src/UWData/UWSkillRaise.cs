/*
 * Picks a skill-raise roll in 0..piRange-1 according to the mode returned by ModeSource: Highest
 * always yields 0, Fixed yields a repeatable value hashed from the name, three stats and the extra
 * numbers, and any other mode calls the supplied random function. FixedRoll mixes inputs byte by
 * byte into an FNV-1a style hash, then applies a finalizer and reduces it modulo the range.
 */
using System;

namespace UWDataImport.UWData
{
    public static class UWSkillRaise
    {
        public static Func<UWSkillRaiseEnum> ModeSource { get; set; } = null;
        /// <summary>
        /// With no ModeSource set, Mode is Off, which falls through to the random branch.
        /// </summary>
        public static UWSkillRaiseEnum Mode => ModeSource?.Invoke() ?? UWSkillRaiseEnum.Off;

        public static int Roll(
            int piRange,
            Func<int, int> pRandom,
            string psName,
            int piStrength,
            int piDexterity,
            int piIntelligence,
            int piSkill,
            int piValue
        )
        {
            // A range of 1 or less has a single outcome, so 0 is returned without calling pRandom
            // or hashing.
            if (piRange <= 1)
                return 0;

            switch (Mode)
            {
                case UWSkillRaiseEnum.Highest:
                    return 0;
                case UWSkillRaiseEnum.Fixed:
                    return FixedRoll(piRange, psName, piStrength, piDexterity, piIntelligence, piSkill, piValue);
                default:
                    return pRandom(piRange);
            }
        }

        public static int FixedRoll(
            int piRange,
            string psName,
            int piStrength,
            int piDexterity,
            int piIntelligence,
            params int[] piNumbers
        )
        {
            // FNV-1a 32-bit offset basis; fMix folds in only the low 8 bits of each argument.
            uint luHash = 2166136261u;

            void fMix(int piByte)
            {
                luHash = (luHash ^ (uint)(piByte & 0xff)) * 16777619u;
            }

            string lsName = psName ?? string.Empty;
            for (int i = 0; i < lsName.Length; i++)
            {
                char lc = lsName[i];
                fMix(lc);
                // Mixing the high byte too keeps characters above 255 distinct.
                fMix(lc >> 8);
            }

            // A zero byte marks where the name ends before the stats, which contribute only their
            // low byte.
            fMix(0);
            fMix(piStrength);
            fMix(piDexterity);
            fMix(piIntelligence);

            foreach (int liNumber in piNumbers)
            {
                fMix(liNumber);
                fMix(liNumber >> 8);
            }

            // Avalanche finalizer for low-bit mixing, so small changes in roll counts alter the result.
            luHash ^= luHash >> 15;
            luHash *= 0x2c1b3c6du;
            luHash ^= luHash >> 12;

            // Unsigned modulo keeps the result non-negative, e.g. range 6 gives 0 to 5.
            return (int)(luHash % (uint)piRange);
        }
    }
}
