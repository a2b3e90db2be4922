/*
 * UWInventoryView holds a snapshot of what the inventory window draws, rebuilt by Refresh from a
 * UWInventoryModel and the imported data. The snapshot covers SlotCount backpack cells, SlotCount
 * cells of the open container, one cell per UWPaperdollLayout.IconSlots entry, the open
 * container's picture, the two scroll arrows and the remaining carry weight. Its public state is
 * set only by Refresh, so it stays stale until Refresh runs again after a model change. PageSlot
 * chooses which eight-cell array a window cell reads. The static helpers turn a clicked spot into
 * a control and a scroll delta. They also route a carried item to the parent container, to a
 * container in a backpack slot, or to a free backpack slot, and report the outcome.
 */
namespace UWDataImport.UWData
{
    /// <summary>Inventory window state: slot pictures, scroll arrows and remaining weight.</summary>
    public sealed class UWInventoryView
    {

        public enum ControlEnum
        {

            None,
            ScrollUp,
            ScrollDown,
            ContainerIcon,
            // The right shoulder's box, where a right click puts the open container away.
            RightShoulder,

            /// <summary>
            /// These aliases share values with ScrollUp and ScrollDown. A switch may therefore use
            /// only one name of each pair as a case label, or the labels collide.
            /// </summary>
            ContainerScrollUp = ScrollUp,
            ContainerScrollDown = ScrollDown

        }

        public struct Slot
        {
            public UWObject Item;
            public UWTexture Picture;
            /// <summary>
            /// Count is 0 for an empty slot and at least 1 otherwise, as fSlot sets it through
            /// UWStackRules.CountAtLeastOne.
            /// </summary>
            public int Count;

            /// <summary>True when the stack count should be printed.</summary>
            public bool ShowsCount
            {
                get { return Count > 1; }
            }
        }

        public const int SlotCount = 8;

        public const int ScrollStep = 4;

        public const int NoPlaceMessage = 259;

        /// <summary>
        /// Refresh overwrites these arrays element by element. The array references themselves
        /// never change, so a caller may keep hold of them across refreshes.
        /// </summary>
        public readonly Slot[] Backpack = new Slot[SlotCount];
        public readonly Slot[] Container = new Slot[SlotCount];
        /// <summary>
        /// Entry i shows the item equipped in UWPaperdollLayout.IconSlots[i].Slot.
        /// </summary>
        public readonly Slot[] Hands = new Slot[UWPaperdollLayout.IconSlots.Length];

        public UWObject OpenContainer { get; private set; }

        public bool ShowsContainer
        {
            get { return OpenContainer != null; }
        }

        public UWTexture ContainerPicture { get; private set; }

        public bool ShowsScrollUp { get; private set; }

        public bool ShowsScrollDown { get; private set; }

        public int RemainingStones { get; private set; }

        /// <summary>
        /// This is the cache key for ContainerPicture. The picture is rebuilt only when the open
        /// container or the texture set differs by reference from the previous Refresh.
        /// </summary>
        private UWObject mOPictureFor;
        private UWTextures mOPictureTextures;


        /// <summary>Slot a window cell shows: the open container windows the backpack.</summary>
        public Slot PageSlot(int piSlot)
        {
            // While a container is open, every index reads Container and none reads Backpack.
            // piSlot must be 0–7, or the array access throws.
            return ShowsContainer ? Container[piSlot] : Backpack[piSlot];
        }


        /// <summary>Re-reads the window from the model.</summary>
        public void Refresh(UWInventoryModel pOModel, DataImport pOData, int piMaxLoad = -1)
        {
            // A null model or null data is accepted here. With a null model every slot comes out
            // empty, and RemainingStones is 0 unless both model and data are present.
            UWObject? poContainer = pOModel?.OpenContainer;
            OpenContainer = poContainer;
            UWTextures? poTextures = pOData?.Textures;

            for (int i = 0; i < SlotCount; i++)
            {
                // A backpack shorter than SlotCount leaves the remaining cells empty instead of
                // reading past its end.
                Backpack[i] = fSlot(pOModel != null && i < pOModel.Backpack.Length ? pOModel.Backpack[i] : null, pOModel, poTextures);
                Container[i] = fSlot(poContainer != null ? pOModel.GetContainerItem(i) : null, pOModel, poTextures);
            }

            for (int i = 0; i < Hands.Length; i++)
            {
                Hands[i] = fSlot(pOModel != null ? pOModel.GetEquipped(UWPaperdollLayout.IconSlots[i].Slot) : null, pOModel, poTextures);
            }

            // The comparison is by reference, so only a change of container object or texture set
            // triggers the OpenContainerPicture lookup.
            if (poContainer != mOPictureFor || poTextures != mOPictureTextures)
            {
                mOPictureFor = poContainer;
                mOPictureTextures = poTextures;
                ContainerPicture = UWObjectAppearance.OpenContainerPicture(poTextures, poContainer);
            }

            // The up arrow follows CanIncreaseContainerScrollOffset, matching ScrollDeltaOf, where
            // ScrollUp adds ScrollStep (4) and ScrollDown subtracts it.
            ShowsScrollUp = poContainer != null && pOModel.CanIncreaseContainerScrollOffset;
            ShowsScrollDown = poContainer != null && pOModel.CanDecreaseContainerScrollOffset;
            // A piMaxLoad of 0 or more overrides the player's limit. The default of -1 falls back
            // to InitialPlayer.MaxWeight, or to 0 without a player. For example, -1 with a
            // MaxWeight of 60 gives a limit of 60.
            int piLimit = piMaxLoad >= 0 ? piMaxLoad : pOData != null && pOData.InitialPlayer != null
                ? pOData.InitialPlayer.MaxWeight
                : 0;
            // The carried total is handed over in tenths of a stone, taken from the common object
            // properties. UWInventoryWeight.RemainingStones combines it with the limit.
            RemainingStones = pOModel != null && pOData != null
                ? UWInventoryWeight.RemainingStones(piLimit, pOModel.GetCarriedTenthStones(pOData.CommonObjectProperties))
                : 0;
        }

