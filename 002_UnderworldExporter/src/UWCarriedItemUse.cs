/*
 * Routes a use click on a carried item through a fixed order of attempts, with the source context
 * deciding which attempts apply. A world-targeted item on the action bar goes straight to
 * crosshair targeting. Otherwise the map, a readable book and an immediate use are tried; items
 * with a target kind then enter a use mode. Anything left toggles combat on the classic panel or
 * posts a message in the modern menu.
 */
using UnityEngine;
using UWDataImport.UWData;

// World-alike use of carried gear from the classic panel, the modern bags and
// menu, and the action bar.
public static class UWCarriedItemUse {
    public enum Context {
        ClassicPanel,
        ModernBags,
        ModernMenu,
        ActionBar
    }

    public static bool Use(UWItemDrag pODrag, UWObject pOItem, Context peContext) {
        if (pODrag == null)
            return false;

        Interaction lOInteraction = UWScene.Interaction;
        // Every context except the classic panel counts as modern for UseAtOnce and the cast
        // follow-up.
        bool lbModern = peContext != Context.ClassicPanel;
        UWItemTargetRules.TargetKind leKind =
            UWItemTargetRules.Classify(pOItem, pODrag.GameData);

        if (peContext == Context.ActionBar
            && leKind == UWItemTargetRules.TargetKind.World) {
            UWItemTargetUse.OnCrosshair(lOInteraction, pOItem);
            return true;
        }

        if (pOItem != null) {
            // Modern contexts try these direct uses only when the drag has an inventory; the
            // classic panel always tries them.
            if (!lbModern || pODrag.HasInventory) {
                if (pOItem.ID == 315) { // 315 = the map.
                    pODrag.OpenMap();
                    return true;
                }
                if (lOInteraction != null
                    && lOInteraction.TryReadBook(pOItem, false))
                    return true;
                // Read before UseAtOnce, so AfterModernCast is skipped when targeting was already
                // on beforehand.
                bool lbSpellTargeting = lOInteraction != null
                    && lOInteraction.IsSpellTargeting;
                if (pODrag.UseAtOnce(pOItem, lbModern)) {
                    if (lbModern && !lbSpellTargeting && lOInteraction != null)
                        lOInteraction.AfterModernCast();
                    return true;
                }
            }
        }

        if (pOItem != null && leKind != UWItemTargetRules.TargetKind.None) {
            if (pOItem.ID == 216) // 216 = Gaze.
                UWScene.Character?.OnStatusPassDue();
            switch (peContext) {
                case Context.ClassicPanel:
                    pODrag.BeginUseMode(pOItem);
                    return true;
                case Context.ModernBags:
                case Context.ModernMenu:
                    if (UWModernBags.Instance != null)
                        UWModernBags.Instance.BeginUse(pOItem, false);
                    return true;
                // An action-bar item whose target kind is not World ends here unhandled.
                default:
                    return false;
            }
        }

        // Reached when nothing above handled the item, including a null item; the result is false
        // in every context.
        if (peContext == Context.ClassicPanel)
            pODrag.ToggleCombatFromClick();
        else if (peContext == Context.ModernMenu && lOInteraction != null)
            lOInteraction.AddGeneralMessage(153);
        return false;
    }
}
