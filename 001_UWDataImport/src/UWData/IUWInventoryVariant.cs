namespace UWDataImport.UWData
{
    /// <summary>Where the two games differ about what the player carries: the carry limit, body slots and container masks.</summary>
    public interface IUWInventoryVariant
    {
        int LoreLookTarget { get; }
        int CarryLimit(DataImport pOData);
        bool FitsBodySlot(UWObject pOItem, UWArmorItemMap.BodySlot peSlot, UWArmorItemMap.BodySlot peMainHand, UWObjectClassProperties pOClasses);
        bool TryGetPreferredBodySlot(UWObject pOItem, UWObjectClassProperties pOClasses, out UWArmorItemMap.BodySlot peSlot);
        bool MatchesContainerMask(int piMask, UWObject pOItem, UWObjectClassProperties pOClasses);
    }
}
