using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The power gem (POWER.GR): picture 0 out of combat, 1 in combat without a charge, 2 to 8
    /// the charge building, and from 9 on the full charge, shown in turn.
    /// </summary>
    public sealed class UWPowerGem
    {
        public const int FirstPowering = 2;
        /// <summary>The frame of a full charge; GetFrame gives 0 to this.</summary>
        public const int FullFrame = 9;

        public UWPowerGem(UWTextures pOTextures)
        {
            List<UWTexture> lOPictures = pOTextures.GetTexturesByType(UWTexture.TextureTypes.POWER);
            Inactive = lOPictures.Count > 0 ? lOPictures[0] : null;
            Unpowered = lOPictures.Count > 1 ? lOPictures[1] : null;
            for (int liAt = FirstPowering; liAt < lOPictures.Count; liAt++)
            {
                (liAt < FullFrame ? Powering : FullyPowered).Add(lOPictures[liAt]);
            }
        }

        public UWTexture Inactive { get; }
        public UWTexture Unpowered { get; }
        public List<UWTexture> Powering { get; } = new List<UWTexture>();
        public List<UWTexture> FullyPowered { get; } = new List<UWTexture>();

        /// <summary>The frame of a charge of 0 to 100: 0 to 9 in even steps, 9 only at 100.</summary>
        public static int GetFrame(int piCharge)
        {
            int liCharge = System.Math.Max(0, System.Math.Min(100, piCharge));
            return liCharge * FullFrame / 100;
        }

        /// <summary>A ranged weapon's gem: full while it is aimed, else without a charge.</summary>
        public static int GetRangedFrame(bool pbTargeting)
        {
            return pbTargeting ? FullFrame : 1;
        }
    }
}
