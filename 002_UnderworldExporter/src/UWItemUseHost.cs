/*
 * Connects item-use rules to the running Unity scene by implementing IUWItemUseHost. A Services
 * object bundles the owner component, inventory, game UI, interaction and raw data. Each host
 * instance pairs that bundle with the used item, a consumption mode and a drag source. Host
 * methods forward to the presentation adapter, the rune UI or scene-wide objects such as
 * UWScene.Character, UWScene.World and UWScene.LevelLoader.
 */
using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;

/// <summary>
/// Unity side of IUWItemUseHost: the rule half never sees Unity. The dependencies are
/// grouped into one Services snapshot so the host just forwards the request.
/// </summary>
public sealed class UWItemUseHost : IUWItemUseHost
{
    /// <summary>
    /// The services an item use reaches: owner, inventory, game UI and interaction.
    /// </summary>
    public sealed class Services
    {
        public readonly UnityEngine.Component Owner;
        public readonly UWInventory Inventory;
        public readonly UWGameUI GameUi;
        public readonly Interaction Interaction;
        /// <summary>Raw data-file model.</summary>
        public DataImport Data;
        /// <summary>
        /// The cooldown lives in the static UWThingSpellWait, so every Services instance shares it.
        /// </summary>
        public bool IsWandCoolingDown => UWThingSpellWait.IsWaiting;
        public void StartWandCooldown() => UWThingSpellWait.Start();
        public Services(UnityEngine.Component pOOwner, UWInventory pOInventory, UWGameUI pOGameUi, Interaction pOInteraction)
        {
            Owner = pOOwner;
            Inventory = pOInventory;
            GameUi = pOGameUi;
            this.Interaction = pOInteraction;
        }

        /// <summary>
        /// Effects' single port (message feed, flash, sounds): UWScene.World's adapter.
        /// </summary>
        public IUWPresentation Presentation => UWPresentation.For(UWScene.World, Interaction);

        /// <summary>
        /// Returns false without an interaction; otherwise it returns true whatever UWSleep does,
        /// with the passed-out flag false.
        /// </summary>
        public bool Sleep(bool pbBedroll)
        {
            if (Interaction == null)
            {
                return false;
            }
            UWSleep.Sleep(Data, UWScene.Character, Interaction, UWScene.LevelLoader, false, pbBedroll);
            return true;
        }
    }

    public enum ConsumptionEnum { Nothing, FromSource, FromCursor, Anywhere }

    private readonly Services mOServices;
    private readonly UWObject mOUsedItem;
    private readonly ConsumptionEnum meConsumption;
    private readonly UWDragSource mOSource;

    /// <summary>
    /// Item, consumption mode and drag source are fixed for the host's lifetime.
    /// </summary>
    public UWItemUseHost(Services pOServices, UWObject pOItem, ConsumptionEnum peConsumption, UWDragSource pOSource)
    {
        mOServices = pOServices;
        mOUsedItem = pOItem;
        meConsumption = peConsumption;
        mOSource = pOSource;
    }

    private UWInventory fInventory => mOServices.Inventory;
    private Interaction fInteraction => mOServices.Interaction;
    public void AddGeneralMessage(int piIndex)
    {
        mOServices.Presentation.AddGeneralMessage(piIndex);
    }

    public void AddMessage(string psMessage)
    {
        mOServices.Presentation.AddMessage(psMessage);
    }

    public void CursePlayer(int piDice)
    {
        // Damage applies only when a world exists; the request built from the dice count is passed
        // by ref to ToPlayer.
        UWWorld dWorld = UWScene.World;
        if (dWorld != null)
        {
            UWDamageRequest dRequest = UWDamageRequest.Curse(piDice);
            dWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(ref dRequest));
        }
    }

    /// <summary>
    /// 0 when there is no character.
    /// </summary>
    public int PlayerDamageTypeProof => UWScene.Character != null ? UWScene.Character.DamageTypeProof : 0;

    public void FlashWindow(int piPaletteColour, float pfSeconds)
    {
        mOServices.Presentation.FlashWindow(piPaletteColour, pfSeconds);
    }

    public void PlayCutscene(int piCutscene)
    {
        mOServices.Presentation.PlayCutscene(piCutscene);
    }

    public bool CastSpellFromObject(int piSpellIndex)
    {
        // False when the game UI is missing; the second argument to CastSpellFromObject is always
        // false here.
        return mOServices.GameUi != null && mOServices.GameUi.Runes.CastSpellFromObject(piSpellIndex, false);
    }

    public bool CastSpellByClass(int piMajorClass, int piMinorClass)
    {
        return mOServices.GameUi != null && mOServices.GameUi.Runes.CastSpellByClass(piMajorClass, piMinorClass);
    }

    public bool IsWandCoolingDown => mOServices.IsWandCoolingDown;
    public void StartWandCooldown() => mOServices.StartWandCooldown();

    public void PlayMagicItemRefused()
    {
        // Sound 21 is played at the player.
        mOServices.Presentation.PlaySoundAtPlayer(21, 0);
    }

    public bool TrySleep()
    {
        // Sleep from an item always sets the bedroll flag.
        return mOServices.Sleep(true);
    }

    public void SleepPassedOut()
    {
        if (fInteraction == null)
        {
            return;
        }
        // Sets the passed-out flag and not the bedroll flag; nothing happens without an
        // interaction.
        UWSleep.Sleep(mOServices.Data, UWScene.Character, fInteraction, UWScene.LevelLoader, true, false);
    }

    public bool TryPlantSeed()
    {
        return UWSilverTree.TryPlant(UWScene.LevelLoader, mOServices.Owner.transform, fInteraction);
    }

    public bool IsInstrument(int piObjectId)
    {
        return UWInstrumentPlayer.IsInstrument(piObjectId);
    }

    public bool PlayInstrument(UWObject pOItem)
    {
        // The instrument session is attached to the interaction's GameObject when there is one, or
        // else to the owner's.
        GameObject dOwner = fInteraction != null ? fInteraction.gameObject : mOServices.Owner.gameObject;
        return UWInstrumentPlayer.Begin(dOwner, pOItem);
    }

    public bool TryFish()
    {
        // The Outdoors skill, or 0 without a character, is passed to fishing.
        return UWFishing.TryFish(UWScene.LevelLoader, mOServices.Owner.transform, fInventory, fInteraction,
            UWScene.Character != null ? UWScene.Character.Vitals.GetSkill(UWPlayerData.Skill.Outdoors) : 0);
    }
}
