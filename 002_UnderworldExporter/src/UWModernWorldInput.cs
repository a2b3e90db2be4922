using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Modern mode's own aim, look, use and pick-up. The original way - reticle = aim, HUD
/// hand = use - carries on untouched; these are additions. They aim wherever the mouse
/// points and look at whatever is aimed. The rules that decide what a use or a look
/// means are the same (UWClickRules); only where the aim comes from differs.
/// </summary>
public sealed class UWModernWorldInput
{
    private readonly Interaction mOInteraction;

    private UWDataImport.DataImport fData() { return mOInteraction.GameData; }
    private UWInventory fInventory() { return mOInteraction.Inventory; }

    public UWModernWorldInput(Interaction pOInteraction)
    {
        mOInteraction=pOInteraction;
    }

    #region the world itself

    /// <summary>True while the control scheme has the pointer free.</summary>
    public bool IsPointerFree()
    {
        return mOInteraction.ControlScheme!=null && mOInteraction.ControlScheme.IsPointerFree;
    }

    /// <summary>True when clicks go to the world: always while the pointer is not free
    /// (the crosshair aims), and with a free pointer when the world takes clicks there,
    /// or in combat when the pointer is on the world.</summary>
    public bool MouseInWorld()
    {
        return
            !IsPointerFree()
            || UWModernPointer.WorldTakesClicks()
            || (mOInteraction.IsCombatModeActive && UWModernPointer.FreePointerOnWorld());
    }

    /// <summary>The world ray: through the free pointer while it is off any window, else
    /// Interaction.InteractionRay.</summary>
    public Ray AimRay()
    {
        if(IsPointerFree() && UWPointer.HasMouse && Camera.main!=null)
        {
            Vector2 lOPointer=UWPointer.Position;
            // Over a window the crosshair's ray stands in, so a window never aims into the world
            // behind it.
            if(!UWModernUi.IsOverUi(lOPointer))
                return Camera.main.ScreenPointToRay(lOPointer);
        }
        return mOInteraction.InteractionRay();
    }

    /// <summary>AimAt along AimRay: the same frontmost, chunk and pickable every other
    /// road reads.</summary>
    private void fAimAtModern(out UWEntityInfo pOFrontmost,out string psChunk,out UWEntityInfo pOPickable)
    {
        mOInteraction.AimAt(AimRay(),out pOFrontmost,out psChunk,out pOPickable);
    }

    /// <summary>What stands under the given screen point in the world: the frontmost
    /// entity there, else the first pickable thing behind geometry - and no walls, floors
    /// or wall panels.
    /// 
    /// pOPickableBehind is what AimAt returned behind the frontmost, when the frontmost
    /// is the thing returned.</summary>
    private UWEntityInfo fWorldThingAt(Vector2 pOPointer,out UWEntityInfo pOPickableBehind)
    {
        pOPickableBehind=null;
        if(Camera.main==null)
            return null;
        mOInteraction.AimAt(Camera.main.ScreenPointToRay(pOPointer),out UWEntityInfo lOFrontmost,out _,out UWEntityInfo lOPickable);
        // When the frontmost hit is geometry, the pickable thing behind it stands in. Otherwise
        // the frontmost thing is the answer even if something pickable lies behind it.
        UWEntityInfo lOOnTop=Interaction.IsGeometryEntity(lOFrontmost)? lOPickable: lOFrontmost;
        // Walls and floors are refused here as well as wall panels, so a press on bare geometry
        // opens no menu.
        if(Interaction.IsGeometryEntity(lOOnTop) || IsWallPanel(lOOnTop.ObjectData.ID))
            return null;
        // The thing behind is passed on only when the frontmost is what gets returned. When the
        // pickable thing already stood in for geometry, it would be the same thing twice.
        pOPickableBehind=(lOOnTop==lOFrontmost)? lOPickable: null;
        return lOOnTop;
    }

    /// <summary>True if modern mode is on, nothing is held on the cursor, no spell is
    /// being targeted, the bags are not in use and there is a world thing under the
    /// point.</summary>
    public bool HasWorldThingAt(Vector2 pOPointer)
    {
        return UWModernUi.IsActive
            && (fInventory()==null || fInventory().CursorItem==null)
            && !mOInteraction.IsSpellTargeting
            && (UWModernBags.Instance==null || !UWModernBags.Instance.IsUsing)
            && fWorldThingAt(pOPointer,out _)!=null;
    }

