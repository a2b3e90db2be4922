namespace UWDataImport.UWData
{
    /// <summary>Where a weapon picture is drawn in the view, in view pixels.</summary>
    public sealed class WeaponCoordinate
    {
        public int X;
        public int Y;

        public WeaponCoordinate(int piX, int piY)
        {
            X = piX;
            Y = piY;
        }
    }
}
