namespace UWDataImport.UWData
{
    /// <summary>What a damage request on the player came from.</summary>
    public enum UWDamageSource
    {
        Other = 0,
        CreatureBlow,
        Missile,
        Blast,
        Lava,
        Drowning,
        Fall,
        Trap,
        SleepSurface,
        PotionTrap,
        Leeches,
        SleepPoison,
        Starvation,
        PoisonTick,
        Curse,
        Backfire,
        VoidDrain,
        ArrivalNowhere,
    }
}