    /// <summary>Opens the world menu of the thing under the point - talk for a creature,
    /// pick up for a pickable thing that is not one.</summary>
    /// <returns>False when there is no thing there or no bags to open the menu.</returns>
    public bool TryOpenWorldMenu(Vector2 pOPointer)
    {
        if(!HasWorldThingAt(pOPointer) || UWModernBags.Instance==null)
            return false;
        // The thing is looked up again here, this time keeping the pickable thing behind it for
        // the menu.
        UWEntityInfo lOThing=fWorldThingAt(pOPointer,out UWEntityInfo lOAsPicked);
        bool lbOpen=Interaction.IsCreatureEntity(lOThing);
        UWModernBags.Instance.OpenWorldMenu(lOThing,lOAsPicked,
                                            lbOpen,
                                            lOThing.CanBePickedUp && !lbOpen,
                                            pOPointer);
        return true;
    }

    /// <summary>Uses the given thing directly, as a hold of the use key does.</summary>
    public void ModernUseThing(UWEntityInfo pOTarget,UWEntityInfo pOPickableBehind)
    {
        fModernUseOn(true,pOTarget,pOPickableBehind);
    }

    /// <summary>How far the use key's hold has come, 0 to 1; -1 while there is nothing
    /// to show (a press under 0.1s, a hold already done, or a press begun on a window).</summary>
    public float ModernUseHoldProgress
    {
        get
        {
            // A press under 0.1s shows no progress, so a plain tap never flashes the hold meter.
            // Example: 0.2s held gives 0.2/0.4 = 0.5.
            if(mOModernUse.HeldSeconds<0.1f || mOModernUse.HoldDone || mbModernUseOnUi)
                return -1f;
            return Mathf.Clamp01(mOModernUse.HeldSeconds/ModernUseHoldSeconds);
        }
    }

    /// <summary>A use over a window: the bags take it first, else the action bar.</summary>
    static void fUseAtUi(Vector2 pOPointer)
    {
        if(UWModernBags.Instance!=null && UWModernBags.Instance.TryUseAt(pOPointer))
            return;
        if(UWModernActionBar.Instance!=null)
            UWModernActionBar.Instance.TryUseAt(pOPointer);
    }

    #endregion

    #region the look

    /// <summary>The look over a window: with the mouse and nothing on the cursor, a look
    /// press over a window looks at the window under the pointer.</summary>
    public void UpdateLookOverUi()
    {
        if(fInventory()!=null && fInventory().CursorItem!=null)
            return;
        // A look press taken by the pad pointer is left to the pad.
        if(!UWPointer.HasMouse || !mOInteraction.Input.ModernLook.WasPressedThisFrame()
           || UWInput.PadPointerTakes(mOInteraction.Input.ModernLook))
            return;
        Vector2 lOPointer=UWPointer.Position;
        if(UWModernUi.IsOverUi(lOPointer))
            mOInteraction.Look.LookAtUi(lOPointer);
    }
    #endregion

    #region the right-hand use, on the keyboard

    private const float ModernUseHoldSeconds=0.4f;

    private readonly UWHoldTap mOModernUse=new UWHoldTap(ModernUseHoldSeconds,UWHoldTap.UseKey);

    /// <summary>The press began over a window.</summary>
    private bool mbModernUseOnUi;

    private const float WorldDragPixels=6f;

    private bool mbWorldPress;
    private Vector2 mOWorldPressAt;
    private UWEntityInfo mOWorldPressFront;
    private UWEntityInfo mOWorldPressPickable;

    /// <summary>Per frame in modern mode: the combat toggle, the look, the use key and
    /// the left-button gestures on the world. An item on the cursor takes every click
    /// and cancels the use key.</summary>
    public void UpdateActions()
    {
        // Cancelling drops any use-key press in progress, so it cannot end as a hold or tap while
        // the item is on the cursor.
        if(fInventory()!=null && fInventory().CursorItem!=null)
        {
            // the original's hands: an item on the mouse takes every click
            mOModernUse.Cancel();
            return;
        }
        // the ready key toggles combat mode; so does the pad's attack while not in combat
        bool lbCombatToggle=!mOInteraction.IsCombatModeActive
            && mOInteraction.Input.ModernAttack.WasPressedThisFrame()
            && UWGamepad.IsFromGamepad(mOInteraction.Input.ModernAttack)
            && !UWInput.PadPointerTakes(mOInteraction.Input.ModernAttack);
        if(mOInteraction.Input.ModernReady.WasPressedThisFrame() || lbCombatToggle)
            mOInteraction.ToggleCombatMode();
        // This is false without a free pointer or a mouse, so the look and the use then go to the
        // aimed world.
        bool lbOverUi=IsPointerFree() && UWPointer.HasMouse && UWModernUi.IsOverUi(UWPointer.Position);
        // the look: at the window under the pointer, else at what is aimed
        if(mOInteraction.Input.ModernLook.WasPressedThisFrame() && !UWInput.PadPointerTakes(mOInteraction.Input.ModernLook))
        {
            if(lbOverUi)
                mOInteraction.Look.LookAtUi(UWPointer.Position);
            else
            {
                UWEntityInfo lOFrontmost;
                string lsChunk;
                UWEntityInfo lOPickable;
                fAimAtModern(out lOFrontmost,out lsChunk,out lOPickable);
                mOInteraction.LookAtTarget(lOFrontmost,lsChunk);
            }
        }
        fUpdateModernUseKey(lbOverUi);
        fUpdateModernPointerWorld();
    }

