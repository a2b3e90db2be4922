using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;
using UnityEngine.UI;

/************************************************************************************
  Allows the player to pick up and move items in the inventory area, between the
  paper doll and the carried area.
************************************************************************************/

public class UWItemDrag : MonoBehaviour
{
    private const float ClickMoveThreshold = 6f;

    private UWInventory mOInventory;
    private UWControlScheme mOControlScheme;
    private UWGameUI mOGameUi;
    private Interaction mOInteraction;
    private UWControls mOControls;
    private DataImport mOUWData;

    private UWDragIcon mODragIcon;                    // The follower of the pointer
    private UWClassicTradeDrag mOTrade;          // Dragging from, and to, an NPC's trade offer
    private UWClassicUseMode mOUseMode;
    private UWClassicDrop mODrop;              // target that will receive the drop
    private UWClassicPanelClick mOClick;
    private UWItemUseHost.Services mOUseServices;            // services shared for methods of UWItemUseHost

    private DragState meState;
    private Vector2 mOPendingStartPos;
    private bool mbUsingRightButton;
    private UWDragSource mOSource;
    private bool mbPendingIsUseClick;

    /// <summary>
    /// The stages of a press or drag in the inventory area.
    /// </summary>
    public enum DragState
    {
        Idle,           // Not dragging, and the mouse button isn't down either
        Pending,        // The button is down on an item, but we don't yet know if this is a drag or a click
        CountPrompt,    // A stack was dragged. Waiting for the player to say how many to take.
        HeldDrag,       // Moving the item while holding the button
        StickyDrag,   // Moving the item after releasing the mouse button
        UseMode        // Carrying an item to use on a target in the world
    }

    /// <summary>
    /// Current drag state. While an item is held for use, and no count is
    /// being asked for, this is UseMode.
    /// </summary>
    public DragState State
    {
        get
        {
            // The count question outranks use mode: while it waits, State stays CountPrompt even
            // with an item held for use. Otherwise a held use item turns any stored state into
            // UseMode, so Update and WorldDragRefusal treat it as use mode.
            if (meState != DragState.CountPrompt
                && mOInventory != null
                && mOInventory.UseModeItem != null)
            {
                return DragState.UseMode;
            }
            return meState;
        }
    }

    /// <summary>
    /// True while the pointer is busy dragging in the inventory area.
    /// </summary>
    public bool IsDragging
    {
        get
        {
            return meState == DragState.HeldDrag || meState == DragState.StickyDrag;
        }
    }

    /// <summary>
    /// True while the mouse button is held with the item.
    /// </summary>
    public bool IsHeldDrag
    {
        get
        {
            return meState == DragState.HeldDrag;
        }
    }

    private void Awake()
    {
        // The inventory of the player on this GameObject (or added to it if it
        // has none yet)
        mOInventory = GetComponent<UWInventory>();
        // From here on mOInventory is never null, and the Update paths use it without checking.
        if (mOInventory == null)
        {
            mOInventory = gameObject.AddComponent<UWInventory>();
        }

        mOControlScheme = GetComponentInParent<UWControlScheme>();
        mOGameUi = GetComponent<UWGameUI>();
        mOInteraction = GetComponent<Interaction>();

        mOTrade = new UWClassicTradeDrag(this);
        mOUseServices = new UWItemUseHost.Services(this, mOInventory, mOGameUi, mOInteraction);
        mODrop = new UWClassicDrop(transform, mOInventory, mOGameUi, mOInteraction, mOControlScheme, mOTrade, mOUseServices);
        mOClick = new UWClassicPanelClick(this, mOInventory, mOGameUi, mOInteraction, mOTrade, mOUseServices);
    }

    private void Start()
    {
        if (mOControlScheme != null)
        {
            mOControls = mOControlScheme.Controls;
        }

        UWLevelLoader lOLevelLoader = UWScene.LevelLoader;
        if (lOLevelLoader != null)
        {
            mOUWData = lOLevelLoader.UWDataImporter;
        }
        // This is set even when there is no level loader, in which case the services get null
        // data.
        mOUseServices.Data = mOUWData;

        mODragIcon = new UWDragIcon(mOGameUi);
        // The use mode reads IsAskingCount through this delegate each time, so it sees the live
        // state, not a copy.
        mOUseMode = new UWClassicUseMode(mOInventory, mOInteraction, mOGameUi, mOControlScheme, mODragIcon, mOUWData, () => IsAskingCount);

        // A light that has burned out is put out on the inventory's own event.
        if (mOInventory != null)
        {
            mOInventory.LightBurnedOut += fOnLightBurnedOut;
        }
    }

