namespace UWDataImport.UWData
{
    /// <summary>
    /// Whom or what a blow goes to: the player, a creature by its index, an object, or a thing in
    /// flight. Body is the struck body when the striker already found it (the scene's damageable);
    /// left null, the world looks it up.
    /// </summary>
    public readonly struct UWDamageTarget
    {
        public readonly UWDamageTargetKind Kind;
        public readonly int Index;
        public readonly UWObject Object;
        public readonly object Body;

        private UWDamageTarget(UWDamageTargetKind peKind, int piIndex, UWObject pOObject, object pOBody)
        {
            Kind = peKind;
            Index = piIndex;
            Object = pOObject;
            Body = pOBody;
        }

        public static UWDamageTarget ThePlayer => new UWDamageTarget(UWDamageTargetKind.Player, 1, null, null);

        // A creature by its index in the level's objects.
        public static UWDamageTarget Creature(int piIndex, object pOBody = null)
        {
            return new UWDamageTarget(UWDamageTargetKind.Creature, piIndex, null, pOBody);
        }

        public static UWDamageTarget ObjectOf(UWObject pOObject, object pOBody = null)
        {
            return new UWDamageTarget(UWDamageTargetKind.Object, -1, pOObject, pOBody);
        }

        public static UWDamageTarget InFlight(int piFlightIndex)
        {
            return new UWDamageTarget(UWDamageTargetKind.InFlight, piFlightIndex, null, null);
        }
    }
}