    /// <summary>The use key: a hold uses the aimed thing directly; a tap takes a
    /// pickable thing into the pack, else uses it - or, for a press begun over a
    /// window, uses what is under the pointer there. A press that began on the world
    /// and moves over a window is cancelled.</summary>
    private void fUpdateModernUseKey(bool pbOverUi)
    {
        InputAction lOUse=mOInteraction.Input.ModernUse;
        // A press the pad pointer takes cancels any hold in progress and starts none.
        if(lOUse.WasPressedThisFrame() && UWInput.PadPointerTakes(lOUse))
        {
            mOModernUse.Cancel();
            return;
        }
        // The press frame only records the start time and where it began. The hold or tap is
        // decided on later frames.
        if(lOUse.WasPressedThisFrame())
        {
            mOModernUse.Press(Time.unscaledTime);
            // This is kept from the press frame, because what a tap means depends on where the
            // press began, not on where it ends.
            mbModernUseOnUi=pbOverUi;
            return;
        }
        if(!mOModernUse.IsPressed)
            return;
        // Only a press begun on the world is cancelled by moving over a window. A press begun over
        // a window still acts on release only if the pointer is then over a window.
        if(!mbModernUseOnUi && pbOverUi)
        {
            mOModernUse.Cancel();
            return;
        }
        switch(mOModernUse.Update(lOUse.IsPressed(),lOUse.WasReleasedThisFrame(),Time.unscaledTime))
        {
            case UWHoldTap.ResultEnum.Hold:
                // A hold begun over a window does nothing.
                if(!mbModernUseOnUi)
                    fModernUse(true);
                break;
            case UWHoldTap.ResultEnum.Tap:
                if(!mbModernUseOnUi)
                    fModernUse(false);
                else if(pbOverUi)
                    fUseAtUi(UWPointer.Position);
                break;
        }
    }

    /// <summary>Uses what is aimed right now.</summary>
    private void fModernUse(bool pbDirect)
    {
        UWEntityInfo lOFrontmost;
        string lsChunk;
        UWEntityInfo lOPickable;
        fAimAtModern(out lOFrontmost,out lsChunk,out lOPickable);
        fModernUseOn(pbDirect,lOFrontmost,lOPickable);
    }

    /// <summary>Not direct: a pickable thing that is no creature goes into the pack.
    /// Otherwise geometry uses the pickable behind it (or says there is nothing), a thing
    /// that answers is talked to, and anything else is used.</summary>
    private void fModernUseOn(bool pbDirect,UWEntityInfo lOFrontmost,UWEntityInfo lOPickable)
    {
        // The thing to take is the frontmost one when it can be picked up, otherwise the pickable
        // thing behind it.
        UWEntityInfo lOTake=lOFrontmost!=null && lOFrontmost.CanBePickedUp? lOFrontmost: lOPickable;
        // Only a tap takes things, never a direct use, and creatures are never taken.
        if(!pbDirect && lOTake!=null && !Interaction.IsCreatureEntity(lOTake))
        {
            UWWorldPickup.Take(mOInteraction,lOTake,0,UWWorldPickup.Destination.Pack,false);
            return;
        }
        // Geometry is never used itself. The pickable thing behind it is used, or else general
        // message 153 is shown.
        if(Interaction.IsGeometryEntity(lOFrontmost))
        {
            if(lOPickable!=null)
            {
                mOInteraction.UseTarget(lOPickable);
                return;
            }
            mOInteraction.AddGeneralMessage(153);
            return;
        }
        // -1 stands for "no object", so the talk rules get an id even when nothing is aimed.
        int liId=(lOFrontmost==null || lOFrontmost.ObjectData==null)? -1: lOFrontmost.ObjectData.ID;
        UWClickRules.ThingTalkAnswer lOAnswer=UWClickRules.TalkToThing(liId,lOFrontmost!=null && lOFrontmost.IsChainedPrincess);
        // Creatures are not talked to from here. They fall through to UseTarget.
        if(!Interaction.IsCreatureEntity(lOFrontmost) && UWClickRules.ThingAnswers(lOAnswer))
        {
            mOInteraction.TalkToThing(lOFrontmost);
            return;
        }
        mOInteraction.UseTarget(lOFrontmost);
    }