    private void OnDestroy()
    {
        // The drag icon and subscription are made in Start, so these checks cover a component
        // destroyed before Start ran.
        if (mOInventory != null)
        {
            mOInventory.LightBurnedOut -= fOnLightBurnedOut;
        }
        if (mODragIcon != null)
        {
            mODragIcon.Destroy();
        }
    }

    private void fOnLightBurnedOut(UWObject pOItem)
    {
        // Without game data the item is put out with null textures.
        UWObjectMechanics.Extinguish(pOItem, mOUWData != null ? mOUWData.Textures : null);
    }

    private void Update()
    {
        // Controls are fetched again each frame until the scheme has them, because they may be
        // missing at Start.
        if (mOControls == null && mOControlScheme != null)
        {
            mOControls = mOControlScheme.Controls;
        }
        if (mOControls == null || mOGameUi == null)
        {
            return;
        }

        if (mOGameUi.Map.IsMapVisible)
        {
            return;
        }

        if (mOControlScheme != null && mOControlScheme.IsInventoryInputBlocked)
        {
            return;
        }

        // While a spell waits for its target, a click may resolve it, and the
        // inventory gestures do nothing until then.
        if (UWControlScheme.Ui.Policy.InventoryOnFrame && mOInteraction != null && mOInteraction.IsSpellTargeting
            && !mOClick.TryResolveTargetSpell(mOControls))
        {
            return;
        }

        if (mOInteraction != null)
        {
            // Not while a page is waiting to be read.
            if (mOInteraction.IsWaitingForPage || mOInteraction.PageInputConsumedThisFrame)
            {
                return;
            }
        }

        UWConversationController lOConversationController = UWConversationController.IsAnyOpen
            ? UWScene.ConversationController
            : null;
        if (lOConversationController != null && lOConversationController.IsTextWaiting)
        {
            return;
        }

        // The question how many to take leaves all the else: nothing is
        // dragged until it is answered.
        if (fUpdateCountPrompt())
        {
            return;
        }

        // With the inventory off frame, a drag in progress is sent back to its source, a pending
        // press is dropped and use mode ends. The count question is handled above this, so it is
        // still answered.
        if (!UWControlScheme.Ui.Policy.InventoryOnFrame)
        {
            if (IsDragging)
            {
                fCancelDrag();
            }
            else if (meState == DragState.Pending)
            {
                meState = DragState.Idle;
            }
            if (mOUseMode.IsActive)
            {
                mOUseMode.End();
            }
            return;
        }

        // This switches on the derived State, not meState, so an item held for use takes over even
        // when meState is Idle or a drag.
        switch (State)
        {
            case DragState.Pending:
                fUpdatePending();
                break;

            case DragState.Idle:
                fUpdateIdle();
                break;

            case DragState.UseMode:
                mOUseMode.Update(mOControls);
                break;

            default:
                fUpdateDrag();
                break;
        }
    }

    private void fUpdateIdle()
    {
        // An item put on the pointer by other code is picked up as a drag right away. No button
        // holds it, so it starts sticky.
        if (mOInventory.CursorItem != null)
        {
            fBeginActualDrag();
            fLetGoOfButton();   // just started from a fresh item
            return;
        }

        if (UWMouseButtons.LeftPressed)
        {
            fTryStartPending(false);
            return;
        }

        if (UWMouseButtons.PressedFree(mOControls.Player.Interact) && !UWPlayerInput.ConsumesRightClick())
        {
            fTryStartPending(true);
        }
    }

