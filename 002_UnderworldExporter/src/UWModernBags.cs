using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's bags: the backpack window and a window for every open container, the
/// thing in hand drawn at the pointer, the item menu and the split of a stack. It owns the helpers
/// that draw the windows (View, Pages), keep the open set (OpenBags), take the clicks (Clicks) and
/// move the things (Drag), and routes the pointer to them each frame.
/// </summary>
public sealed class UWModernBags : MonoBehaviour, IUWModernClosable
{
    public static UWModernBags Instance { get; private set; }

    internal UWModernBagPages Pages { get; private set; }
    internal UWModernBagView View { get; private set; }
    internal UWModernBagDrag Drag { get; private set; }
    internal UWModernOpenBags OpenBags { get; private set; }
    internal BagMenu Menu { get; private set; }
    internal BagSplit Split { get; private set; }
    internal UWModernBagTrade Trade { get; private set; }
    private UWModernBagClicks mOClicks;
    private UWKitRows mOKit;

    public bool IsOpen { get; private set; }

    /// <summary>The leftmost edge the windows take on screen; far right while none shows.</summary>
    public float LeftEdge { get; set; } = float.MaxValue;

    public UWInventoryModel Inventory => UWModernUi.Inventory;
    public DataImport Data => UWModernUi.Data;

    /// <summary>Open, and the modern interface is up with a game to show: the windows are drawn.</summary>
    public bool IsActive
    {
        get
        {
            return IsOpen && UWModernUi.IsActive && UWModernUi.Session != null && Data != null && Inventory != null
                && UWModernUi.IsShowingOrTalking && !UWModernUi.IsMenuOpen && !UWInterfaceHide.IsHidden;
        }
    }

    public static bool IsMenuOpen => Instance != null && Instance.Menu.IsOpen;
    public static bool IsSplitting => Instance != null && Instance.Split.IsOpen;
    /// <summary>The split's count takes the pad's buttons while it is asked.</summary>
    public bool SplitTakesPad => Split.IsOpen;

    public bool IsUsing => Drag.IsUsing;
    /// <summary>A use is armed, or its click was taken this frame.</summary>
    public bool IsUsingOrTookClick => Drag.IsUsing || Drag.TookClickThisFrame;

    public bool IsClosable => IsOpen && UWModernUi.IsActive;

    /// <summary>The rune bag opens in the rune panel, not as a window.</summary>
    public static void OpenRunes(UWObject pORuneBag)
    {
        UWModernRunePanel lOPanel = UWModernRunePanel.Instance;
        if (lOPanel != null && pORuneBag != null)
        {
            lOPanel.Open();
        }
    }

    private void Awake()
    {
        Instance = this;
        Pages = new UWModernBagPages(this);
        View = new UWModernBagView(this);
        Drag = new UWModernBagDrag(this);
        OpenBags = new UWModernOpenBags(this);
        Menu = new BagMenu(this);
        Split = new BagSplit(this);
        Trade = new UWModernBagTrade();
        mOClicks = new UWModernBagClicks(this);
        mOKit = new UWKitRows(transform, UWUiSorting.ModernQuestion);
        // The notes file carries the open bags; it is followed from the start of each game.
        UWHelpNotes.Follow();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        Pages.Release();
        View.Release();
        mOKit.Dispose();
    }

    public void Open()
    {
        IsOpen = true;
    }

    /// <summary>Shuts the windows: the menu and split go, an armed use is dropped, a thing in hand
    /// goes home.</summary>
    public void Close()
    {
        Menu.Close();
        Split.Cancel();
        if (Drag.IsUsing) Drag.CancelUse();
        if (Inventory != null && Inventory.CursorItem != null) Drag.ReturnCursorItem();
        mOClicks.EndPress();
        IsOpen = false;
    }

    public bool IsOverWindow(Vector2 pOPointer)
    {
        if (!IsActive)
        {
            return false;
        }
        return Pages.FindWindow(pOPointer, out UWModernBagPages.Window _)
            || Menu.Contains(pOPointer) || Split.Contains(pOPointer)
            || (UWModernBagPages.IsPageShown && UWModernInventoryPage.Instance != null && UWModernInventoryPage.Instance.Contains(pOPointer));
    }

