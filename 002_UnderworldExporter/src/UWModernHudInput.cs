using UnityEngine;

/// <summary>
/// Click handling for the modern HUD, split from UWModernHud so the draw class
/// stays purely about drawing. Pointer hit tests are mapped onto game actions:
/// the heading or the compass (off its arrows) reports the character's status,
/// an active spell is described or cancelled, a compass arrow held moves the
/// player, the rune hollow casts, and the stats page handles its own clicks.
/// </summary>
public class UWModernHudInput {
    private readonly UWModernHud mOHud;
    private readonly UWModernActiveSpells mOSpells;
    private readonly UWModernHeadingStrip mOHeading;
    private readonly UWModernCompass mOCompass;
    private readonly UWModernRuneHollow mORuneHollow;
    private readonly UWModernStatsPage mOStats;
    private bool mbArrowPress;

    // Move-arrow index (0..2) -> movement command passed to HoldEasyMovement.
    private static readonly int[] miArrowCommands = { -1, 0, 1 };

    // The HUD's bound control scheme, whose controls the stats page reads.
    private UWControlScheme mOScheme => mOHud.Scheme;

    public UWModernHudInput(UWModernHud pOHud, UWModernActiveSpells pOSpells, UWModernHeadingStrip pOHeading, UWModernCompass pOCompass, UWModernRuneHollow pORuneHollow, UWModernStatsPage pOStats) {
        mOHud = pOHud;
        mOSpells = pOSpells;
        mOHeading = pOHeading;
        mOCompass = pOCompass;
        mORuneHollow = pORuneHollow;
        mOStats = pOStats;
    }

    /// <summary>
    /// Runs the spell/heading, move-arrow and rune hollow click handling, then
    /// the stats page's clicks.
    /// </summary>
    public void Update() {
        fUpdateSpellClicks();
        fUpdateMoveArrowClicks();
        fUpdateRuneHollowClicks();

        // The stats page takes clicks only while the HUD is showing and not open,
        // no text entry is active and a control scheme is bound.
        if (mOStats != null && mOHud.IsShowing && !mOHud.IsOpen && !UWControls.IsTextEntryActive && mOScheme != null) {
            mOStats.UpdateClicks(mOScheme.Controls);
        }
    }

    /// <summary>True when the session exists and its magic is ready.</summary>
    private static bool fRunesReady() {
        return UWModernUi.Session != null && UWModernUi.Session.Magic.IsReady;
    }

    /// <summary>The spell lamps and the heading: clicking the heading, or the
    /// compass away from its arrows, reports the character's status; clicking an
    /// active spell describes it and pressing interact on it cancels it.</summary>
    private void fUpdateSpellClicks() {
        // Hover flags are cleared every frame first, so any early return leaves nothing shown as
        // hovered.
        mOSpells.HoveredSpell = -1;
        mOHeading.IsHovered = false;
        Vector2 oPointer;
        UWControls oControls;
        if (!UWModernUi.HudTakesPointer(mOHud, out oPointer, out oControls) || !fRunesReady() || UWModernPointer.PanelsHeld) {
            return;
        }

        mOHeading.IsHovered = mOHeading.ScreenRect.Contains(oPointer);

        // Despite its name, this is true only when the pointer is on the compass but off every
        // arrow, so an arrow press moves the player instead of reporting status.
        bool bOverMoveArrow = mOCompass != null && mOCompass.ScreenRect.Contains(oPointer) && mOCompass.ArrowAt(oPointer) < 0;
        // Returning here keeps a status press from also describing a spell under the pointer.
        if ((mOHeading.IsHovered || bOverMoveArrow) && oControls.Player.CursorDrag.WasPressedThisFrame()) {
            UWModernUi.Session.Character.ReportStatus();
            return;
        }

        int iSpell = mOSpells.SpellAt(oPointer);
        if (iSpell < 0) {
            return;
        }
        mOSpells.HoveredSpell = iSpell;
        // Describing returns, so a frame with both presses describes and never cancels.
        if (oControls.Player.CursorDrag.WasPressedThisFrame()) {
            UWModernUi.Session.Magic.DescribeActiveSpell(iSpell);
            return;
        }
        if (oControls.Player.Interact.WasPressedThisFrame()) {
            UWModernUi.Session.Magic.CancelActiveSpell(iSpell);
        }
    }

    /// <summary>The rune hollow's click: a click inside it casts, provided the
    /// hollow has a size, the runes are ready and no roaming sight is running.</summary>
    private void fUpdateRuneHollowClicks() {
        Vector2 oPointer;
        UWControls oControls;
        // A zero or negative width means the hollow has no area to click yet.
        if (!UWModernUi.HudTakesPointer(mOHud, out oPointer, out oControls) || mORuneHollow.ScreenRect.width <= 0f || !fRunesReady() || UWRoamingSight.IsAnyRunning) {
            return;
        }
        if (oControls.Player.CursorDrag.WasPressedThisFrame() && mORuneHollow.ScreenRect.Contains(oPointer)) {
            UWModernUi.Session.Magic.CastShelf();
        }
    }

    /// <summary>The compass's three move arrows: a press that starts on an arrow
    /// and is held keeps the player moving in that arrow's direction.</summary>
    private void fUpdateMoveArrowClicks() {
        Vector2 oPointer;
        UWControls player;
        if (!UWModernUi.HudTakesPointer(mOHud, out oPointer, out player) || mOCompass == null) {
            // Losing the pointer disarms the hold, so the player does not resume moving if the
            // pointer comes back while the button is still down.
            mbArrowPress = false;
            return;
        }

        bool bHeld = player.Player.CursorDrag.IsPressed() || player.Player.Interact.IsPressed();
        int iArrow = mOCompass.ArrowAt(oPointer);
        if (!bHeld) {
            mbArrowPress = false;
            return;
        }
        // A new press arms the hold only when it lands on an arrow.
        if (player.Player.CursorDrag.WasPressedThisFrame() || player.Player.Interact.WasPressedThisFrame()) {
            // A press that starts off an arrow stays disarmed, so dragging onto an arrow later
            // does not move.
            mbArrowPress = iArrow >= 0;
        }
        // Sliding off an arrow pauses movement without disarming, so sliding back on resumes it
        // without a new press.
        if (!mbArrowPress || iArrow < 0 || UWScene.PlayerMovement == null) {
            return;
        }
        // Arrow 0 sends -1, arrow 1 sends 0 and arrow 2 sends 1.
        UWScene.PlayerMovement.Input.HoldEasyMovement(miArrowCommands[iArrow]);
    }
}