    private void fUpdateDrag()
    {
        Vector2 lOMousePos = fPointerPosition();

        mODragIcon.MoveTo(lOMousePos);
        if (meState == DragState.HeldDrag)
        {
            // A held drag ends only on release of the same button that started it.
            InputAction lOReleaseAction = mbUsingRightButton ? mOControls.Player.Interact : mOControls.Player.CursorDrag;
            if (lOReleaseAction.WasReleasedThisFrame())
            {
                fEndHeldDrag(lOMousePos);
                return;
            }
        }
        else if (UWMouseButtons.PressedFree(mOControls.Player.Interact)
            || ((!mOGameUi.ClassicScreen.IsScreenPositionInGameArea(lOMousePos)
                    || (mOControlScheme != null && mOControlScheme.IsConversationOpen))
                && UWMouseButtons.LeftPressed))
        {
            // Dropped with a click: the interact button anywhere, the left
            // button only outside the game area or while a conversation is open.
            if (mODrop.TryPlaceAt(lOMousePos))
            {
                // When the drop fails, the sticky drag simply goes on.
                fEndDragAfterPlacement();
            }
        }
    }

    /// <summary>
    /// A drag that was held with the button down goes on after the button
    /// is released, and ends with a later click.
    /// </summary>
    private void fLetGoOfButton()
    {
        if (meState == DragState.HeldDrag)
        {
            meState = DragState.StickyDrag;
        }
    }

    /// <summary>
    /// Whether a click with this button is an order to use the object,
    /// given the command mode and whether a conversation is open.
    /// </summary>
    private bool fIsUseClick(bool pbRightButton)
    {
        return UWClickRules.IsUseClick(pbRightButton,
            mOInteraction != null ? mOInteraction.CommandMode : UWCommandMode.GET,
            mOTrade.IsConversationOpen);
    }

    private void fTryStartPending(bool pbRightButton)
    {
        Vector2 mouseScreenPos = fPointerPosition();

        // The trade gets the press first. A press it handles itself ends
        // here, except on a side-panel text option, which waits to be a click.
        mOSource = UWDragSource.None;
        // This is decided at the press, from the command mode and conversation state of that
        // moment, and is kept for the click on release.
        mbPendingIsUseClick = fIsUseClick(pbRightButton);
        bool lbPressed = mOTrade.TryPress(pbRightButton, mouseScreenPos, out UWDragSource lOPressed);
        if (lbPressed && lOPressed.Kind != UWDragSource.KindEnum.TradeClick)
        {
            return;
        }
        // A trade slot that TryPress did not handle still becomes a pending press, so it can turn
        // into a drag or a click.
        if (lbPressed || lOPressed.IsTrade)
        {
            fBeginPending(lOPressed, pbRightButton, mouseScreenPos);
            return;
        }

        UWDragSource lOPosition = mOClick.SourceAt(mouseScreenPos, mbPendingIsUseClick);
        // With nothing under the pointer the state stays Idle and the press is ignored.
        if (lOPosition.Kind != UWDragSource.KindEnum.None)
        {
            fBeginPending(lOPosition, pbRightButton, mouseScreenPos);
        }
    }

    /// <summary>
    /// A button has gone down on something. Whether this is a click or a
    /// drag is decided later, by how far the pointer moves before the
    /// button is let go of.
    /// </summary>
    private void fBeginPending(UWDragSource pOSource, bool pbRightButton, Vector2 pOMousePos)
    {
        mOSource = pOSource;
        mbUsingRightButton = pbRightButton;
        mOPendingStartPos = pOMousePos;

        meState = DragState.Pending;
    }

    private void fUpdatePending()
    {
        InputAction lOReleaseAction = mbUsingRightButton ? mOControls.Player.Interact : mOControls.Player.CursorDrag;
        if (lOReleaseAction.WasReleasedThisFrame())
        {
            // A left release that the trade claims drops the press without any click action.
            if (!mbUsingRightButton && mOTrade.ConsumesLeftClick)
            {
                meState = DragState.Idle;
                return;
            }
            fReleasePending();
            return;
        }

        Vector2 lOPosition = fPointerPosition();
        if (!UWDragDistance.Crossed(mOPendingStartPos, lOPosition))
        {
            return;
        }

        // The pointer has moved far enough: this is a drag.
        meState = DragState.Idle;

        if (!mOSource.HoldsThing)
        {
            return;  // dragging a side-panel text option has no effect
        }

        // What can be taken away at all has to be decided before anything
        // leaves.
        if (mOTrade.RefusesContainer(fPeekPendingItem(), mOSource, mOUWData))
        {
            return;
        }

        // CountAtLeastOne never gives less than 1, so a single item or an empty place goes
        // straight to a take of one, and that take takes the whole.
        int liHowMany = fGetPendingStackCount();
        if (liHowMany > 1)
        {
            fBeginCountPrompt(liHowMany);
        }
        else
        {
            fTakeFromSource(1);
        }
    }

