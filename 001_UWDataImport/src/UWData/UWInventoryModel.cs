using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the player carries and holds: the eleven body slots, the eight backpack slots, the
    /// item on the cursor and the containers opened among them, with the moves between them
    /// that the inventory screens make. Each accepted change raises InventoryChanged.
    /// </summary>
    public sealed class UWInventoryModel
    {
        /// <summary>How ReturnCursorItem puts the cursor item away.</summary>
        public enum ReturnEnum
        {
            // Only back where it was taken from.
            AsTaken,
            // Where it was taken from, else anywhere it fits.
            ReturnAnyway,
            // Anywhere it fits, wherever it came from.
            ToAnySlot
        }

        public const int EquipSlotCount = UWInventoryWorkspace.EquipmentSlotCount;
        public const int BackpackSlotCount = UWInventoryWorkspace.BackpackSlotCount;

        /// <summary>Slots a container page shows at once.</summary>
        public const int ShownSlots = 8;

        private readonly Func<DataImport> mFData;
        private readonly Func<UWLevel> mFLevel;
        // The containers opened, outermost first; the last is the one shown.
        private readonly List<UWObject> mOOpened = new List<UWObject>();

        // The data and level are asked for on each use, so the model follows the level played.
        public UWInventoryModel(Func<DataImport> pFData, Func<UWLevel> pFLevel)
        {
            mFData = pFData;
            mFLevel = pFLevel;
        }

        /// <summary>The body slots, indexed by UWArmorItemMap.BodySlot.</summary>
        public UWObject[] EquipSlots { get; } = new UWObject[EquipSlotCount];

        public UWObject[] Backpack { get; } = new UWObject[BackpackSlotCount];

        public UWObject CursorItem { get; private set; }

        public bool IsLeftHanded { get; private set; }

        public UWArmorItemMap.BodySlot MainHandSlot => IsLeftHanded ? UWArmorItemMap.BodySlot.LeftHandSlot : UWArmorItemMap.BodySlot.RightHandSlot;

        /// <summary>How often a character's things were loaded, so views can tell a new load.</summary>
        public int LoadCount { get; private set; }

        /// <summary>True while a change is raised that the player did not make (a light burning down).</summary>
        public bool IsQuietChange { get; private set; }

        /// <summary>The load the character's record gave when loaded, in tenths of a stone.</summary>
        public int RecordedTenthStones { get; private set; }

        public event Action InventoryChanged;

        /// <summary>The brightest light burning in a hand or on a shoulder, by its unlit id; -1 for none.</summary>
        public event Action<int> CarriedLightChanged;

        public event Action<UWObject> LightBurnedOut;

        /// <summary>Learns the rune of a rune stone put among the things carried; true takes the stone.</summary>
        public Func<int, bool> LearnRuneStone { get; set; }

        public UWContainerCapacity.ResultEnum LastContainerRejection { get; private set; }

        public UWObject LastContainerRejectionContainer { get; private set; }

        public UWObject OpenContainer => mOOpened.Count > 0 ? mOOpened[mOOpened.Count - 1] : null;

        /// <summary>The container the open one lies in; null when it lies in a slot.</summary>
        public UWObject ParentContainer => mOOpened.Count > 1 ? mOOpened[mOOpened.Count - 2] : null;

        /// <summary>The first shown item of the open container, in steps of four.</summary>
        public int ContainerScrollOffset { get; private set; }

        public bool CanIncreaseContainerScrollOffset => OpenContainer != null && ContainerScrollOffset + ShownSlots < ShownCount(OpenContainer.Contents);

        public bool CanDecreaseContainerScrollOffset => OpenContainer != null && ContainerScrollOffset > 0;

        // ---- loading and the savegame's order ----

        public void LoadFromSlots(bool pbLeftHanded, UWObject[] pOEquipment, UWObject[] pOBackpack, int piRecordedTenthStones)
        {
            ClearAll();
            IsLeftHanded = pbLeftHanded;
            RecordedTenthStones = piRecordedTenthStones;
            for (int i = 0; i < EquipSlotCount; i++)
            {
                EquipSlots[i] = pOEquipment != null && i < pOEquipment.Length ? pOEquipment[i] : null;
            }
            for (int i = 0; i < BackpackSlotCount; i++)
            {
                Backpack[i] = pOBackpack != null && i < pOBackpack.Length ? pOBackpack[i] : null;
            }
            LoadCount++;
            NotifyChanged();
        }

        /// <summary>The body slot a PLAYER.DAT slot number names; the two share their order.</summary>
        public static UWArmorItemMap.BodySlot FromSavegameSlot(int piSlot)
        {
            return (UWArmorItemMap.BodySlot)piSlot;
        }

        /// <summary>The body slots in PLAYER.DAT's order, as a copy.</summary>
        public UWObject[] GetSavegameEquipment()
        {
            var lOSlots = new UWObject[EquipSlotCount];
            for (int i = 0; i < EquipSlotCount; i++)
            {
                lOSlots[i] = EquipSlots[(int)FromSavegameSlot(i)];
            }
            return lOSlots;
        }

        public void ClearAll()
        {
            Array.Clear(EquipSlots, 0, EquipSlots.Length);
            Array.Clear(Backpack, 0, Backpack.Length);
            CursorItem = null;
            mOOpened.Clear();
            ContainerScrollOffset = 0;
            ForgetContainerRejection();
            NotifyChanged();
        }

        // ---- what is carried ----

        public UWObject GetEquipped(UWArmorItemMap.BodySlot peSlot)
        {
            int liSlot = (int)peSlot;
            return liSlot >= 0 && liSlot < EquipSlotCount ? EquipSlots[liSlot] : null;
        }

        /// <summary>Everything carried: the body slots, the backpack and all they hold, deepest last; not the cursor item.</summary>
        public IEnumerable<UWObject> EnumerateAll()
        {
            var lOWalk = new Stack<UWObject>();
            for (int i = BackpackSlotCount - 1; i >= 0; i--)
            {
                lOWalk.Push(Backpack[i]);
            }
            for (int i = EquipSlotCount - 1; i >= 0; i--)
            {
                lOWalk.Push(EquipSlots[i]);
            }
            var lOSeen = new HashSet<UWObject>();
            while (lOWalk.Count > 0)
            {
                UWObject lOItem = lOWalk.Pop();
                if (lOItem == null || !lOSeen.Add(lOItem))
                {
                    continue;
                }
                yield return lOItem;
                if (lOItem.Contents != null && !lOItem.HasQuantity)
                {
                    for (int i = lOItem.Contents.Count - 1; i >= 0; i--)
                    {
                        lOWalk.Push(lOItem.Contents[i]);
                    }
                }
            }
        }

        public UWObject FindCarried(Predicate<UWObject> pFMatch)
        {
            foreach (UWObject lOItem in EnumerateAll())
            {
                if (pFMatch(lOItem))
                {
                    return lOItem;
                }
            }
            return null;
        }

        public bool IsCarried(UWObject pOItem)
        {
            return pOItem != null && FindCarried(pOFound => pOFound == pOItem) != null;
        }

        /// <summary>The load carried, in tenths of a stone; the cursor item is not counted.</summary>
        public int GetCarriedTenthStones(UWCommonObjectProperties pOCommon)
        {
            if (pOCommon == null)
            {
                return RecordedTenthStones;
            }
            int liTotal = 0;
            foreach (UWObject lOItem in EquipSlots)
            {
                liTotal += UWInventoryWeight.GetItemTenthStones(lOItem, pOCommon);
            }
            foreach (UWObject lOItem in Backpack)
            {
                liTotal += UWInventoryWeight.GetItemTenthStones(lOItem, pOCommon);
            }
            return liTotal;
        }

        /// <summary>
        /// Whether the load stays within the game's carry limit with the item (piCount of a
        /// stack, the whole thing for 0) added; what is carried already and a game without a
        /// limit always pass.
        /// </summary>
        public bool CanCarry(UWObject pOItem, int piCount = 0)
        {
            DataImport lOData = fData();
            UWCommonObjectProperties lOCommon = lOData != null ? lOData.CommonObjectProperties : null;
            int liLimit = fVariant().CarryLimit(lOData);
            if (pOItem == null || liLimit < 0 || lOCommon == null || IsCarried(pOItem))
            {
                return true;
            }
            int liWeight = UWInventoryWeight.GetItemTenthStones(pOItem, lOCommon, fRecords());
            if (piCount > 0 && piCount < UWStackRules.CountAtLeastOne(pOItem))
            {
                liWeight = liWeight / UWStackRules.CountAtLeastOne(pOItem) * piCount;
            }
            return GetCarriedTenthStones(lOCommon) + liWeight <= liLimit;
        }

        public void NotifyChanged()
        {
            InventoryChanged?.Invoke();
        }

        // ---- containers ----

        /// <summary>Opens a carried container, or one inside the open one; the one opened is shown from its start.</summary>
        public bool TryOpenContainer(UWObject pOContainer)
        {
            if (pOContainer == null || pOContainer.GetCategory() != UWObject.ObjectCategoryEnum.Container
                || IsContainerOpen(pOContainer) || !IsCarried(pOContainer))
            {
                return false;
            }
            UWObject lOOpen = OpenContainer;
            bool lbInside = lOOpen != null && lOOpen.Contents != null && lOOpen.Contents.Contains(pOContainer);
            if (!lbInside)
            {
                mOOpened.Clear();
            }
            if (fContentsOf(pOContainer) == null)
            {
                return false;
            }
            mOOpened.Add(pOContainer);
            ContainerScrollOffset = 0;
            NotifyChanged();
            return true;
        }

        /// <summary>Closes the open container; the one it lies in, if any, is shown again.</summary>
        public void CloseContainer()
        {
            if (mOOpened.Count == 0)
            {
                return;
            }
            mOOpened.RemoveAt(mOOpened.Count - 1);
            ContainerScrollOffset = 0;
            NotifyChanged();
        }

        public bool IsContainerOpen(UWObject pOContainer)
        {
            return pOContainer != null && mOOpened.Contains(pOContainer);
        }

        public void ScrollContainer(int piDelta)
        {
            if ((piDelta > 0 && CanIncreaseContainerScrollOffset) || (piDelta < 0 && CanDecreaseContainerScrollOffset))
            {
                ContainerScrollOffset = Math.Max(0, ContainerScrollOffset + piDelta);
                NotifyChanged();
            }
        }

        /// <summary>The item a slot of the open container's page shows; null past its end.</summary>
        public UWObject GetContainerItem(int piShown)
        {
            UWObject lOOpen = OpenContainer;
            if (lOOpen == null || lOOpen.Contents == null || piShown < 0)
            {
                return null;
            }
            int liIndex = ContentIndexOfShown(lOOpen.Contents, ContainerScrollOffset + piShown);
            return liIndex < lOOpen.Contents.Count ? lOOpen.Contents[liIndex] : null;
        }

        /// <summary>How many of the contents a page shows: locks, traps, triggers and spells ride inside unseen.</summary>
        public static int ShownCount(List<UWObject> pOContents)
        {
            int liCount = 0;
            if (pOContents != null)
            {
                foreach (UWObject lOItem in pOContents)
                {
                    if (fIsShown(lOItem))
                    {
                        liCount++;
                    }
                }
            }
            return liCount;
        }

        /// <summary>The index in the contents of the shown item at piShown; past the last one, the count (the end).</summary>
        public static int ContentIndexOfShown(List<UWObject> pOContents, int piShown)
        {
            if (pOContents == null)
            {
                return 0;
            }
            int liShown = 0;
            for (int i = 0; i < pOContents.Count; i++)
            {
                if (!fIsShown(pOContents[i]))
                {
                    continue;
                }
                if (liShown == piShown)
                {
                    return i;
                }
                liShown++;
            }
            return pOContents.Count;
        }

        private static bool fIsShown(UWObject pOItem)
        {
            return pOItem != null && pOItem.ID != UWLockRules.LockObjectId && pOItem.ID != UWObjectIds.SpellObject
                && !UWObjectIds.IsTrap(pOItem.ID) && !UWObjectIds.IsTrigger(pOItem.ID);
        }

        public void ForgetContainerRejection()
        {
            LastContainerRejection = UWContainerCapacity.ResultEnum.Fits;
            LastContainerRejectionContainer = null;
        }

        // ---- taking onto the cursor ----

        /// <summary>Puts a thing on the cursor; with the cursor busy it is stored wherever it fits.</summary>
        public void PickUpToCursor(UWObject pOItem)
        {
            if (pOItem == null)
            {
                return;
            }
            if (CursorItem != null)
            {
                TryStoreAnywhere(pOItem);
                return;
            }
            CursorItem = pOItem;
            NotifyChanged();
        }

        /// <summary>Splits piCount off a stack onto the empty cursor; false when it is no stack or takes all of it.</summary>
        public bool TakeFromStack(UWObject pOItem, int piCount)
        {
            int liCount = UWStackRules.Count(pOItem);
            if (pOItem == null || CursorItem != null || !UWStackRules.IsStack(pOItem) || piCount <= 0 || piCount >= liCount)
            {
                return false;
            }
            CursorItem = pOItem.CloneWithQuantity(piCount);
            pOItem.Quantity = (ushort)(liCount - piCount);
            NotifyChanged();
            return true;
        }

        public void BeginDragFromBackpack(int piSlot)
        {
            if (CursorItem == null && piSlot >= 0 && piSlot < BackpackSlotCount && Backpack[piSlot] != null)
            {
                fLift(Backpack[piSlot]);
                Backpack[piSlot] = null;
                NotifyChanged();
            }
        }

        public void BeginDragFromEquip(UWArmorItemMap.BodySlot peSlot)
        {
            UWObject lOItem = GetEquipped(peSlot);
            if (CursorItem == null && lOItem != null)
            {
                fLift(lOItem);
                EquipSlots[(int)peSlot] = null;
                NotifyChanged();
            }
        }

        /// <summary>From the open container's page, by the slot shown.</summary>
        public void BeginDragFromContainer(int piShown)
        {
            UWObject lOOpen = OpenContainer;
            if (lOOpen != null && lOOpen.Contents != null)
            {
                BeginDragFromContainerItem(lOOpen, ContentIndexOfShown(lOOpen.Contents, ContainerScrollOffset + piShown));
            }
        }

        /// <summary>From a container, by the index in its contents.</summary>
        public void BeginDragFromContainerItem(UWObject pOContainer, int piIndex)
        {
            if (CursorItem != null || pOContainer == null || pOContainer.Contents == null || piIndex < 0 || piIndex >= pOContainer.Contents.Count)
            {
                return;
            }
            UWObject lOItem = pOContainer.Contents[piIndex];
            if (lOItem == null)
            {
                return;
            }
            pOContainer.Contents.RemoveAt(piIndex);
            fLift(lOItem);
            NotifyChanged();
        }

        /// <summary>A thing coming from outside the inventory (a trade) onto the cursor.</summary>
        public void BeginDragFromExternal(UWObject pOItem)
        {
            if (pOItem != null && CursorItem == null)
            {
                CursorItem = pOItem;
                NotifyChanged();
            }
        }

        /// <summary>Takes the cursor item off the cursor and hands it over.</summary>
        public UWObject TakeCursorItem()
        {
            UWObject lOItem = CursorItem;
            if (lOItem != null)
            {
                CursorItem = null;
                NotifyChanged();
            }
            return lOItem;
        }

        /// <summary>The cursor item is gone (thrown, eaten, used up).</summary>
        public void ReleaseCursorItem()
        {
            TakeCursorItem();
        }

        // ---- putting down ----

        /// <summary>
        /// Into a backpack slot: an empty one takes it, a like stack joins it, anything else swaps
        /// onto the cursor.
        /// </summary>
        public bool DropCursorItemInBackpack(int piSlot)
        {
            if (CursorItem == null || piSlot < 0 || piSlot >= BackpackSlotCount)
            {
                return false;
            }
            if (fLearnsRune())
            {
                return true;
            }
            Backpack[piSlot] = fPutOrSwap(Backpack[piSlot]);
            NotifyChanged();
            return true;
        }

        public bool DropCursorItemInFirstFreeBackpackSlot()
        {
            int liFree = Array.IndexOf(Backpack, null);
            return liFree >= 0 && DropCursorItemInBackpack(liFree);
        }

        /// <summary>
        /// Onto a body slot that takes it (the game's rule), what was there going onto the cursor.
        /// A refusal is noted for a message when pbReport.
        /// </summary>
        public bool DropCursorItemInEquip(UWArmorItemMap.BodySlot peSlot, bool pbReport)
        {
            int liSlot = (int)peSlot;
            if (CursorItem == null || liSlot < 0 || liSlot >= EquipSlotCount)
            {
                return false;
            }
            DataImport lOData = fData();
            if (!fVariant().FitsBodySlot(CursorItem, peSlot, MainHandSlot, lOData != null ? lOData.ObjectClassProperties : null))
            {
                if (pbReport)
                {
                    fReject(UWContainerCapacity.ResultEnum.WrongType, null);
                }
                return false;
            }
            if (fLearnsRune())
            {
                return true;
            }
            EquipSlots[liSlot] = fPutOrSwap(EquipSlots[liSlot]);
            NotifyChanged();
            return true;
        }

        /// <summary>Into the open container, before the item its page shows at the slot.</summary>
        public bool DropCursorItemInContainer(int piShown)
        {
            UWObject lOOpen = OpenContainer;
            return lOOpen != null && lOOpen.Contents != null
                && DropCursorItemInContainerAt(lOOpen, ContentIndexOfShown(lOOpen.Contents, ContainerScrollOffset + piShown));
        }

        /// <summary>Into a container at an index of its contents, when the container takes it.</summary>
        public bool DropCursorItemInContainerAt(UWObject pOContainer, int piIndex)
        {
            if (CursorItem == null || pOContainer == null || !fAccepts(pOContainer, CursorItem))
            {
                return false;
            }
            if (fLearnsRune())
            {
                return true;
            }
            List<UWObject> lOContents = fContentsOf(pOContainer);
            if (lOContents == null)
            {
                return false;
            }
            lOContents.Insert(Math.Min(Math.Max(piIndex, 0), lOContents.Count), CursorItem);
            CursorItem = null;
            NotifyChanged();
            return true;
        }

        /// <summary>
        /// Into a closed container at the end of its contents; with pbInOpenContainer the
        /// container must lie in the open one.
        /// </summary>
        public bool DropCursorItemIntoContainerItem(UWObject pOContainer, bool pbInOpenContainer)
        {
            if (pbInOpenContainer && (OpenContainer == null || OpenContainer.Contents == null || !OpenContainer.Contents.Contains(pOContainer)))
            {
                return false;
            }
            List<UWObject> lOContents = pOContainer != null ? fContentsOf(pOContainer) : null;
            return lOContents != null && DropCursorItemInContainerAt(pOContainer, lOContents.Count);
        }

        /// <summary>Stores a thing in the first free backpack slot, else in the first carried container that takes it.</summary>
        public bool TryStoreAnywhere(UWObject pOItem)
        {
            if (pOItem == null)
            {
                return false;
            }
            int liFree = Array.IndexOf(Backpack, null);
            if (liFree >= 0)
            {
                Backpack[liFree] = pOItem;
                NotifyChanged();
                return true;
            }
            foreach (UWObject lOHolder in EnumerateAll())
            {
                if (lOHolder != pOItem && lOHolder.GetCategory() == UWObject.ObjectCategoryEnum.Container
                    && fCheck(lOHolder, pOItem) == UWContainerCapacity.ResultEnum.Fits && fContentsOf(lOHolder) != null)
                {
                    lOHolder.Contents.Add(pOItem);
                    NotifyChanged();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the cursor item away: back at its origin (AsTaken, ReturnAnyway), else, unless
        /// AsTaken, wherever it fits.
        /// </summary>
        public bool ReturnCursorItem(UWCursorOrigin pOOrigin, ReturnEnum peHow)
        {
            UWObject lOItem = CursorItem;
            if (lOItem == null)
            {
                return true;
            }
            if (peHow != ReturnEnum.ToAnySlot && fReturnToOrigin(pOOrigin, lOItem))
            {
                NotifyChanged();
                return true;
            }
            if (peHow == ReturnEnum.AsTaken)
            {
                return false;
            }
            CursorItem = null;
            if (TryStoreAnywhere(lOItem))
            {
                return true;
            }
            CursorItem = lOItem;
            return false;
        }

        // ---- taking out ----

        /// <summary>Takes the thing out of the inventory, wherever it is (the cursor too).</summary>
        public bool RemoveItem(UWObject pOItem)
        {
            if (pOItem == null)
            {
                return false;
            }
            bool lbRemoved = fRemove(pOItem);
            if (lbRemoved)
            {
                mOOpened.RemoveAll(pOOpen => pOOpen == pOItem || !IsCarried(pOOpen));
                NotifyChanged();
            }
            return lbRemoved;
        }

        public void RemoveFromBackpack(int piSlot)
        {
            if (piSlot >= 0 && piSlot < BackpackSlotCount && Backpack[piSlot] != null)
            {
                RemoveItem(Backpack[piSlot]);
            }
        }

        public void RemoveFromEquip(UWArmorItemMap.BodySlot peSlot)
        {
            RemoveItem(GetEquipped(peSlot));
        }

        /// <summary>Takes out the item the open container's page shows at the slot.</summary>
        public void RemoveFromContainer(int piShown)
        {
            RemoveItem(GetContainerItem(piShown));
        }

        /// <summary>Uses one of a stack, or the whole of a single thing; false when it is not carried.</summary>
        public bool TryConsumeOne(UWObject pOItem)
        {
            if (UWStackRules.TryTakeOne(pOItem))
            {
                NotifyChanged();
                return true;
            }
            return RemoveItem(pOItem);
        }

        // ---- lights ----

        /// <summary>Tells the brightest light burning in a hand or on a shoulder.</summary>
        public void ApplyCarriedLight()
        {
            int liBest = -1;
            float lfBrightest = -1f;
            foreach (UWObject lOLight in fLitLights())
            {
                int liId = lOLight.ID - UWObjectIds.LitLightOffset;
                float lfBrightness = UWLightSourceTable.TryGet(liId, out UWLightSourceTable.Row lORow) ? lORow.Brightness : 0f;
                if (lfBrightness > lfBrightest)
                {
                    lfBrightest = lfBrightness;
                    liBest = liId;
                }
            }
            CarriedLightChanged?.Invoke(liBest);
        }

        /// <summary>
        /// Time passing for the lights burning in hands and on shoulders: each loses a quality
        /// point whenever the player's long cycle comes round, and one at 0 burns out.
        /// </summary>
        public void BurnTick(int piTicks, int piTickInCycle)
        {
            int liCycle = Math.Max(1, UWGameSession.Current.Game.Player.LongCycleTicks);
            int liRounds = 0;
            for (int i = 0; i < piTicks; i++)
            {
                if ((((piTickInCycle - i) % liCycle) + liCycle) % liCycle == 0)
                {
                    liRounds++;
                }
            }
            if (liRounds == 0)
            {
                return;
            }
            bool lbChanged = false;
            foreach (UWObject lOLight in fLitLights())
            {
                lOLight.Quality = (ushort)Math.Max(0, lOLight.Quality - liRounds);
                lbChanged = true;
                if (lOLight.Quality == 0)
                {
                    LightBurnedOut?.Invoke(lOLight);
                }
            }
            if (lbChanged)
            {
                IsQuietChange = true;
                try
                {
                    NotifyChanged();
                }
                finally
                {
                    IsQuietChange = false;
                }
                ApplyCarriedLight();
            }
        }

        private List<UWObject> fLitLights()
        {
            var lOLit = new List<UWObject>();
            for (int i = (int)UWArmorItemMap.BodySlot.RightOffHandSlot; i <= (int)UWArmorItemMap.BodySlot.LeftHandSlot; i++)
            {
                if (EquipSlots[i] != null && UWObjectMechanics.IsLitLight(EquipSlots[i].ID))
                {
                    lOLit.Add(EquipSlots[i]);
                }
            }
            return lOLit;
        }

        // ---- helpers ----

        private DataImport fData() => mFData != null ? mFData() : null;

        private List<UWObject> fRecords()
        {
            UWLevel lOLevel = mFLevel != null ? mFLevel() : null;
            return lOLevel != null ? lOLevel.Masterlist : null;
        }

        private IUWInventoryVariant fVariant()
        {
            DataImport lOData = fData();
            return lOData != null && lOData.GameData != null ? lOData.GameData.Profile.Inventory : UWGameSession.Current.Game.Inventory;
        }

        // Onto the cursor; an open container taken up, and any opened inside it, are closed.
        private void fLift(UWObject pOItem)
        {
            CursorItem = pOItem;
            int liOpen = mOOpened.IndexOf(pOItem);
            if (liOpen >= 0)
            {
                mOOpened.RemoveRange(liOpen, mOOpened.Count - liOpen);
                ContainerScrollOffset = 0;
            }
        }

        // The cursor item into a place: joined to a like stack there or swapped with what was there.
        private UWObject fPutOrSwap(UWObject pOThere)
        {
            UWObject lOItem = CursorItem;
            if (pOThere != null && pOThere.Quality == lOItem.Quality && UWStackRules.CanJoinBarterStack(pOThere, lOItem))
            {
                pOThere.Quantity = (ushort)(pOThere.Quantity + lOItem.Quantity);
                CursorItem = null;
                return pOThere;
            }
            CursorItem = pOThere;
            return lOItem;
        }

        // A rune stone put away is learned instead, where the game learns runes so.
        private bool fLearnsRune()
        {
            if (LearnRuneStone == null || !LearnRuneStone(CursorItem.ID))
            {
                return false;
            }
            CursorItem = null;
            NotifyChanged();
            return true;
        }

        private bool fAccepts(UWObject pOContainer, UWObject pOItem)
        {
            // A container never goes into itself or into what it holds.
            if (pOContainer == pOItem || fHolds(pOItem, pOContainer))
            {
                fReject(UWContainerCapacity.ResultEnum.WrongType, pOContainer);
                return false;
            }
            UWContainerCapacity.ResultEnum eResult = fCheck(pOContainer, pOItem);
            if (eResult != UWContainerCapacity.ResultEnum.Fits)
            {
                fReject(eResult, pOContainer);
                return false;
            }
            return true;
        }

        private UWContainerCapacity.ResultEnum fCheck(UWObject pOContainer, UWObject pOItem)
        {
            DataImport lOData = fData();
            return UWContainerCapacity.Check(pOContainer, pOItem, fVariant(),
                lOData != null ? lOData.ObjectClassProperties : null, lOData != null ? lOData.CommonObjectProperties : null);
        }

        private void fReject(UWContainerCapacity.ResultEnum peResult, UWObject pOContainer)
        {
            LastContainerRejection = peResult;
            LastContainerRejectionContainer = pOContainer;
        }

        private static bool fHolds(UWObject pOHolder, UWObject pOItem)
        {
            if (pOHolder == null || pOHolder.Contents == null)
            {
                return false;
            }
            foreach (UWObject lOContent in pOHolder.Contents)
            {
                if (lOContent == pOItem || fHolds(lOContent, pOItem))
                {
                    return true;
                }
            }
            return false;
        }

        // What a container holds, loaded or started empty; null for a container whose link
        // cannot be followed (or a counted thing), which then takes nothing.
        private List<UWObject> fContentsOf(UWObject pOContainer)
        {
            pOContainer.EnsureContentsLoaded(fRecords());
            if (pOContainer.Contents == null && !pOContainer.HasQuantity && pOContainer.Quantity == 0)
            {
                pOContainer.SetContents(new List<UWObject>());
            }
            return pOContainer.HasQuantity ? null : pOContainer.Contents;
        }

        private bool fReturnToOrigin(UWCursorOrigin pOOrigin, UWObject pOItem)
        {
            switch (pOOrigin.Kind)
            {
                case UWCursorOrigin.KindEnum.Backpack:
                    if (pOOrigin.Index < 0 || pOOrigin.Index >= BackpackSlotCount || Backpack[pOOrigin.Index] != null)
                    {
                        return false;
                    }
                    Backpack[pOOrigin.Index] = pOItem;
                    break;
                case UWCursorOrigin.KindEnum.Equip:
                    if (GetEquipped(pOOrigin.Slot) != null)
                    {
                        return false;
                    }
                    EquipSlots[(int)pOOrigin.Slot] = pOItem;
                    break;
                case UWCursorOrigin.KindEnum.Container:
                    if (pOOrigin.Holder == null || !IsCarried(pOOrigin.Holder))
                    {
                        return false;
                    }
                    List<UWObject> lOContents = fContentsOf(pOOrigin.Holder);
                    if (lOContents == null)
                    {
                        return false;
                    }
                    lOContents.Insert(Math.Min(Math.Max(pOOrigin.Index, 0), lOContents.Count), pOItem);
                    break;
                case UWCursorOrigin.KindEnum.Stack:
                    if (pOOrigin.Holder == null || pOOrigin.Holder.ID != pOItem.ID || !UWStackRules.IsStackable(pOOrigin.Holder)
                        || !UWStackRules.IsStackable(pOItem))
                    {
                        return false;
                    }
                    pOOrigin.Holder.Quantity = (ushort)(pOOrigin.Holder.Quantity + pOItem.Quantity);
                    break;
                default:
                    return false;
            }
            CursorItem = null;
            return true;
        }

        private bool fRemove(UWObject pOItem)
        {
            if (CursorItem == pOItem)
            {
                CursorItem = null;
                return true;
            }
            int liSlot = Array.IndexOf(Backpack, pOItem);
            if (liSlot >= 0)
            {
                Backpack[liSlot] = null;
                return true;
            }
            liSlot = Array.IndexOf(EquipSlots, pOItem);
            if (liSlot >= 0)
            {
                EquipSlots[liSlot] = null;
                return true;
            }
            foreach (UWObject lOHolder in EnumerateAll())
            {
                if (lOHolder.Contents != null && lOHolder.Contents.Remove(pOItem))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