        private static Slot fSlot(UWObject? pOItem, UWInventoryModel? pOModel, UWTextures? pOTextures)
        {
            // The item's Icon is preferred, with Texture as the fallback. An empty slot gets no
            // picture.
            UWTexture? poPicture = pOItem == null ? null : (pOItem.Icon ?? pOItem.Texture);
            // The item that is currently open as a container shows its open picture instead. If no
            // open picture is found, it keeps the closed one.
            if (pOModel != null && pOModel.IsContainerOpen(pOItem))
            {
                poPicture = UWObjectAppearance.OpenContainerPicture(pOTextures, pOItem) ?? poPicture;
            }

            return new Slot
            {
                Item = pOItem,
                Picture = poPicture,
                Count = pOItem != null ? UWStackRules.CountAtLeastOne(pOItem) : 0
            };
        }


        /// <summary>Panel control behind the spot peSpot, if the panel has one there.</summary>
        public static ControlEnum ControlOf(UWClickRules.InventorySpot peSpot)
        {
            // Every spot not listed here maps to None.
            switch (peSpot)
            {
                case UWClickRules.InventorySpot.ScrollLeft: return ControlEnum.ScrollUp;
                case UWClickRules.InventorySpot.ScrollRight: return ControlEnum.ScrollDown;
                case UWClickRules.InventorySpot.ContainerIcon: return ControlEnum.ContainerIcon;
                case UWClickRules.InventorySpot.RightShoulder: return ControlEnum.RightShoulder;
                default: return ControlEnum.None;
            }
        }


        /// <summary>Scroll offset delta a single click on the control applies.</summary>
        public static int ScrollDeltaOf(ControlEnum peControl)
        {
            // Only the two scroll controls move the offset; ContainerIcon, RightShoulder and None
            // all give 0.
            switch (peControl)
            {
                case ControlEnum.ScrollUp: return ScrollStep;
                case ControlEnum.ScrollDown: return -ScrollStep;
                default: return 0;
            }
        }


        public enum PutOutcomeEnum
        {

            /// <summary>The carried item was put down.</summary>
            Placed,

            /// <summary>The container refused it; the cursor keeps it.</summary>
            Refused,

            /// <summary>No free backpack slot to put it in.</summary>
            NoPlace,

            // The names the callers read the same outcomes by.
            Done = Placed,
            /// <summary>
            /// These are aliases only. Each has the value of the outcome it names, so a caller
            /// testing Done, Nothing or Placed gets the same answer.
            /// </summary>
            Nothing = Placed,
            Rejected = Refused,
            ContainerRejected = Refused,
            TooHeavy = NoPlace,
            DidNotFit = NoPlace

        }


        /// <summary>Puts the carried item one level up from the open container.</summary>
        public static PutOutcomeEnum PutOneLevelUp(UWInventoryModel pOModel)
        {
            // With a parent container the item goes there, and a refusal gives Refused. Only at
            // the top level is the first free backpack slot tried, where failure gives NoPlace.
            UWObject? poParent = pOModel.ParentContainer;
            if (poParent != null)
            {
                return pOModel.DropCursorItemIntoContainerItem(poParent, false) ? PutOutcomeEnum.Placed : PutOutcomeEnum.Refused;
            }

            return pOModel.DropCursorItemInFirstFreeBackpackSlot() ? PutOutcomeEnum.Placed : PutOutcomeEnum.NoPlace;
        }


        /// <summary>Drops a carried item on a backpack slot, a nested container takes it.</summary>
        public static PutOutcomeEnum DropOnBackpackSlot(UWInventoryModel pOModel, int piSlot)
        {
            // An out-of-range piSlot counts as an empty slot and is still passed on to
            // DropCursorItemInBackpack.
            UWObject? poSlot = piSlot >= 0 && piSlot < pOModel.Backpack.Length ? pOModel.Backpack[piSlot] : null;
            // If a container sits in the target slot, the item goes inside it. A refusal there
            // yields Refused, not NoPlace.
            if (poSlot != null && poSlot.GetCategory() == UWObject.ObjectCategoryEnum.Containers)
            {
                return pOModel.DropCursorItemIntoContainerItem(poSlot, false) ? PutOutcomeEnum.Placed : PutOutcomeEnum.Refused;
            }

            return pOModel.DropCursorItemInBackpack(piSlot) ? PutOutcomeEnum.Placed : PutOutcomeEnum.NoPlace;
        }
    }
}