    /// <summary>
    /// The button was let go of before the pointer moved far enough for a
    /// drag, so this is a click. What it does depends on what was pressed:
    /// a text option is chosen, a trade offer is taken, a container is
    /// scrolled or closed, and otherwise the item is looked at or used.
    /// </summary>
    private void fReleasePending()
    {
        meState = DragState.Idle;

        if (mOSource.Kind == UWDragSource.KindEnum.TradeClick)
        {
            mOSource.Click.Invoke();   // take the reply's choice as one
                                       // button click, like a spell's button
            return;
        }
        if (mOSource.Kind == UWDragSource.KindEnum.NpcTrade)
        {
            // Clicking an item the NPC has offered takes it.
            int liHowMany = fGetPendingStackCount();
            if (liHowMany > 1)
            {
                fBeginCountPrompt(liHowMany);
            }
            else
            {
                fTakeFromSource(1);
                // The button is already up, so the taken item follows the pointer as a sticky
                // drag.
                fLetGoOfButton();
            }
            return;
        }
        if (mOSource.Kind == UWDragSource.KindEnum.ScrollArrow)
        {
            mOInventory.ScrollContainer(mOSource.Index);
            return;
        }
        if (mOSource.Kind == UWDragSource.KindEnum.ContainerIcon)
        {
            mOInventory.CloseContainer();
            return;
        }
        if (!mbPendingIsUseClick)
        {
            // An empty hand may toggle combat; otherwise the item is looked at.
            if (!mOClick.TryToggleCombatFromEmptyHand(mOSource))
            {
                mOClick.Look(fGetPendingSlotItem());
            }
        }
        else
        {
            mOClick.Use(mOSource, fGetPendingSlotItem());
        }
    }

    private int fGetPendingStackCount()
    {
        return UWStackRules.CountAtLeastOne(fPeekPendingItem());
    }

    /// <summary>
    /// The thing in the world, when the click was on one of those, and
    /// otherwise none.
    /// </summary>
    private UWEntityInfo fWorldEntity()
    {
        return mOSource.Kind == UWDragSource.KindEnum.World
            ? mOSource.Entity as UWEntityInfo
            : null;
    }

    /// <summary>
    /// What is in the place that is being touched, without taking it from there.
    /// </summary>
    private UWObject fPeekPendingItem()
    {
        UWEntityInfo lOEntity = fWorldEntity();
        if (lOEntity != null)
        {
            return lOEntity.ObjectData;
        }
        return fGetPendingSlotItem();
    }

    /// <summary>
    /// Takes this many of what is in the place that is being touched onto
    /// the pointer: part of a stack when fewer are asked for, the whole of
    /// it otherwise.
    /// </summary>
    private void fTakeFromSource(int piCount)
    {
        // The stack size is read before anything moves, because the take below changes it.
        int liCountBefore = fGetPendingStackCount();
        UWEntityInfo lOEntity = fWorldEntity();
        if (lOEntity != null)
        {
            // A world object is picked up onto the pointer; when that fails,
            // the drag is called off.
            if (mOInteraction == null || !UWWorldPickup.Take(mOInteraction, lOEntity, piCount, UWWorldPickup.Destination.Pointer, true))
            {
                fCancelDrag();
                return;
            }
            fBeginActualDrag();
            return;
        }

        // The trade is passed only for a trade source, so inventory sources never touch the NPC's
        // offer.
        UWConversationTrade lOActiveTrade = mOSource.IsTrade ? mOTrade.Trade : null;
        if (mOSource.IsTrade)
        {
            // Taking from what the NPC is offering can be refused.
            UWPickupRules.Result lOGifted = UWPickupRules.CheckFromTrade(fPeekPendingItem(), piCount, mOInventory.Model);
            if (!lOGifted.CanTake)
            {
                mOTrade.ShowRefusal(lOGifted.MessageIndex, mOInteraction, mOUWData);
                fCancelDrag();
                return;
            }
        }

        // Part of a stack is taken only when fewer are asked for than it holds, and only if
        // TakePart succeeds. With a stack of 5, asking for 3 leaves 2 behind, while asking for 5
        // takes the whole. If TakePart refuses, the whole stack is taken instead.
        if (piCount < liCountBefore && mOSource.TakePart(mOInventory.Model, lOActiveTrade, piCount))
        {
            fBeginActualDrag();
            return;
        }

        mOSource.TakeWhole(mOInventory.Model, lOActiveTrade);
        fBeginActualDrag();
    }