    public void BeginUse(UWObject pOItem, bool pbFromWorld) { Drag.BeginUse(pOItem, pbFromWorld); }
    public void CancelUse() { Drag.CancelUse(); }
    public void BeginWorldDrag(Vector2 pOStart) { mOClicks.BeginWorldDrag(pOStart); }
    public bool TryLookAt(Vector2 pOPointer) { return IsActive && mOClicks.TryLookAt(pOPointer); }
    public bool TryUseAt(Vector2 pOPointer) { return IsActive && mOClicks.TryUseAt(pOPointer); }

    /// <summary>Whether the bags draw the thing in hand at the pointer (so the pointer itself is clear).</summary>
    public bool DrawsPointerThing(UWInventoryModel pOInventory)
    {
        return IsActive && UWPointer.HasMouse && pOInventory != null && pOInventory.CursorItem != null;
    }

    /// <summary>The menu of a thing in the world, at the press.</summary>
    public void OpenWorldMenu(UWEntityInfo pOThing, UWEntityInfo pOBehind, bool pbTalks, bool pbTakes, Vector2 pOAt)
    {
        Menu.OpenWorld(pOThing, pOBehind, pbTalks, pbTakes, pOAt);
    }

    private void LateUpdate()
    {
        UWInventoryModel lOInventory = Inventory;
        if (lOInventory != null)
        {
            OpenBags.Resolve();
            OpenBags.Prune();
            OpenBags.Capture();
        }
        if (UWModernUi.HudTakesInput && UWInput.Performed(UWAct.ModernBags))
        {
            if (IsOpen) Close(); else Open();
        }
        bool lbActive = IsActive;
        if (!lbActive)
        {
            View.Hide();
            Menu.Close();
            Split.Cancel();
            mOKit.Begin(false, false, false, false);
            return;
        }
        View.Layout();
        View.UpdateHover();
        View.UpdateTooltip(lOInventory, Data);
        Drag.LayoutPointerItem(lOInventory);

        bool lbPointer = UWModernPointer.IsFree && UWPointer.HasMouse && !UWModernUi.IsHelpUnderPointer && !UWModernLayout.IsEditing;
        mOKit.Begin(Menu.IsOpen || Split.IsOpen, Split.IsOpen, false, false);
        if (Menu.IsOpen)
        {
            Menu.Draw(mOKit, lbPointer);
        }
        else if (Split.IsOpen)
        {
            Split.Draw(mOKit, lbPointer);
        }
        else if (lbPointer)
        {
            fRoute(lOInventory);
        }
        else
        {
            mOClicks.EndPress();
        }
        mOKit.End();
    }

    private void fRoute(UWInventoryModel pOInventory)
    {
        Vector2 lOPointer = UWPointer.Position;
        bool lbOver = IsOverWindow(lOPointer) || UWModernBagPages.PanelSlotAt(lOPointer, out UWArmorItemMap.BodySlot _)
            || fOverTrade(lOPointer);
        if (UWMouseButtons.LeftPressed && (lbOver || pOInventory.CursorItem != null || Drag.IsUsing))
        {
            mOClicks.LeftPressed(lOPointer, pOInventory);
        }
        if (UWMouseButtons.LeftReleased)
        {
            mOClicks.LeftReleased(lOPointer, pOInventory);
        }
        if (UWMouseButtons.RightPressed && lbOver)
        {
            mOClicks.RightPressed(lOPointer, pOInventory);
        }
        float lfWheel = UWPointer.Scroll.y;
        if (lfWheel != 0f && lbOver)
        {
            // A notch up shows the rows above.
            Pages.Scroll(lOPointer, lfWheel > 0f ? -1 : 1);
        }
    }

    private static bool fOverTrade(Vector2 pOPointer)
    {
        return UWModernBagTrade.IsConversing && UWModernConversation.Instance != null
            && UWModernConversation.Instance.TryGetTradeSlotAt(pOPointer, out bool _, out int _);
    }

