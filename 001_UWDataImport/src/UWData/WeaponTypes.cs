namespace UWDataImport.UWData
{
    /// <summary>
    /// What the player's hand shows. Each left-handed member sits exactly four after its
    /// right-handed one (UWCombat.GetWeaponTypeForWeapon adds 4).
    /// </summary>
    public enum WeaponTypes
    {
        RightHandSword = 0,
        RightHandAxe = 1,
        RightHandMace = 2,
        RightHandFist = 3,
        LeftHandSword = 4,
        LeftHandAxe = 5,
        LeftHandMace = 6,
        LeftFist = 7,
        NotAWeapon = 8,
    }
}