    // how many of a stack are being taken

    /// <summary>
    /// Answers the question how many of a stack to take, from a script.
    /// </summary>
    internal void ScriptCountAnswer(int piCount)
    {
        // This does nothing until a question has been made once.
        mOCountPrompt?.ScriptAnswer(piCount);
    }

    /// <summary>
    /// The question how many of a stack the player is to take. Made when
    /// it is first needed.
    /// </summary>
    private UWCountPrompt mOCountPrompt;

    private UWCountPrompt fCountPrompt()
    {
        return mOCountPrompt ?? (mOCountPrompt = new UWCountPrompt(mOInteraction));
    }

    /// <summary>
    /// True while the question how many to take is waiting for its answer.
    /// </summary>
    public bool IsAskingCount
    {
        get
        {
            return meState == DragState.CountPrompt;
        }
    }

    /// <summary>
    /// The question is asked, and the rest waits until it is answered.
    /// </summary>
    private void fBeginCountPrompt(int piMaximum)
    {
        fCountPrompt().Begin(piMaximum);
        meState = DragState.CountPrompt;
    }

    /// <summary>
    /// Whether there is a question waiting to be answered. While it is,
    /// nothing of the dragging is done. Once answered, the chosen number is
    /// taken; when cancelled, nothing is.
    /// </summary>
    private bool fUpdateCountPrompt()
    {
        if (!IsAskingCount)
        {
            return false;
        }

        // mOCountPrompt is set here, because CountPrompt is only entered through
        // fBeginCountPrompt, which creates it. Any outcome other than Taken or Cancelled keeps the
        // question waiting, and true is still returned so the frame does nothing else.
        switch (mOCountPrompt.Update())
        {
            case UWCountPrompt.Outcome.Taken:
                // The state goes to Idle before the take. fBeginActualDrag then sets HeldDrag and
                // fLetGoOfButton turns it sticky, because the button that started the press is no
                // longer the one moving the item.
                meState = DragState.Idle;
                fTakeFromSource(mOCountPrompt.TakenCount);
                fLetGoOfButton();
                break;
            case UWCountPrompt.Outcome.Cancelled:
                meState = DragState.Idle;
                // A cancelled question has taken nothing yet, so the source is only forgotten and
                // nothing is returned.
                mOSource = UWDragSource.None;
                break;
        }
        return true;
    }

    /// <summary>
    /// Starts dragging for real.
    /// </summary>
    private void fBeginActualDrag()
    {
        meState = DragState.HeldDrag;
        // The item must already be on the pointer, because the icon shows CursorItem.
        mODragIcon.Hold(mOInventory.CursorItem);
    }

    private void fEndHeldDrag(Vector2 pOMousePos)
    {
        // A release where the press began was a click, not a drag: nothing is put down there.
        if (UWDragDistance.Crossed(mOPendingStartPos, pOMousePos) && mODrop.TryPlaceAt(pOMousePos))
        {
            fEndDragAfterPlacement();
        }
        else
        {
            // A click, or a held drag whose drop fails, carries on as a sticky drag, so the item
            // stays on the pointer until a later click puts it down.
            fLetGoOfButton();
        }
    }

