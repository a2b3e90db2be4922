namespace UWDataImport.UWData
{
    /// <summary>The scene's side of one creature: its body, its sounds, its effects and its trace.</summary>
    public interface ICreatureView
    {
        // The target a blow on this creature is delivered to.
        UWDamageTarget DamageTarget { get; }
        UWCreatureRef Ref { get; }
        void MarkDestroyed();
        void PlaySound(int piSound);
        void PlayMissSound();
        void PlayStruckSound(in UWAttackOutcome pOOutcome);
        // A missile height of 0 places the effect by the struck part alone.
        void ShowHitEffect(int piPart, int piDamage, int piMissileZ = 0);
        void ShowDrowning();
        void CompleteDeath();
        // Glides the body to the record's position over the given interval.
        void PlaceBody(int piInterval);
        void SetBodyNow();
        void ShowMotion(UWCritterBrain.Motion pOMotion);
        void Trace(string psFormat, params object[] pOArguments);
        void Event(string psFormat, params object[] pOArguments);
    }
}