    /// <summary>The left button on the free world: a press off any window records what
    /// is aimed there. Dragged far enough while held, the thing is taken onto the pointer
    /// and dragged; released without a drag, the world menu opens at the press.
    /// Nothing here runs without a mouse or a free pointer, in combat, while a menu,
    /// a split or a question box is open, or while the bags use the click.</summary>
    private void fUpdateModernPointerWorld()
    {
        // Any blocking state also drops a recorded press, so it cannot finish as a tap or a drag
        // once the block ends.
        if(!UWPointer.HasMouse || Camera.main==null || !IsPointerFree() || mOInteraction.IsCombatModeActive
           || UWModernBags.IsMenuOpen || UWModernBags.IsSplitting || UWModernQuestion.IsBlocking
           || (UWModernBags.Instance!=null && UWModernBags.Instance.IsUsingOrTookClick))
        {
            mbWorldPress=false;
            return;
        }
        Vector2 lOPointer=UWPointer.Position;
        if(UWMouseButtons.LeftPressed)
        {
            // A press that starts over a window records nothing, and its release is then ignored
            // here.
            mbWorldPress=!UWModernUi.IsOverUi(lOPointer);
            if(mbWorldPress)
            {
                mOWorldPressAt=lOPointer;
                // The aim is taken at press time, so a later drag or tap acts on what was under
                // the press and not on what is under the pointer by then.
                mOInteraction.AimAt(Camera.main.ScreenPointToRay(lOPointer),out mOWorldPressFront,out _,out mOWorldPressPickable);
            }
            return;
        }
        if(!mbWorldPress)
            return;
        // a drag is a move of WorldDragPixels or more from the press; anything nearer is a tap
        bool lbDragged=Vector2.Distance(lOPointer,mOWorldPressAt) >= WorldDragPixels;
        if(UWMouseButtons.LeftHeld && lbDragged)
        {
            // The press is cleared before the take, so a take that fails is not tried again on
            // every frame the button stays held.
            mbWorldPress=false;
            // a held drag lifts the thing onto the pointer and drags it on
            UWEntityInfo lOTake=mOWorldPressFront!=null && mOWorldPressFront.CanBePickedUp
                ? mOWorldPressFront : mOWorldPressPickable;
            // The drag starts only when the take succeeded and the bags exist, and it starts from
            // the press point.
            if(lOTake!=null && UWWorldPickup.Take(mOInteraction,lOTake,0,UWWorldPickup.Destination.Pointer,false) && UWModernBags.Instance!=null)
                UWModernBags.Instance.BeginWorldDrag(mOWorldPressAt);
        }
        else if(!UWMouseButtons.LeftHeld)
        {
            mbWorldPress=false;
            // a tap opens the world menu where it was pressed
            if(!lbDragged)
                TryOpenWorldMenu(mOWorldPressAt);
        }
    }
    #endregion

    #region the world's pointed thing and its name on the crosshair