    /// <summary>
    /// After a drop: with nothing left on the pointer the drag ends, and
    /// otherwise what is left on it goes on being dragged.
    /// </summary>
    private void fEndDragAfterPlacement()
    {
        // With the pointer empty, the drag ends through the same path as a cancel, which resets
        // the state and releases the icon.
        if (mOInventory.CursorItem == null)
        {
            fCancelDrag();
            return;
        }

        // Whatever was dropped, the source of this drag is done with.
        mOSource = UWDragSource.None;

        // Whatever was left on the pointer follows it as a drag in progress.
        fLetGoOfButton();
        // The icon is changed to what remains on the pointer, which may be a smaller stack than
        // before.
        mODragIcon.Change(mOInventory.CursorItem);
    }

    /// <summary>
    /// What is in the pressed slot, without taking it from there.
    /// </summary>
    private UWObject fGetPendingSlotItem()
    {
        return mOSource.Peek(mOInventory.Model, mOTrade.Trade);
    }

    /// <summary>
    /// Tries to eat the item that is on the pointer.
    /// </summary>
    public bool TryConsumeCursorItemOnHead()
    {
        return mODrop.TryEatOnHead();
    }

    /// <summary>
    /// The game data this inventory is dragging with.
    /// </summary>
    public DataImport GameData
    {
        get
        {
            return mOUWData;
        }
    }

    /// <summary>
    /// Whether there is an inventory to take things from, or put things
    /// back to.
    /// </summary>
    public bool HasInventory
    {
        get
        {
            return mOInventory != null;
        }
    }

    /// <summary>
    /// Opens the map.
    /// </summary>
    public void OpenMap()
    {
        mOClick.OpenMap();
    }

    /// <summary>
    /// Uses the item straight away. Whether it may be used up anywhere, or
    /// nowhere, is chosen by the caller.
    /// </summary>
    public bool UseAtOnce(UWObject pOItem, bool pbConsumeAnywhere)
    {
        UWCharacter lOCharacter = UWScene.Character;
        // The host carries the current source, so settling after the use refers to where the
        // pressed item came from.
        UWItemUseHost lOHost = new UWItemUseHost(mOUseServices, pOItem,
            pbConsumeAnywhere ? UWItemUseHost.ConsumptionEnum.Anywhere : UWItemUseHost.ConsumptionEnum.Nothing,
            mOSource);

        return UWItemUse.TryUseImmediately(pOItem, mOUWData, lOCharacter != null ? lOCharacter.Vitals : null,
            mOInventory != null ? mOInventory.Model : null, lOHost);
    }

    /// <summary>
    /// After a carried container has been used, fires its use trigger and
    /// casts its carried spell, if it has them.
    /// </summary>
    public void AfterContainerUse(UWObject pOContainer)
    {
        if (pOContainer == null)
        {
            return;
        }

        UWTriggerSystem.TryFireCarriedUseTrigger(pOContainer, UWScene.LevelLoader, mOInteraction);
        UWItemUse.TryCastCarriedSpell(pOContainer, mOUWData,
            mOInventory != null ? mOInventory.Model : null,
            new UWItemUseHost(mOUseServices, pOContainer, UWItemUseHost.ConsumptionEnum.Nothing, UWDragSource.None));
    }

    /// <summary>
    /// Puts an item in hand to be used on a target.
    /// </summary>
    public void BeginUseMode(UWObject pOItem)
    {
        mOUseMode.Begin(pOItem);
    }

    public void ToggleCombatFromClick()
    {
        mOClick.ToggleCombatFromClick(mOSource);
    }

    /// <summary>
    /// Tells the use mode that the prompt for using this item has been shown.
    /// </summary>
    public void ReportUsePrompt(UWObject pOItem)
    {
        mOUseMode.ReportPrompt(pOItem);
    }

    /// <summary>
    /// A use host for using a world object, with nothing of an inventory's
    /// to settle afterwards.
    /// </summary>
    public IUWItemUseHost UseHostForWorldThing()
    {
        return new UWItemUseHost(mOUseServices, null, UWItemUseHost.ConsumptionEnum.Nothing, UWDragSource.None);
    }

