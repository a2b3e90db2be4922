namespace UWDataImport.UWData
{
    /// <summary>Where the item on the cursor was taken from, so it can be put back there.</summary>
    public readonly struct UWCursorOrigin
    {
        public enum KindEnum
        {
            None,
            Backpack,
            Equip,
            Container,
            Stack
        }

        public readonly KindEnum Kind;
        public readonly int Index;
        public readonly UWArmorItemMap.BodySlot Slot;

        /// <summary>The container (for Container) or the stack split from (for Stack).</summary>
        public readonly UWObject Holder;

        private UWCursorOrigin(KindEnum peKind, int piIndex, UWArmorItemMap.BodySlot peSlot, UWObject pOHolder)
        {
            Kind = peKind;
            Index = piIndex;
            Slot = peSlot;
            Holder = pOHolder;
        }

        public static UWCursorOrigin None => new UWCursorOrigin(KindEnum.None, -1, UWArmorItemMap.BodySlot.Helmet, null);

        public static UWCursorOrigin Backpack(int piSlot)
        {
            return new UWCursorOrigin(KindEnum.Backpack, piSlot, UWArmorItemMap.BodySlot.Helmet, null);
        }

        public static UWCursorOrigin Equip(UWArmorItemMap.BodySlot peSlot)
        {
            return new UWCursorOrigin(KindEnum.Equip, -1, peSlot, null);
        }

        /// <summary>A place among a container's contents, by its index there.</summary>
        public static UWCursorOrigin Container(UWObject pOContainer, int piContentIndex)
        {
            return new UWCursorOrigin(KindEnum.Container, piContentIndex, UWArmorItemMap.BodySlot.Helmet, pOContainer);
        }

        /// <summary>A part split off a stack, which goes back onto it.</summary>
        public static UWCursorOrigin Stack(UWObject pOStack)
        {
            return new UWCursorOrigin(KindEnum.Stack, -1, UWArmorItemMap.BodySlot.Helmet, pOStack);
        }
    }
}