    /// <summary>The verb for the crosshair: "Pick up" for a pickable thing that is no
    /// creature, "Talk" for a creature or a thing that answers, "Use" otherwise; null
    /// for geometry, for hidden objects and without game data.</summary>
    public string GetCrosshairPadVerb()
    {
        if(fData()==null)
            return null;
        mOInteraction.AimAtCrosshair(out UWEntityInfo lOFrontmost,out _,out UWEntityInfo lOPickable);
        // Pick-up is checked first with the same choice of thing as a tap's take, so the verb
        // shown matches what a tap does.
        UWEntityInfo lOChain=lOFrontmost!=null && lOFrontmost.CanBePickedUp? lOFrontmost: lOPickable;
        if(lOChain!=null && !Interaction.IsCreatureEntity(lOChain))
            return UWDataImport.UWData.UWText.T("hud.crosshair.pick_up");
        if(Interaction.IsGeometryEntity(lOFrontmost))
            return null;
        if(Interaction.IsCreatureEntity(lOFrontmost))
            return UWDataImport.UWData.UWText.T("hud.crosshair.talk");
        int lOId=(lOFrontmost==null || lOFrontmost.ObjectData==null)? -1: lOFrontmost.ObjectData.ID;
        if(HidesFromCrosshair(lOId))
            return null;
        if(!UWDataImport.UWData.UWClickRules.ThingAnswers(
                UWDataImport.UWData.UWClickRules.TalkToThing(lOId,lOFrontmost.IsChainedPrincess)))
            return UWDataImport.UWData.UWText.T("hud.crosshair.use");
        return UWDataImport.UWData.UWText.T("hud.crosshair.talk");
    }

    const int WallPanelObjectId=366;

    /// <summary>True for the wall panel object ids, <see cref="WallPanelObjectId"/> and
    /// the one after it.</summary>
    public static bool IsWallPanel(int piObjectId)
    {
        // These are the two ids 366 and 367.
        return piObjectId==WallPanelObjectId || piObjectId==367;
    }

    /// <summary>The name of what the crosshair points at, or null for geometry, wall
    /// panels, hidden objects and without game data.</summary>
    public string GetCrosshairTargetName()
    {
        if(fData()==null)
            return null;
        mOInteraction.AimAtCrosshair(out UWEntityInfo lOFrontmost,out _,out UWEntityInfo lOPickable);
        UWEntityInfo lOTarget=Interaction.IsGeometryEntity(lOFrontmost)? lOPickable: lOFrontmost;
        if(Interaction.IsGeometryEntity(lOTarget))
            return null;
        if(IsWallPanel(lOTarget.ObjectData.ID))
            return null;
        if(HidesFromCrosshair(lOTarget.ObjectData.ID))
            return null;
        return CrosshairName(fData(),lOTarget);
    }

    /// <summary>The name for a targeted entity, or null: a bridge that looks like its
    /// floor has none; a thing named by its texture shows its description's label;
    /// anything else its object name.
    /// 
    /// Public: the action bar reads the same rule.</summary>
    public static string CrosshairName(UWDataImport.DataImport pOData,UWEntityInfo pOTarget)
    {
        if(pOData==null || pOTarget==null || pOTarget.ObjectData==null)
            return null;
        // Without a level loader the bridge check is given no level.
        if(UWItemDescriptions.BridgeLooksLikeItsFloor(pOTarget.ObjectData,
                                                      UWScene.LevelLoader!=null ? UWScene.LevelLoader.CurrentLevel : null))
            return null;
        if(pOTarget.NamedByTexture && !string.IsNullOrEmpty(pOTarget.Description))
            return UWGrammar.Of(pOData).ChunkLabel(pOTarget.Description);
        UWObject lOObject=pOTarget.ObjectData;
        return UWText.ObjectName(pOData,lOObject.ID,UWStackRules.IsStack(lOObject),false);
    }

    /// <summary>Whether an object id is never named on the crosshair (id 327).</summary>
    public static bool HidesFromCrosshair(int piObjectId)
    {
        return piObjectId==327;
    }

    #endregion

    #region the locked door with its key to hand

    /// <summary>True when keys are used automatically and the crosshair points at a
    /// closed, locked door; piKeyId is then the id of the key at hand for it, or -1.</summary>
    public bool GetCrosshairLock(out int piKeyId)
    {
        piKeyId=-1;
        if(fData()==null || !UWWorldUse.KeyUsedAutomatically)
            return false;
        mOInteraction.AimAtCrosshair(out UWEntityInfo lOTarget,out _,out _);
        if(lOTarget==null || Interaction.IsGeometryEntity(lOTarget) || lOTarget.ObjectData==null
           || HidesFromCrosshair(lOTarget.ObjectData.ID))
            return false;
        UWDoor lODoor=lOTarget.GetComponentInParent<UWDoor>();
        if(lODoor==null || !lODoor.IsClosed || !lODoor.IsLocked)
            return false;
        UWDataImport.UWData.UWObject lOKey=UWWorldUse.KeyAtHand(lODoor,fInventory(),mOInteraction.LevelLoader);
        // The result stays true with a key id of -1: a locked door is reported whether or not a
        // key is at hand.
        piKeyId=(lOKey!=null)? lOKey.ID: -1;
        return true;
    }
    #endregion
}