    /// <summary>
    /// The player has pressed the camp key; whether a bedroll is carried is
    /// passed on to the sleep.
    /// </summary>
    public bool CampByKey()
    {
        bool lbBedroll = mOInventory != null && mOInventory.Model != null
            && mOInventory.Model.FindCarried(item => item.ID == 289) != null;
        return mOUseServices.Sleep(lbBedroll);
    }

    /// <summary>
    /// Begins using an item picked in the world, unless the control scheme
    /// handles that itself.
    /// </summary>
    public void BeginUseModeFromWorld(UWObject pOItem)
    {
        if (!UWControlScheme.Ui.TryBeginUseFromWorld(pOItem))
        {
            mOUseMode.BeginFromWorld(pOItem);
        }
    }

    /// <summary>
    /// Picks up a world object by a drag from the game area, when nothing
    /// stands in the way of it.
    /// </summary>
    public bool TryBeginWorldDrag(UWEntityInfo pOTarget)
    {
        if (pOTarget == null || WorldDragRefusal() != null)
        {
            return false;
        }

        mOSource = UWDragSource.World(pOTarget);
        mbPendingIsUseClick = false;
        // A world drag counts as a right-button press, so a held drag from here ends on release of
        // the interact button.
        mbUsingRightButton = true;
        mOPendingStartPos = fPointerPosition();

        // A stack asks the same question here.
        int liHowMany = fGetPendingStackCount();
        if (liHowMany > 1)
        {
            fBeginCountPrompt(liHowMany);
        }
        else
        {
            fTakeFromSource(1);
        }
        return true;
    }

    /// <summary>
    /// Ends a drag that has nothing left on the pointer.
    /// </summary>
    public void SmokeEndEmptyDrag()
    {
        if (IsDragging && mOInventory != null && mOInventory.CursorItem == null)
        {
            fCancelDrag();
        }
    }

    /// <summary>
    /// Why a world object would not be dragged from the game environment right
    /// now, or null when it would.
    /// </summary>
    public string WorldDragRefusal()
    {
        if (mOInventory == null || mOGameUi == null)
        {
            return "no inventory or interface";
        }
        // The check uses the derived State, so an item held for use also refuses a world drag.
        if (State != DragState.Idle)
        {
            return "a drag in state " + State;
        }
        if (mOInventory.CursorItem != null)
        {
            return "something on the pointer";
        }
        if (mOGameUi.Map.IsMapVisible)
        {
            return "the map is open";
        }
        if (mOControlScheme != null && mOControlScheme.IsInventoryInputBlocked)
        {
            return "the inventory input is blocked";
        }
        if (!UWControlScheme.Ui.Policy.WorldDragPicksUp)
        {
            return "the scheme does not pick up by a drag";
        }
        // Null means the drag may start. Any other value is a reason for display or logging.
        return null;
    }

    /// <summary>
    /// Uses the item in use mode against a target in the game world at this
    /// screen position.
    /// </summary>
    public void ApplyUseModeItemInWorld(Vector2 pOScreenPos)
    {
        // An item held for use is not applied while the count question waits or a spell waits for
        // its target.
        if (mOInventory == null || mOInventory.UseModeItem == null
            || IsAskingCount
            || (mOInteraction != null && mOInteraction.IsSpellTargeting))
        {
            return;
        }

        mOUseMode.Apply(pOScreenPos, true);
    }

    private void LateUpdate()
    {
        if (mODragIcon != null)
        {
            // This runs in LateUpdate so the icon follows the pointer after every Update of the
            // frame.
            mODragIcon.Follow();
        }
    }

    private Vector2 fPointerPosition()
    {
        return UWDragIcon.PointerPosition(mOGameUi);
    }

    /// <summary>
    /// Returns the item that is being dragged to its place, and returns to
    /// idle state.
    /// </summary>
    private void fCancelDrag()
    {
        // What was taken from a trade offer goes back on the offer; everything
        // else goes back where it was taken from.
        mOSource.Return(mOInventory.Model, mOSource.IsTrade ? mOTrade.Trade : null);

        // The state and source are cleared only after Return, which needs the source to know where
        // the item goes.
        meState = DragState.Idle;
        mOSource = UWDragSource.None;
        mODragIcon.Release();
    }
}
