using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One weapon kind in one hand (the first game): 28 pictures, for each of the three swings
    /// four pictures winding up and five striking, then the picture held ready; each picture has
    /// its place in the view.
    /// </summary>
    public sealed class UWWeaponAnimation
    {
        public const int PowerupFrames = 4;
        public const int ReleaseFrames = 5;
        public const int SwingFrames = PowerupFrames + ReleaseFrames;
        public const int Swings = 3;
        public const int Pictures = Swings * SwingFrames + 1;

        private readonly List<UWTexture> mOPictures;
        private readonly List<WeaponCoordinate> mOPlaces;
        private readonly int miFirst;

        /// <param name="pOPictures">WEAPONS.GR's pictures.</param>
        /// <param name="pOPlaces">Each picture's place, parallel to them.</param>
        /// <param name="piFirst">Where this kind's 28 pictures begin.</param>
        public UWWeaponAnimation(List<UWTexture> pOPictures, List<WeaponCoordinate> pOPlaces, int piFirst)
        {
            mOPictures = pOPictures;
            mOPlaces = pOPlaces;
            miFirst = piFirst;
        }

        // A frame past the last holds the last.
        public UWTexture GetPowerupFrame(AttackTypes peAttack, int piFrame) => fPicture(fSwing(peAttack) + UWMath.Clamp(piFrame, 0, PowerupFrames - 1));
        public WeaponCoordinate GetPowerupCoord(AttackTypes peAttack, int piFrame) => fPlace(fSwing(peAttack) + UWMath.Clamp(piFrame, 0, PowerupFrames - 1));
        public UWTexture GetReleaseFrame(AttackTypes peAttack, int piFrame) => fPicture(fSwing(peAttack) + PowerupFrames + UWMath.Clamp(piFrame, 0, ReleaseFrames - 1));
        public WeaponCoordinate GetReleaseCoord(AttackTypes peAttack, int piFrame) => fPlace(fSwing(peAttack) + PowerupFrames + UWMath.Clamp(piFrame, 0, ReleaseFrames - 1));
        public UWTexture GetReadyFrame() => fPicture(Swings * SwingFrames);
        public WeaponCoordinate GetReadyCoord() => fPlace(Swings * SwingFrames);

        public int GetReleaseFrameCount(AttackTypes peAttack) => ReleaseFrames;

        // Slash, hack and stab have their own swings; any other attack shows the slash.
        private static int fSwing(AttackTypes peAttack)
        {
            int liSwing = (int)peAttack;
            return (liSwing >= 0 && liSwing < Swings ? liSwing : 0) * SwingFrames;
        }

        private UWTexture fPicture(int piOffset)
        {
            int liAt = miFirst + piOffset;
            return liAt < mOPictures.Count ? mOPictures[liAt] : null;
        }

        private WeaponCoordinate fPlace(int piOffset)
        {
            int liAt = miFirst + piOffset;
            return liAt < mOPlaces.Count ? mOPlaces[liAt] : new WeaponCoordinate(0, 0);
        }
    }
}