    // Kit units run from the top left; screen pixels from the bottom left.
    private static Vector2 fToKit(Vector2 pOScreen)
    {
        float lfScale = UWGuiTheme.Scale;
        return new Vector2(pOScreen.x / lfScale, (Screen.height - pOScreen.y) / lfScale);
    }

    private static Rect fToScreen(Rect pOKit)
    {
        float lfScale = UWGuiTheme.Scale;
        return new Rect(pOKit.x * lfScale, Screen.height - pOKit.yMax * lfScale, pOKit.width * lfScale, pOKit.height * lfScale);
    }

    /// <summary>
    /// The menu of one thing: an item in the bags or on the body (use, open, equip or take off,
    /// look, split) or a thing in the world (talk, use, look, pick up). It stands at the press and
    /// goes at any press off it.
    /// </summary>
    internal sealed class BagMenu
    {
        private const float RowHeight = 24f;
        private const float Width = 120f;

        private readonly UWModernBags mOBags;
        private readonly List<KeyValuePair<string, Action>> mOEntries = new List<KeyValuePair<string, Action>>();
        private Vector2 mOAt;
        private Rect mOScreenRect;
        private int miOpenedFrame = -1;

        public BagMenu(UWModernBags pOBags)
        {
            mOBags = pOBags;
        }

        public bool IsOpen => mOEntries.Count > 0;

        public bool Contains(Vector2 pOPointer) => IsOpen && mOScreenRect.Contains(pOPointer);

        public void Close()
        {
            mOEntries.Clear();
            mOScreenRect = Rect.zero;
        }

        public void Open(UWObject pOItem, UWModernBagPages.Window pOWindow, int piIndex, UWArmorItemMap.BodySlot peSlot, Vector2 pOAt)
        {
            Close();
            UWInventoryModel lOInventory = mOBags.Inventory;
            if (pOItem == null || lOInventory == null)
            {
                return;
            }
            bool lbWorn = pOWindow == null && piIndex < 0;
            if (pOItem.GetCategory() == UWObject.ObjectCategoryEnum.Container)
            {
                if (pOItem.ID == UWObjectIds.RuneBag)
                {
                    fAdd("hud.menu.open_runes", () => OpenRunes(pOItem));
                }
                else
                {
                    bool lbOpen = mOBags.Pages.IsBagOpen(pOItem, lOInventory);
                    fAdd(lbOpen ? "hud.menu.close" : "hud.menu.open", () => mOBags.OpenBags.Toggle(pOItem));
                }
            }
            else if (!UWModernBagTrade.IsConversing)
            {
                fAdd("hud.menu.use", () => UWModernUi.Session?.Inventory.Use(pOItem, UWCarriedItemUse.Context.ModernMenu));
            }
            if (lbWorn)
            {
                fAdd("hud.menu.take_off", () => fTakeOff(peSlot));
            }
            else if (!UWModernBagTrade.IsConversing && UWModernBagDrag.TryGetEquipSlot(pOItem, lOInventory, out UWArmorItemMap.BodySlot leTo))
            {
                fAdd("hud.menu.equip", () => mOBags.Drag.EquipCarried(pOItem, leTo));
            }
            fAdd("hud.menu.look", () => mOBags.mOClicks.Look(pOItem));
            if (UWStackRules.CountAtLeastOne(pOItem) > 1)
            {
                Rect lOSlot = pOWindow != null ? mOBags.Pages.SlotRect(pOWindow, piIndex) : new Rect(pOAt, Vector2.zero);
                fAdd("hud.menu.split", () => mOBags.Split.TryBegin(pOItem, pOWindow, piIndex, peSlot, lOSlot, true));
            }
            fAdd("hud.menu.cancel", null);
            fPlace(pOAt);
        }

