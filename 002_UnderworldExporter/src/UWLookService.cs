using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

////
/// @file UWLookService.cs
/// @brief Look handling: target, ground and chunk descriptions, item look
/// messages, book and scroll reading, trap detection on look, and the
/// gravestone picture on a look tap. Holds its host explicitly.
///

public sealed class UWLookService
{
    private const int MovingDoorObjectId = 463;
    private const int WorldLookDetail = 1;
    private const int SpecialScrollObjectId = 315;
    private const int SpecialScrollMessage = 152;
    private readonly IUWLookHost mIHost;

    public UWLookService(IUWLookHost pIHost)
    {
        mIHost = pIHost;
    }

    /// <summary>
    /// This is null when the host is not an Interaction. Then the UI, trap detection and the look
    /// trigger all become no-ops.
    /// </summary>
    private Interaction fFirstGame => this.mIHost as Interaction;

    private UWDataImport.DataImport fData()
    {
        return this.mIHost.GameData;
    }

    private UWLevelLoader fLoader()
    {
        return this.mIHost.LevelLoader;
    }

    private UWGameUI fUi()
    {
        return this.fFirstGame != null ? this.fFirstGame.GameUi : null;
    }

    /// <summary>Skill level for a detail check (0 when no character is up).</summary>
    private int fSkill(UWPlayerData.Skill peSkill)
    {
        // With no vitals every skill reads 0, so detail checks act as unskilled.
        return this.mIHost.MeleeVitals == null ? 0 : this.mIHost.MeleeVitals.GetSkill(peSkill);
    }

    /// <summary>
    /// Look at a world target or chunk: the gravestone check, the description
    /// and special line, the trap check (the look trigger fires after it),
    /// then the window picture for a window target within look detail.
    /// </summary>
    public void LookAtTarget(UWEntityInfo pOTarget, string psChunkDescription)
    {
        if (pOTarget != null)
        {
            // A gravestone replaces the description and special line, but the trap check and look
            // trigger below still run.
            if (!this.TryShowGravestone(pOTarget))
            {
                string lDescription = this.fGetLookDescription(pOTarget);
                if (lDescription != null)
                {
                    this.mIHost.AddLookLine(lDescription);
                }

                // Special line (e.g. a spiked door) after the description.
                string lSpecial = this.fGetSpecialLookLine(pOTarget);
                if (lSpecial != null)
                {
                    this.mIHost.AddLookLine(lSpecial);
                }
            }

            UWEntityInfo lTarget = pOTarget;
            // When a trap is detected, the look trigger waits until the yes/no prompt is answered.
            // Otherwise it fires at once, so it fires exactly once either way.
            if (!this.fTryDetectTrap(pOTarget, () => this.fFireLookTrigger(lTarget)))
            {
                this.fFireLookTrigger(pOTarget);
            }

            // A non-null UI already implies an Interaction host, so the IsWithinLookDetail call
            // has a host.
            if (pOTarget.IsWindow && this.fUi() != null && this.fLoader() != null
                && this.fFirstGame.IsWithinLookDetail(pOTarget))
            {
                this.fUi().Pictures.ShowWindowPicture(this.fLoader().CurrentLevelIndex);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(psChunkDescription))
            {
                this.mIHost.AddLookLine(UWItemDescriptions.DescribeChunk(psChunkDescription, this.fData()));
            }
            else
            {
                // With no target and no chunk text, the general nothing-to-see message is shown.
                this.mIHost.AddGeneralMessage(UWGameSession.Current.Game.Objects.NothingToSeeString);
            }
        }
    }

    /// <summary>
    /// Full look description for one world target, without any message
    /// emission or trap check.
    /// </summary>
    public string GetLookDescription(UWEntityInfo pOTarget)
    {
        if (pOTarget == null)
        {
            return null;
        }
        return this.fGetLookDescription(pOTarget);
    }

    /// <summary>
    /// Look on an open screen panel: a bag slot first, else the action-bar slot.
    /// </summary>
    public void LookAtUi(Vector2 pOPointer)
    {
        if (UWModernBags.Instance != null && UWModernBags.Instance.TryLookAt(pOPointer))
        {
            return;
        }
        if (UWModernActionBar.Instance != null)
        {
            UWModernActionBar.Instance.TryLookAt(pOPointer);
        }
    }

