/*
 * Gathers the outcomes of one body step as separate flags, plus the index and item id of an object
 * hit, so a caller can check several at once.
 */
namespace UWDataImport.UWData
{
    /// <summary>What one step of a creature's body met (UWCreatureMotion.Step).</summary>
    public struct StepResult
    {
        public bool Collided;
        public bool Stuck;
        public bool HeadingDeflected;
        public bool TileChanged;
        public bool HitObject;
        public bool HitClosedDoor;
        public int HitObjectIndex;
        public int HitObjectItemId;
        public bool Drowned;
        public bool LavaBurn;
        public bool TouchedCeiling;
    }
}