        public void OpenWorld(UWEntityInfo pOThing, UWEntityInfo pOBehind, bool pbTalks, bool pbTakes, Vector2 pOAt)
        {
            Close();
            IUWModernSession lOSession = UWModernUi.Session;
            if (pOThing == null || lOSession == null)
            {
                return;
            }
            if (pbTalks)
            {
                fAdd("hud.menu.talk", () => lOSession.World.UseThing(pOThing, pOBehind));
            }
            else
            {
                fAdd("hud.menu.world_use", () => lOSession.World.UseThing(pOThing, pOBehind));
            }
            if (pbTakes)
            {
                fAdd("hud.menu.world_pick_up", () =>
                {
                    if (lOSession.World.TakeToPointer(pOThing) && !mOBags.IsOpen) mOBags.Open();
                });
            }
            fAdd("hud.menu.world_look", () => lOSession.World.LookAt(pOThing));
            fAdd("hud.menu.cancel", null);
            fPlace(pOAt);
        }

        public void Draw(UWKitRows pOKit, bool pbPointer)
        {
            Vector2 lOAt = fToKit(mOAt);
            float lfHeight = mOEntries.Count * RowHeight;
            // Kept on the screen, opening down and right of the press.
            float lfX = Mathf.Clamp(lOAt.x, 0f, Mathf.Max(0f, pOKit.Width - Width));
            float lfY = Mathf.Clamp(lOAt.y, 0f, Mathf.Max(0f, 720f - lfHeight));
            Rect lOMenu = new Rect(lfX, lfY, Width, lfHeight);
            mOScreenRect = fToScreen(lOMenu);
            pOKit.Ground(lOMenu, UWWindowGroundEnum.Window);
            pOKit.Frame(lOMenu);
            Action lOChosen = null;
            bool lbChose = false;
            for (int i = 0; i < mOEntries.Count; i++)
            {
                if (pOKit.Item(new Rect(lfX, lfY + i * RowHeight, Width, RowHeight), UWText.T(mOEntries[i].Key)))
                {
                    lOChosen = mOEntries[i].Value;
                    lbChose = true;
                }
            }
            if (lbChose)
            {
                Close();
                lOChosen?.Invoke();
                return;
            }
            // A press off the menu puts it away; the press that opened it does not.
            if (pbPointer && Time.frameCount != miOpenedFrame && (UWMouseButtons.LeftPressed || UWMouseButtons.RightPressed)
                && !mOScreenRect.Contains(UWPointer.Position))
            {
                Close();
            }
        }

        private void fTakeOff(UWArmorItemMap.BodySlot peSlot)
        {
            UWInventoryModel lOInventory = mOBags.Inventory;
            if (lOInventory == null || lOInventory.CursorItem != null || lOInventory.GetEquipped(peSlot) == null)
            {
                return;
            }
            mOBags.Drag.TakeEquipped(peSlot, lOInventory);
            if (lOInventory.CursorItem == null)
            {
                return;
            }
            if (lOInventory.DropCursorItemInFirstFreeBackpackSlot())
            {
                mOBags.Drag.ForgetOrigin();
                lOInventory.ApplyCarriedLight();
            }
            else
            {
                mOBags.Drag.ReturnCursorItem();
            }
        }

        private void fAdd(string psKey, Action pOAction)
        {
            mOEntries.Add(new KeyValuePair<string, Action>(psKey, pOAction));
        }