    /// <summary>
    /// Gravestone at look time: the grave text as a line, then the grave
    /// picture. Returns false for any other target.
    /// </summary>
    public bool TryShowGravestone(UWEntityInfo pOTarget)
    {
        int liNumber = pOTarget != null ? UWEndgame.GetGraveNumber(pOTarget.ObjectData) : -1;
        if (liNumber < 0 || this.fData() == null)
        {
            return false;
        }

        string lText = UWEndgame.GetGraveText(this.fData(), liNumber);
        if (!string.IsNullOrEmpty(lText))
        {
            this.mIHost.AddMessage(lText);
        }
        if (this.fUi() != null)
        {
            this.fUi().Pictures.ShowGravePicture(UWEndgame.GetGraveFrame(this.fData(), liNumber));
        }
        return true;
    }

    private string fGetLookDescription(UWEntityInfo pOTarget)
    {
        if (pOTarget.ShowDescriptionVerbatim)
            return pOTarget.Description;

        if (UWItemDescriptions.LookSaysNothing(pOTarget.ObjectData, this.fData()))
            return null;

        // Items that can be picked up use the item description at world look detail.
        if (pOTarget.CanBePickedUp && pOTarget.ObjectData != null)
        {
            string lItem = this.DescribeInventoryItem(pOTarget.ObjectData, WorldLookDetail);
            if (!string.IsNullOrEmpty(lItem))
                return lItem;
        }

        string lDescription = pOTarget.Description;

        // Only objects that cannot be picked up are tried as creatures. A null result falls
        // through to the scenery path.
        string lCreature = pOTarget.CanBePickedUp ? null :
            UWItemDescriptions.DescribeCreature(pOTarget.ObjectData as UWNpc, lDescription, this.fData());
        if (lCreature != null)
            return lCreature;

        // Everything else is scenery. A moving door shows object name 463.
        string lCondition = null;
        if (pOTarget.IsDoor)
        {
            IUsableDoor lDoor = pOTarget.GetComponentInParent<IUsableDoor>();
            if (lDoor != null && lDoor.IsMoving)
            {
                string lMovingDoor = this.fGetObjectName(MovingDoorObjectId);
                if (!string.IsNullOrEmpty(lMovingDoor))
                    return UWItemDescriptions.DescribeScenery(lMovingDoor, null, null, this.fData());
            }

            // Door names 320-335 are paired closed/open rows.
            string lDoorName = lDoor != null && pOTarget.ObjectData != null
                ? this.fGetDoorName(pOTarget.ObjectData.ID, lDoor.IsClosed)
                : null;

            if (!string.IsNullOrEmpty(lDoorName))
            {
                lDescription = lDoorName;
            }

            UWDamageable lDamageable = pOTarget.GetComponentInParent<UWDamageable>();
            // Only doors get a condition word, and only when they carry a damageable component.
            lCondition = lDamageable != null ? this.fGetConditionWord(lDamageable) : null;
        }

        return UWItemDescriptions.DescribeScenery(lDescription, lCondition, pOTarget.ObjectData, this.fData());
    }

    /// <summary>
    /// Special look line: for non-door scenery the item's special line; for a
    /// spiked door the spiked message while it is closed and not moving.
    /// </summary>
    private string fGetSpecialLookLine(UWEntityInfo pOTarget)
    {
        if (pOTarget == null || pOTarget.ObjectData == null)
        {
            return null;
        }
        if (!pOTarget.IsDoor)
        {
            return pOTarget.CanBePickedUp
                ? null
                : UWItemDescriptions.SpecialLookLine(pOTarget.ObjectData, this.fData());
        }
        if (!UWObjectMechanics.IsDoorSpiked(pOTarget.ObjectData))
        {
            return null;
        }
        // The spiked line belongs to the closed state only.
        IUsableDoor lSpikedDoor = pOTarget.GetComponentInParent<IUsableDoor>();
        // A door with no IUsableDoor still shows the spiked line.
        if (lSpikedDoor != null && (!lSpikedDoor.IsClosed || lSpikedDoor.IsMoving))
        {
            return null;
        }
        string lSpiked = this.mIHost.GetGeneralMessage(
            UWGameSession.Current.Game.Objects.DoorSpikedString);
        // An empty message counts as no line.
        return string.IsNullOrEmpty(lSpiked) ? null : lSpiked;
    }

