namespace UWDataImport.UWData
{
    /// <summary>
    ///   Using a UW2 wall control: a wall switch flips itself, a lever or switch picture steps its flags,
    ///   and either way the trap check runs on the thing's own tile.
    /// </summary>
    public static class UWUseRulesUw2
    {
        public const int LeverId = 0x161;

        public const int SwitchPictureId = 0x162;

        // Wall switches: id & SwitchClassMask == SwitchClassBase.
        private const int SwitchClassMask = 0x1F0;
        /// <summary>
        /// 0x17A &amp; 0x1F0 = 0x170, so 0x17A counts as a switch. LeverId masks to 0x160, so
        /// levers and switch pictures are matched by id instead.
        /// </summary>
        private const int SwitchClassBase = 0x170;

        private const int FlagsSteps = 7;
        private const int AlwaysFlip = 3;

        public static bool IsWallControl(UWObject pOThing)
        {
            return pOThing != null
                && ((pOThing.ID & SwitchClassMask) == SwitchClassBase
                    || pOThing.ID == LeverId
                    || pOThing.ID == SwitchPictureId);
        }

        /// <summary>
        ///   True when the thing was a wall control and its use and trap check have run.
        /// </summary>
        public static bool UseWallControl(UWObject pOThing, IUWTrapHost pIHost)
        {
            // Without a host nothing changes and the result is false.
            if (!IsWallControl(pOThing) || pIHost == null)
            {
                return false;
            }

            if ((pOThing.ID & SwitchClassMask) == SwitchClassBase)
            {
                UWTrapRulesUw2.FlipSwitch(pOThing, AlwaysFlip, pIHost);
            }
            else
            {
                // Computed from the flags before AdvanceLever runs, with 7 wrapping to 0.
                // Afterwards the flags are forced to this value if the host left them at another
                // one.
                int iFlags = (pOThing.Flags + 1) & FlagsSteps;
                pIHost.AdvanceLever(pOThing);
                if (pOThing.Flags != iFlags)
                {
                    pOThing.Flags = (ushort)iFlags;
                }

                UWTrapLog.Detail = $"-> 0x{pOThing.ID:X} flags {iFlags}";
            }

            // The trap check runs on the thing's own tile.
            UWTrapRulesUw2.CheckTrap(pOThing, 4, pOThing.TileX, pOThing.TileY, pIHost, 0);
            return true;
        }
    }
}