        private void fPlace(Vector2 pOAt)
        {
            mOAt = pOAt;
            miOpenedFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// How many of a stack to take: asked beside its slot with a count to type or step, taken onto
    /// the hand with OK, the whole stack as a plain take.
    /// </summary>
    internal sealed class BagSplit
    {
        private const float Width = 150f;
        private const float Height = 64f;
        private const string FieldName = "BagSplitCount";

        private readonly UWModernBags mOBags;
        private UWObject mOItem;
        private UWModernBagPages.Window mOWindow;
        private int miIndex;
        private UWArmorItemMap.BodySlot meSlot;
        private Rect mOSlot;
        private string msCount;
        private Rect mOScreenRect;
        private int miOpenedFrame = -1;

        public BagSplit(UWModernBags pOBags)
        {
            mOBags = pOBags;
        }

        public bool IsOpen => mOItem != null;

        public bool Contains(Vector2 pOPointer) => IsOpen && mOScreenRect.Contains(pOPointer);

        /// <summary>Asks for a count when the item is a stack and the split is asked for (shift
        /// held, or the menu's Split); false leaves the press to the plain take.</summary>
        public bool TryBegin(UWObject pOItem, UWModernBagPages.Window pOWindow, int piIndex, UWArmorItemMap.BodySlot peSlot, Rect pOSlot, bool pbForce)
        {
            if (pOItem == null || UWStackRules.CountAtLeastOne(pOItem) <= 1 || (!pbForce && !UWControls.IsShiftHeld)
                || mOBags.Inventory == null || mOBags.Inventory.CursorItem != null)
            {
                return false;
            }
            mOItem = pOItem;
            mOWindow = pOWindow;
            miIndex = piIndex;
            meSlot = peSlot;
            mOSlot = pOSlot;
            msCount = "1";
            miOpenedFrame = Time.frameCount;
            return true;
        }

        public void Cancel()
        {
            mOItem = null;
            mOScreenRect = Rect.zero;
        }

        public void Draw(UWKitRows pOKit, bool pbPointer)
        {
            int liMost = UWStackRules.CountAtLeastOne(mOItem);
            Vector2 lOAt = fToKit(new Vector2(mOSlot.xMax, mOSlot.yMin));
            Rect lOBox = new Rect(Mathf.Clamp(lOAt.x, 0f, Mathf.Max(0f, pOKit.Width - Width)),
                Mathf.Clamp(lOAt.y, 0f, 720f - Height), Width, Height);
            mOScreenRect = fToScreen(lOBox);
            pOKit.Ground(lOBox, UWWindowGroundEnum.Window);
            pOKit.Frame(lOBox);
            if (Time.frameCount == miOpenedFrame)
            {
                pOKit.FocusField(FieldName, msCount, 3);
            }
            int liCount = fCount(liMost);
            int liStep = pOKit.Stepper(new Rect(lOBox.x + 6f, lOBox.y + 4f, Width - 12f, 26f), 0f, 24f, string.Empty,
                liCount.ToString(), liCount > 1, liCount < liMost);
            if (liStep != 0)
            {
                msCount = Mathf.Clamp(liCount + liStep, 1, liMost).ToString();
            }
            float lfWheel = pOKit.WheelIn(lOBox);
            if (lfWheel != 0f)
            {
                msCount = Mathf.Clamp(liCount + (lfWheel > 0f ? 1 : -1), 1, liMost).ToString();
            }
            bool lbOk = pOKit.Action(new Rect(lOBox.x + 6f, lOBox.y + 34f, Width - 12f, 26f), UWText.T("hud.split.ok"))
                || pOKit.EnterIn(FieldName);
            if (lbOk)
            {
                fTake(fCount(liMost));
                return;
            }
            if (pOKit.EscapeIn(FieldName)
                || (pbPointer && Time.frameCount != miOpenedFrame && (UWMouseButtons.LeftPressed || UWMouseButtons.RightPressed)
                    && !mOScreenRect.Contains(UWPointer.Position)))
            {
                Cancel();
            }
        }

        // The typed count, kept within the stack; a bad entry counts as one.
        private int fCount(int piMost)
        {
            return int.TryParse(msCount, out int liCount) ? Mathf.Clamp(liCount, 1, piMost) : 1;
        }

        private void fTake(int piCount)
        {
            UWObject lOItem = mOItem;
            UWInventoryModel lOInventory = mOBags.Inventory;
            Cancel();
            if (lOInventory == null || lOInventory.CursorItem != null)
            {
                return;
            }
            if (piCount >= UWStackRules.CountAtLeastOne(lOItem))
            {
                // The whole stack: the plain take, with its origin.
                if (mOWindow != null)
                {
                    mOBags.Drag.Take(mOWindow, miIndex, lOInventory);
                }
                else
                {
                    mOBags.Drag.TakeEquipped(meSlot, lOInventory);
                }
                return;
            }
            if (lOInventory.TakeFromStack(lOItem, piCount))
            {
                mOBags.Drag.TookFromStack(lOItem);
            }
        }
    }
}