    private string fGetDoorName(int piObjectId, bool pbClosed)
    {
        // Outside 320–335 this returns null and the entity's own description is kept.
        if (this.fData() == null || piObjectId < 320 || piObjectId > 335)
        {
            return null;
        }

        // Ids 320–327 are closed names and 328–335 open ones. For example, 330 gives 322 while
        // closed and 330 while open, so the name follows the live state, not the stored id.
        int liClosedId = piObjectId >= 328 ? piObjectId - 8 : piObjectId;
        return UWText.RawObjectName(this.fData(), pbClosed ? liClosedId : liClosedId + 8, null);
    }

    /// <summary>
    /// Raw object name entry for one object ID.
    /// </summary>
    private string fGetObjectName(int piObjectId)
    {
        return UWText.RawObjectName(this.fData(), piObjectId, null);
    }

    private string fGetConditionWord(UWDamageable pODamageable)
    {
        return UWItemDescriptions.GetConditionWord(pODamageable.GetConditionStringIndex(), this.fData());
    }

    /// <summary>Full backpack/hand item description.</summary>
    public string DescribeInventoryItem(UWObject pOItem, int piDetail = -1)
    {
        if (pOItem == null || this.fData() == null)
            return null;
        return UWItemDescriptions.DescribeItem(
            pOItem,
            this.fData(),
            this.fSkill(UWPlayerData.Skill.RepairPhysical),
            this.fGetItemObjectList(),
            piDetail);
    }

    /// <summary>Full item description plus special line.</summary>
    public void AddItemLookMessages(UWObject pOItem)
    {
        this.mIHost.AddMessage(this.DescribeInventoryItem(pOItem));
        string lSpecial = UWItemDescriptions.SpecialLookLine(pOItem, this.fData());
        if (lSpecial != null)
            this.mIHost.AddMessage(lSpecial);
    }

    /// <summary>
    /// Identifies an item by lore check, then reads it as a book or shows
    /// its look messages.
    /// </summary>
    public bool IdentifyItem(UWObject pOItem)
    {
        if (pOItem == null || this.fData() == null)
            return false;
        if (!UWLoreCheck.Identify(pOItem, this.fData().CommonObjectProperties))
            return false;
        if (!this.TryReadBook(pOItem, true))
            this.AddItemLookMessages(pOItem);
        return true;
    }

    /// <summary>Look-time special-description line, or null.</summary>
    public string GetSpecialLookLine(UWEntityInfo pOTarget)
    {
        return this.fGetSpecialLookLine(pOTarget);
    }

    /// <summary>
    /// Object list for <c>UWItemDescriptions.DescribeItem</c>: the live
    /// workspace records in the second game, else the item object list.
    /// </summary>
    private List<UWObject> fGetItemObjectList()
    {
        // The second game describes items against the live workspace records.
        if (UWGameRun.IsSecondGame && UWGameScreenUw2.Current != null)
        {
            return UWGameScreenUw2.Current.WorkspaceRecords;
        }
        return UWItemDescriptions.ItemObjectList(
            this.fData(), this.fLoader() != null ? this.fLoader().CurrentLevel : null);
    }

    /// <summary>
    /// Header line of a readable item from the item message table.
    /// </summary>
    private string fReadHeader(UWObject pOItem)
    {
        return UWItemMessages.ReadHeader(this.fData(), (int)pOItem.ID);
    }

