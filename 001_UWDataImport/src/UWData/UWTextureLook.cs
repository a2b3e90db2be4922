namespace UWDataImport.UWData
{
    /// <summary>What the texture scaling draws.</summary>
    public enum UWTextureLookEnum { Pixels = 0, Smooth = 1, Xbr = 2 }

    /// <summary>The texture look as the settings store it, a number.</summary>
    public static class UWTextureLook
    {
        /// <summary>The look the older two xBR switches asked for: xBR when either was on.</summary>
        public static int FromXbrSwitches(bool pbTextures, bool pbSprites)
        {
            return (int)(pbTextures || pbSprites ? UWTextureLookEnum.Xbr : UWTextureLookEnum.Pixels);
        }

        /// <summary>A stored number as a look; a number that is none of them is the plain pixels.</summary>
        public static UWTextureLookEnum Of(int piValue)
        {
            return piValue == (int)UWTextureLookEnum.Smooth || piValue == (int)UWTextureLookEnum.Xbr
                ? (UWTextureLookEnum)piValue : UWTextureLookEnum.Pixels;
        }
    }
}