    public bool TryReadBook(UWObject pOItem, bool pbLooking)
    {
        if (pOItem == null || this.fData() == null || pOItem.GetCategory() != UWObject.ObjectCategoryEnum.Notes)
            return false;
        // Enchanted notes are not read, so IdentifyItem falls back to plain look messages.
        if (pOItem.IsEnchanted)
            return false;

        string lItemDescription = string.Empty;
        // Any exception leaves the description empty, and reading still goes on.
        try
        {
            lItemDescription = this.DescribeInventoryItem(pOItem);
        }
        catch
        {
        }

        // Using a recipe tries the mix.
        if (!pbLooking && UWStewRules.IsRecipe(pOItem))
        {
            int liOutcome = UWStewRules.TryMix(this.mIHost.MeleeInventory, this.fData());
            this.mIHost.AddGeneralMessage(liOutcome);
            return true;
        }

        if (pOItem.ID == SpecialScrollObjectId)
        {
            // The description page is added only when looking. When using, a null entry is passed
            // instead.
            this.mIHost.ShowPagedText(this.fData().GetGeneralMessage(SpecialScrollMessage), new string[] { pbLooking ? lItemDescription : null });
            return true;
        }

        // Scrolls that show a picture instead of text.
        int liCutscene = UWObjectMechanics.GetBookCutscene(pOItem);
        if (liCutscene >= 0)
        {
            // Returning false when the picture cannot be shown lets IdentifyItem fall back to look
            // messages.
            if (this.fUi() == null || !this.fUi().Pictures.ShowScrollPicture(liCutscene))
            {
                return false;
            }
            if (pbLooking && !string.IsNullOrEmpty(lItemDescription))
                this.mIHost.AddMessage(lItemDescription);
            return true;
        }

        int liStringIndex = UWObjectMechanics.GetBookStringIndex(pOItem);
        string lBody = this.fData().GetBookText(liStringIndex);
        // The string is marked seen even when the body turns out to be empty.
        UWKnowledge.Current.SawString(3, liStringIndex, null);

        string lHeader = UWObjectMechanics.ReadsWithHeader(pOItem) ? this.fReadHeader(pOItem) : null;
        // A whitespace-only body counts as empty, and the description and header go out as plain
        // messages instead.
        if (string.IsNullOrEmpty(lBody) || string.IsNullOrEmpty(lBody.Trim()))
        {
            if (pbLooking && !string.IsNullOrEmpty(lItemDescription))
                this.mIHost.AddMessage(lItemDescription);
            if (!string.IsNullOrEmpty(lHeader))
                this.mIHost.AddMessage(lHeader);
            return true;
        }

        // When looking, the item description heads the pages. When using, only the header does.
        if (pbLooking)
        {
            this.mIHost.ShowPagedText(lBody, new string[] { lItemDescription, lHeader });
        }
        else
        {
            this.mIHost.ShowPagedText(lBody, new string[] { lHeader });
        }
        return true;
    }

    /// <summary>
    /// True when a trap is detected on the target: asks whether to disarm it,
    /// then runs <paramref name="pAfter"/> once answered.
    /// </summary>
    private bool fTryDetectTrap(UWEntityInfo pOTarget, Action pAfter)
    {
        Interaction lFirstGame = this.fFirstGame;
        // No second prompt is raised while a yes/no is pending. Look mode is required only when
        // the control policy asks for it.
        if (lFirstGame == null || pOTarget == null || pOTarget.ObjectData == null
            || lFirstGame.IsAskingYesNo
            || (lFirstGame.CommandMode != UWCommandMode.Look
                && UWControlScheme.Ui.Policy.TrapSearchNeedsLookMode)
            || this.fLoader() == null || this.fLoader().CurrentLevel == null)
        {
            return false;
        }

        if (!UWTrapDisarming.Detect(pOTarget.ObjectData, this.fLoader().CurrentLevel.Masterlist, this.fSkill(UWPlayerData.Skill.Trapping)))
        {
            return false;
        }

        // General message 99 gets a trailing space before the answer.
        lFirstGame.AskYesNo(lFirstGame.GetGeneralMessage(99) + " ", (pbYes) =>
        {
            if (pbYes)
            {
                lFirstGame.DisarmTrap(pOTarget);
            }

            // The continuation runs after either answer, so the look trigger fires whether or not
            // the trap is disarmed.
            pAfter?.Invoke();
        });
        return true;
    }

    private void fFireLookTrigger(UWEntityInfo pOTarget)
    {
        if (this.fFirstGame != null && pOTarget != null)
        {
            UWTriggerSystem.TryFireLookTrigger(pOTarget.ObjectData, this.fLoader(), this.fFirstGame, this.fSkill(UWPlayerData.Skill.Trapping));
        }
    }
}
