using UnderworldRevisited.Build;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Handles player interaction, including examining, using items, etc.  Also
/// manages combat mode and attacks.
/// </summary>
public class Interaction : MonoBehaviour, UWDataImport.UWData.IUWMessageSink, IUWLookHost, IUWMissileHost, IUWMeleeHost
{
	private const float LookRayRange = 4000f;

    /// <summary>
    /// At 64 units per tile, the default 48 is three quarters of a tile.
    /// </summary>
    [SerializeField, Tooltip("Range of a melee attack (world units, 64 = one tile).")]
    float mfAttackRange = 48f;

    [Header("Use (Original)")]

    [SerializeField, Tooltip("On every release, logs which target was detected, whether a drag was detected and how far away it is. Debugging only.")]
    bool mbLogUseAttempts = false;

    private DataImport mOUWDataImporter;
	private UWLevelLoader mLevelLoader;
	private UWGameUI mGameUi;
	private UWCharacter mCharacter;
	private UWSoundPlayer mSoundPlayer;
	private UWConversationController mConversationScreen;
	private UWEyesDisplay mEyes;
	private UWPlayerAttackInput mOAttackInput;
	private UWPlayerMelee mOMelee;
	private UWPlayerMissiles mOMissiles;
	private UWHitFeedback mOHitFeedback;
	private UWControlScheme mControlScheme;
	private UWMessageLog mOLog;
	private UWPromptController mOPrompts;
	private UWLookService mOLook;
	private UWPendingSpell mOSpell;
	private UWClassicWorldGesture mOGesture;
	private UWModernWorldInput mOModernInput;
	private UWWorldUse mOWorldUse;
	private UWInventory mInventory;
	private UWControls.PlayerActions mInput;

	private readonly UWPlayerAttackState mOAttackState = new UWPlayerAttackState();

	/// <summary>Frame on which a shown picture was dismissed, so that press
	/// does not reach the world.</summary>
	private int miPictureHiddenFrame = -1;

	/// <summary>Frame on which the last prompt ended, or -1.</summary>
	private int miPromptEndedFrame = -1;

	/// <summary>Whether a prompt currently holds the game clock.</summary>
	private bool mbPromptClockHeld;

	/// <summary>How many lines the message log keeps at once.</summary>
	public const int MessageHistoryCount = 8;

	/// <summary>
	/// How many lines a Modern-style console holds before the oldest ones fade
	/// out of the corner. Ultima Underworld II showed eight; the console that
	/// descends from it keeps a handful.
	/// </summary>
	public const int DefaultModernMessageCount = 5;

	UWPlayerTerrain mOPlayerTerrain;

	/// <summary>Cutscene played while an item is repaired at the anvil.</summary>
	const int RepairCutscene = 260;

	/// <summary>The input profile's actions. Every frame reads these instead of
	/// asking <see cref="Keyboard.current"/> and the pointer about keys: the
	/// control scheme decides both which physical button each action answers to
	/// and who owns gamepad and key events.</summary>
	internal UWControls.PlayerActions Input { get { return mInput; } }

	/// <summary>The kinds of attack the player's weapon can be doing.</summary>
	public enum AttackEnum
	{
		Idle = 0,
		Jab = 1,
		Slash = 2,
		Stab = 3,
		Missile = 4,
	}

	#region Attacks

	/// <summary>What the player's weapon is doing this frame.</summary>
	public AttackEnum CurrentAttack
	{
		get
		{
			// Swing reads as Jab, Hack as Slash and Thrust as Stab; every other kind reads as
			// Idle.
			switch ( mOAttackState.Kind )
			{
				case AttackTypes.Swing: return AttackEnum.Jab;
				case AttackTypes.Thrust: return AttackEnum.Stab;
				case AttackTypes.Hack: return AttackEnum.Slash;
				default: return AttackEnum.Idle;
			}
		}
	}

	/// <summary>Reach of a melee attack.</summary>
	public float AttackRange { get { return mfAttackRange; } }

	/// <summary>The player's controller - under the camera, so GetComponentInParent
	/// from here.</summary>
	public CharacterController MeleeController
	{
		// GetComponentInParent checks this object first, then its parents.
		get { return GetComponentInParent<CharacterController>(); }
	}

	/// <summary>What the player is pointed at.</summary>
	public Transform MeleeFacing
	{
		get
		{
			// Falls back to this component's own transform when there is no character.
			return mCharacter != null ? mCharacter.transform : transform;
		}
	}

	/// <summary>The camera - where the Modern hit flash lands.</summary>
	public Camera MeleeCamera { get { return Camera.main; } }

	/// <summary>Whether attack input goes through the screen (see
	/// UWPlayerAttackInput.IsAttackInputThisFrame).</summary>
	public bool MeleeByHitArea
	{
		get { return UWControlScheme.Ui.Policy.MeleeByHitArea; }
	}

	/// <summary>The character's vitals, for strength, hunger and buffs.</summary>
	public UWPlayerVitals MeleeVitals
	{
		get { return mCharacter != null ? mCharacter.Vitals : null; }
	}

	/// <summary>The height of the player's feet, or 0 without a character.</summary>
	public int MeleeFeetZPos
	{
		get { return mCharacter != null ? mCharacter.GetFeetZPos() : 0; }
	}

	/// <summary>The player's inventory model, or null without an inventory.</summary>
	public UWInventoryModel MeleeInventory
	{
		get { return mInventory != null ? mInventory.Model : null; }
	}

	/// <summary>Attack bonus from what the player is wearing; currently none.</summary>
	public int MeleeAttackBonus
	{
		get { return 0; }
	}

	/// <summary>Poison share of the player's weapon; currently none.</summary>
	public int PoisonWeaponShare
	{
		get { return 0; }
	}

	/// <summary>The player's worn or readied weapon just changed — refresh the
	/// cached combat stats.</summary>
	public void EquipmentWorn()
	{
		if ( mCharacter != null )
		{
			mCharacter.RefreshStatus();
		}
	}

	/// <summary>Runs a coroutine for the melee code on this component.</summary>
	Coroutine IUWMeleeHost.StartCoroutine(System.Collections.IEnumerator pOWork)
	{
		return base.StartCoroutine(pOWork);
	}

	#endregion

	#region IUWMessageSink Members

	/// <summary>Whether a foe's condition can be shown (the eyes display is there).</summary>
	public bool ShowsFoeCondition { get { return mEyes != null; } }

	/// <summary>The player's melee swing or a thrown missile struck a target.
	/// Does nothing.</summary>
	public void WeaponPowerOnHit(int piPower, UWEntityInfo pOTarget, int piDamageDone) { }

	/// <summary>Shows a creature's condition on the eyes display.</summary>
	public void ShowFoeCondition(int piHitPoints, int piTableHitPoints, string psName)
	{
		mEyes.ShowCondition(mOUWDataImporter, piHitPoints, piTableHitPoints, psName);
	}

	internal UWEyesDisplay Eyes { get { return mEyes; } }

	internal UWLookService Look { get { return mOLook; } }
	internal UWMessageLog Log { get { return mOLog; } }
	internal UWPromptController Prompts { get { return mOPrompts; } }
	internal UWConversationController ConversationScreen { get { return mConversationScreen; } }
	internal bool LogUseAttempts { get { return mbLogUseAttempts; } }
	internal UWControlScheme ControlScheme { get { return mControlScheme; } }

	public UWInventory Inventory { get { return mInventory; } }

	public UWLevelLoader LevelLoader { get { return mLevelLoader; } }

	public UWDataImport.DataImport GameData { get { return mOUWDataImporter; } }

	public UWCharacter Character { get { return mCharacter; } }

	public UWGameUI GameUi { get { return mGameUi; } }

	/// <summary>The message log's lines.</summary>
	public System.Collections.Generic.IReadOnlyList<string> ActiveStrings
	{
		get { return mOLog.Lines; }
	}

	/// <summary>When each line was logged.</summary>
	public System.Collections.Generic.IReadOnlyList<float> ActiveStringTimes
	{
		get { return mOLog.LineTimes; }
	}

	/// <summary>Message log lines said.</summary>
	public long ActiveStringsSaid { get { return mOLog.SaidCount; } }

	/// <summary>Message log lines cleared.</summary>
	public long ActiveStringsCleared { get { return mOLog.ClearedCount; } }

	/// <summary>Lines a Modern-style on-screen console keeps at once.</summary>
	public static int ModernMessageCount { get { return UWMessageLog.ModernShownCount; } }

	public UWSoundPlayer SoundPlayer { get { return mSoundPlayer; } }

	#endregion

	/// <summary>Whether the interact action is held down.</summary>
	public bool IsInteractHeld
	{
		get { return mInput.Interact.IsPressed(); }
	}

	/// <summary>
	/// Whether the player is in combat mode. Outside it, the right click
	/// interacts with the world instead of attacking.
	/// </summary>
	public bool IsCombatModeActive
	{
		get;
		set;
	}

	/// <summary>The command mode the player's clicks run in.</summary>
	public UWCommandMode CommandMode
	{
		get;
		private set;
	}

	/// <summary>Whether a command mode, not the weapons, owns the right click.</summary>
	public bool IsCommandModeActive
	{
		get { return CommandMode != UWCommandMode.None; }
	}

	/// <summary>Whether the current command mode uses the red X cursor.</summary>
	public bool IsRedXCursorMode
	{
		get
		{
			return CommandMode == UWCommandMode.VitalityFlasks
				|| CommandMode == UWCommandMode.Experiment || CommandMode == UWCommandMode.Observation;
		}
	}

	/// <summary>A wall or uncreated geometry, as opposed to an item known to data.</summary>
	internal static bool IsGeometryEntity(UWEntityInfo pOTarget)
	{
		// A null target counts as geometry as well.
		return pOTarget == null || pOTarget.ObjectData == null;
	}

	/// <summary>An NPC or other creature; everything else is an item.</summary>
	internal static bool IsCreatureEntity(UWEntityInfo pOTarget)
	{
		return pOTarget != null && pOTarget.ObjectData != null
			&& UWObjectIds.IsCreature(pOTarget.ObjectData.ID);
	}

	/// <summary>Sets the command mode. The attack mode toggles combat instead;
	/// the travel mode is ignored. Switching to another command leaves combat
	/// first.</summary>
	public void SetCommandMode(UWCommandMode peMode)
	{
		// Travel never changes anything here; Attack goes through the combat toggle rather than
		// becoming a command mode.
		if (peMode == UWCommandMode.Travel)
			return;

		if (peMode == UWCommandMode.Attack)
		{
			ToggleCombatMode();
			return;
		}

		// The next mode is worked out from the mode before the combat toggle, because
		// ToggleCombatMode resets CommandMode to None.
		UWCommandMode lePrevious = CommandMode;
		UWCommandMode leMode = UWClickRules.NextMode(lePrevious, peMode);
		if (IsCombatModeActive)
			ToggleCombatMode();
		mOGesture.Cancel();
		// Must stay after the toggle and the gesture cancel; assigning earlier would be
		// overwritten with None by ToggleCombatMode.
		CommandMode = leMode;
	}

	/// <summary>Whether a swing or thrust is under way.</summary>
	public bool IsAttacking
	{
		get { return mOAttackState.IsAttacking; }
		set { mOAttackState.IsAttacking = value; }
	}

	/// <summary>Weapon charge 0..1 while the right button is held — the ready
	/// artwork ramp. 0 when nothing is charging.</summary>
	public float AttackCharge { get { return mOAttackState.Charge; } }

	/// <summary>Whether a bow is charged and drawn — the weapon panel reads this
	/// for the aim animation.</summary>
	public bool IsRangedTargeting
	{
		get { return mOAttackInput != null && mOAttackInput.IsRangedTargeting; }
	}
	#region Unity Functions

	private void Awake()
	{
		mGameUi = GetComponent<UWGameUI>();
		mControlScheme = GetComponentInParent<UWControlScheme>();

		mCharacter = GetComponent<UWCharacter>();
		mOLog = new UWMessageLog( this );
		mOPrompts = new UWPromptController( this );
		mOLook = new UWLookService( this );
		mOSpell = new UWPendingSpell( this );
		mOGesture = new UWClassicWorldGesture( this );
		mOModernInput = new UWModernWorldInput( this );
		mOWorldUse = new UWWorldUse( this );
		mOHitFeedback = new UWHitFeedback( this );
		mOMissiles = new UWPlayerMissiles( this );
		// Melee and missiles are built before the attack input, which is handed both along with
		// the shared attack state.
		mOMelee = new UWPlayerMelee( this, mOAttackState, mOHitFeedback );
		mOAttackInput = new UWPlayerAttackInput( this, mOAttackState, mOMelee, mOMissiles );
		if ( mCharacter != null )
		{
			// Connected hits are routed to the attack input only when a character exists at Awake.
			mCharacter.Weapon.AttackConnected += mOAttackInput.OnAttackConnected;
		}

		// Inventory, sound player, eyes display and conversation controller are added when
		// missing, so each exists after Awake.
		mInventory = GetComponent<UWInventory>();
		if ( mInventory == null )
		{
			mInventory = gameObject.AddComponent<UWInventory>();
		}

		mSoundPlayer = GetComponent<UWSoundPlayer>();
		if ( mSoundPlayer == null )
		{
			mSoundPlayer = gameObject.AddComponent<UWSoundPlayer>();
		}

		if ( GetComponent<UWIntroPlayer>() == null )
			gameObject.AddComponent<UWIntroPlayer>();

		mEyes = GetComponent<UWEyesDisplay>();
		if ( mEyes == null )
		{
			mEyes = gameObject.AddComponent<UWEyesDisplay>();
		}
		mConversationScreen = GetComponent<UWConversationController>();
		if ( mConversationScreen == null )
		{
			mConversationScreen = gameObject.AddComponent<UWConversationController>();
		}
	}

	private void Start()
	{
		// The actions come from the control scheme found in Awake.
		mInput = mControlScheme.Controls.Player;
	}

	// Update is called once per frame
	void Update()
	{
		// The second game world skips every step, the prompt clock hold included.
		if (UWGameRun.IsSecondGameWorld)
		{
			return;
		}

		// Runs before any early return below, so the prompt hold is released even on frames that
		// stop early.
		fHoldClockForPrompts();

		// Being in water forces combat off each frame and picks the level music again;
		// ToggleCombatMode alone would only stop entry.
		if ( IsCombatModeActive && fIsSwimming() )
		{
			IsCombatModeActive = false;
			fResetAttackState();
			UWAudioService.MusicUw1?.PickLevelTheme();
		}

		// The loader and data are fetched lazily here. Until a level loader exists,
		// mOUWDataImporter stays null, and code that needs it (repairs, chunk descriptions)
		// returns early.
		if (mOUWDataImporter == null)
		{
			if (mLevelLoader == null)
				mLevelLoader = UWScene.LevelLoader;
			if (mLevelLoader != null)
				mOUWDataImporter = mLevelLoader.UWDataImporter;
		}

		// Press tracking and typed-input swallowing run before any prompt, conversation or picture
		// can end the frame.
		mOAttackInput.UpdatePress();
		mOPrompts.UpdateTypedInputSwallow();

		// While a mantra is being typed, it takes the whole frame.
		if (mOPrompts.UpdateMantra())
			return;

		// Modern look-over-UI runs before the blocked and conversation checks, which would
		// otherwise stop it while a conversation is open.
		if ( UWControlScheme.Ui.Policy.WorldInput == UWWorldInputKind.Modern
			&& mConversationScreen != null && mConversationScreen.IsOpen )
			mOModernInput.UpdateLookOverUi();
		if ( mControlScheme != null &&  mControlScheme.IsWorldInputBlocked )
			return;

		if ( mConversationScreen != null && mConversationScreen.IsOpen )
			return;

		if (mOPrompts.UpdateYesNo())
			return;

		if ( mOLog.UpdatePaging() )
			return;

		if (mGameUi != null && mGameUi.Pictures.IsWindowPictureVisible)
		{
			// A gamepad press dismisses the picture as well, in the keyboard-only sense AnyPressed
			// is given.
			if (fAnyInputThisFrame() || UWGamepad.AnyPressed(tbKeyboardOnly: true))
			{
				// The dismissing press must not also act on the world.
				miPictureHiddenFrame = Time.frameCount;
				mGameUi.Pictures.HideWindowPicture();
			}

			return;
		}

		// An item in use mode waits for the pointer, and nothing else in the
		// world answers the click meanwhile.
		if ( mInventory != null && mInventory.UseModeItem != null )
		{
			mOGesture.UpdateUseModeInWorld();
			return;
		}

		if ( mOSpell.UpdateTargeting() )
			return;

		// Easy movement is tried while the button is held and takes priority; status reporting is
		// only tried on a fresh press.
		if ( UWControlScheme.Ui.Policy.WorldInput == UWWorldInputKind.Classic
			&& ( ( mInput.Interact.IsPressed() && !UWMouseButtons.IsBlocked ) || UWMouseButtons.LeftHeld )
			&& mOGesture.TryEasyMovement( UWPointer.Position ) )
			return;

		if ( UWControlScheme.Ui.Policy.WorldInput == UWWorldInputKind.Classic
			&& ( UWMouseButtons.PressedFree( mInput.Interact ) || UWMouseButtons.LeftPressed )
			&& mOGesture.TryReportStatus( UWPointer.Position ) )
			return;

		if ( UWControlScheme.Ui.Policy.WorldInput == UWWorldInputKind.Classic
			&& mOGesture.TryCastShelf( UWPointer.Position ) )
			return;

		if ( UWControlScheme.Ui.Policy.WorldInput == UWWorldInputKind.Modern )
			mOModernInput.UpdateActions();

		// When another handler takes the right click, world presses do not start attacks or
		// gestures; release and charge still get the flag.
		bool lbWorldMouseAllowed = !UWPlayerInput.ConsumesRightClick();

		// A fresh free interact press starts either an attack (combat) or a gesture (no item on
		// the cursor). On every other frame the attack input tracks release or charge instead.
		if ( lbWorldMouseAllowed
			&& UWControlScheme.Ui.Policy.WorldInput == UWWorldInputKind.Classic
			&& UWMouseButtons.PressedFree( mInput.Interact ) )
		{
			if ( IsCombatModeActive )
			{
				mOAttackInput.BeginFromRightPress();
			}
			else if ( mInventory == null || mInventory.CursorItem == null )
			{
				mOGesture.Begin();
			}
		}
		else
		{
			mOAttackInput.UpdateReleaseOrCharge(lbWorldMouseAllowed);
		}

		// Runs on every frame that gets this far, whichever branch ran above.
		mOGesture.UpdatePointer();

		// Trimmed last so lines added anywhere earlier this frame fall under the same limit.
		mOLog.Trim();
	}

	internal void CancelWorldPointer() { mOGesture.CancelPointer(); }
	internal bool IsPointerFree() { return mOModernInput.IsPointerFree(); }
	internal bool MouseInWorld() { return mOModernInput.MouseInWorld(); }
	internal Ray ModernAimRay() { return mOModernInput.AimRay(); }
	public bool HasWorldThingAt(Vector2 pOPointer) { return mOModernInput.HasWorldThingAt(pOPointer); }
	public bool TryOpenWorldMenu(Vector2 pOPointer) { return mOModernInput.TryOpenWorldMenu(pOPointer); }
	/// <summary>The Use command, on the thing the pointer sits on.</summary>
	public void ModernUseThing(UWEntityInfo pOTarget, UWEntityInfo pOPickableBehind)
	{
		mOModernInput.ModernUseThing(pOTarget, pOPickableBehind);
	}

	/// <summary>Progress of a Modern use-hold on the world, 0..1 — the overlay's
	/// "using" bar; -1 when no use-hold is running.</summary>
	public float ModernUseHoldProgress
	{
		get { return mOModernInput == null ? -1f : mOModernInput.ModernUseHoldProgress; }
	}

	/// <summary>What the interaction ray sits on right now. Past the sight band
	/// nothing is named.</summary>
	internal void AimAtCrosshair(out UWEntityInfo pOFrontmost, out string psChunk, out UWEntityInfo pOPickable)
	{
		AimAt(InteractionRay(), out pOFrontmost, out psChunk, out pOPickable);
	}

	internal void AimAt(Ray lORay, out UWEntityInfo pOFrontmost, out string psChunk, out UWEntityInfo pOPickable)
	{
		pOFrontmost = null;
		psChunk = null;
		pOPickable = null;

		var lOMeasure = UWWorldPicker.Measure(lORay);
		// Past the sight band, all three outputs stay null, even when the ray hit something.
		if (!lOMeasure.HasFrontmost || !IsWithinSight(lOMeasure.FrontmostHit))
			return;

		pOFrontmost = lOMeasure.Frontmost;
		// A chunk description is made only for geometry hits; a hit on an entity leaves it null.
		psChunk = pOFrontmost == null ? DescribeChunkHit(lOMeasure.FrontmostHit) : null;
		pOPickable = lOMeasure.Pickable;
	}

	/// <summary>
	/// Whether a raycast hit lies within the player's viewing distance.
	/// </summary>
	internal bool IsWithinSight(RaycastHit pOHit)
	{
		// Step half a unit off the surface along its normal, so a wall hit
		// counts on the wall's near side.
		return IsWithinSight(pOHit.point + pOHit.normal * 0.5f);
	}

	/// <summary>
	/// Whether the player could still see the spot — true when no terrain is
	/// known yet.
	/// </summary>
	internal bool IsWithinSight(Vector3 pOSurface)
	{
		// Terrain is fetched lazily; until it exists, every spot counts as in sight.
		if (mOPlayerTerrain == null)
			mOPlayerTerrain = UWScene.PlayerTerrain;
		if (mOPlayerTerrain == null)
			return true;

		return IsInSightBand(transform, pOSurface, mOPlayerTerrain.ViewingDistance);
	}

	/// <summary>
	/// Whether a spot lies no further ahead of the eye than the viewing
	/// distance, counted in tiles along the quadrant the eye faces.
	/// </summary>
	public static bool IsInSightBand(Transform pOEye, Vector3 pOSurface, int piViewingDistance)
	{
		// Folds the heading into one of four quadrants, with boundaries at 45°. Repeat keeps the
		// angle in 0..360, so the quotient rounds to 0..4, and "& 3" turns 4 back into 0. For
		// example, 350° gives 3.89, which rounds to 4 and becomes 0, the same quadrant as 10°; 44°
		// gives 0 and 46° gives 1.
		int liQuadrant = Mathf.RoundToInt(Mathf.Repeat(pOEye.eulerAngles.y, 360f) / 90f) & 3;
		UWTilePos lOForward = UWExplorationRules.ForwardOfQuadrant(liQuadrant);
		UWTilePos lOFrom = UWTileQueries.WorldToTile(pOEye.position.x, pOEye.position.z);
		UWTilePos lOTo = UWTileQueries.WorldToTile(pOSurface.x, pOSurface.z);
		// Depth counts tiles ahead along the facing axis only, so sideways offset costs nothing.
		// For example, facing (0,1) from tile (10,10), a spot in tile (12,14) has depth 4. Spots
		// behind the eye give a negative depth and always pass.
		int liDepth = (lOTo.X - lOFrom.X) * lOForward.X + (lOTo.Y - lOFrom.Y) * lOForward.Y;

		// Inclusive: a spot exactly the viewing distance ahead is still seen.
		return liDepth <= piViewingDistance;
	}

	#region Look&Examine

	public void LookAtTarget(UWEntityInfo pOTarget, string psChunkDescription)
	{
		mOLook.LookAtTarget(pOTarget, psChunkDescription);
	}

	#region Interactions

	/// <summary>
	/// Use an individual target in the world.
	/// </summary>
	public void UseTarget(UWEntityInfo pOTarget)
	{
		mOWorldUse.UseTarget(pOTarget);
	}

	/// <summary>
	/// Talk to an NPC. Returns whether the NPC handled it.
	/// </summary>
	public bool TalkTo(UWEntityInfo pOTarget)
	{
		return mOWorldUse.TalkTo(pOTarget);
	}

	/// <summary>
	/// Converse with pOTarget the way every conversation gesture opens it.
	/// Shared by the right-mouse gesture and the Modern Converse verb.
	/// </summary>
	internal void TalkToThing(UWEntityInfo pOTarget)
	{
		mOWorldUse.TalkToThing(pOTarget);
	}

	/// <summary>
	/// Toggle combat mode. Combat cannot be entered while swimming; toggling
	/// drops any attack and leaves the command mode.
	/// </summary>
	public void ToggleCombatMode()
	{
		// Only entering combat is refused while swimming; leaving it always works.
		if (!IsCombatModeActive && fIsSwimming())
		{
			return;
		}

		IsCombatModeActive = !IsCombatModeActive;
		// Clears any swing or charge in both directions, so no attack carries across a mode
		// switch.
		fResetAttackState();
		CommandMode = UWCommandMode.None;
	}

	/// <summary>
	/// Drop any pending/active attack. Called when changing modes or when no
	/// attack is appropriate this frame.
	/// </summary>
	private void fResetAttackState()
	{
		mOAttackState.Reset();
	}

	/// <summary>Whether the player is swimming - combat mode cannot be entered
	/// while swimming.</summary>
	private bool fIsSwimming()
	{
		if (mOPlayerTerrain == null)
			mOPlayerTerrain = UWScene.PlayerTerrain;
		return mOPlayerTerrain != null && mOPlayerTerrain.IsSwimming;
	}
	#endregion
	#region User Input
	/// <summary>Whether any key or mouse button was pressed this frame.</summary>
	private static bool fAnyInputThisFrame()
	{
		if (Keyboard.current != null
			&& Keyboard.current.anyKey.wasPressedThisFrame)
			return true;
		if (UWMouseButtons.AnyPressed)
			return true;
		return false;
	}
	#endregion
	#region Conversation Functions
	internal void AddConversationBlockMessage(int piIndex)
	{
		mOWorldUse.AddConversationBlockMessage(piIndex);
	}

	/// <summary>
	/// Returns the conversation screen slot holding this NPC, or -1 if no slot
	/// has it.
	/// </summary>
	public int GetConversationSlot(UWNpc pONpc)
	{
		return mOWorldUse.GetConversationSlot(pONpc);
	}
	#endregion
	/// <summary>Whether an object is a world container (its own subview, not the stack surface).</summary>
	public static bool IsWorldContainer(UWEntityInfo pOTarget)
	{
		return UWWorldUse.IsWorldContainer(pOTarget);
	}

	/// <summary>
	/// Spills a world container's contents out into the world.
	/// </summary>
	public void SpillWorldContainer(UWEntityInfo pOTarget, bool pbIgnoreLock = false, bool pbAnnounceEmpty = true, bool pbFromDamage = false)
	{
		mOWorldUse.SpillWorldContainer(pOTarget, pbIgnoreLock, pbAnnounceEmpty, pbFromDamage);
	}

	/// <summary>Fires the use triggers that go off when an object is destroyed.</summary>
	public void FireDestroyedUseTriggers(UWObject pOObject)
	{
		mOWorldUse.FireDestroyedUseTriggers(pOObject);
	}

	/// <summary>A general message by its index.</summary>
	public string GetGeneralMessage(int piIndex)
	{
		return mOLog.GetGeneralMessage(piIndex);
	}
	/// <summary>Adds a general message, by its index, to the message log.</summary>
	public void AddGeneralMessage(int piIndex)
	{
		mOLog.AddGeneralMessage(piIndex);
	}

	/// <summary>
	/// Put one descriptive look line in the message log.
	/// </summary>
	public void AddLookLine(string psLine)
	{
		mOLog.AddLine(psLine);
	}

	/// <summary>Base damage of a thrown missile type.</summary>
	public int GetThrownMissileBaseDamage(int piObjectId)
	{
		return mOMissiles.GetThrownMissileBaseDamage(piObjectId);
	}

	/// <summary>Damage type of a thrown missile.</summary>
	public int GetThrownMissileDamageType(int piObjectId)
	{
		return mOMissiles.GetThrownMissileDamageType(piObjectId);
	}
	#endregion

	// A melee blow struck a part — wear on what the hit reached.
	public void WearOnCriticalHit(int piPart)
	{
		mOMelee.WearOnCriticalHit(piPart);
	}

	/// <summary>
	/// Heading and pitch for a missile: from the pointer when aiming through
	/// the screen, otherwise from the aim ray.
	/// </summary>
	public void AimMissile(int piSpeedByte, out int piHeading, out int piPitch)
	{
		// Screen aiming needs the game UI; without it, aim falls back to the Modern aim ray.
		if (UWControlScheme.Ui.Policy.AimSource == UWAimSource.Screen && GameUi != null)
		{
			int liX, liY;
			UWPlayerThrow.GetPointerInView(GameUi, UWPointer.Position, out liX, out liY);
			UWPlayerThrow.GetMissileAim(liX, liY, Camera.main.transform, out piHeading, out piPitch);
			return;
		}
		UWMissiles.AimFromDirection(ModernAimRay().direction, piSpeedByte, out piHeading, out piPitch);
	}

	/// <summary>Reports a spell hit to the hit feedback.</summary>
	public void ReportSpellHit(UWEntityInfo pOTarget, UWDamageable pODamageable, Vector3 pOPoint)
	{
		mOHitFeedback.ReportSpellHit(pOTarget, pODamageable, pOPoint);
	}

	/// <summary>
	/// One inventory item's description. <paramref name="piDetail"/> is the
	/// look detail; -1 for the default.
	/// </summary>
	public string DescribeInventoryItem(UWObject pOItem, int piDetail = -1)
	{
		return mOLook.DescribeInventoryItem(pOItem, piDetail);
	}

	/// <summary>Adds the look messages of an item to the message log.</summary>
	public void AddItemLookMessages(UWObject pOItem)
	{
		mOLook.AddItemLookMessages(pOItem);
	}

	/// <summary>
	/// Runs an identify attempt on an item. Returns whether anything was learned.
	/// </summary>
	public bool IdentifyItem(UWObject pOItem)
	{
		return mOLook.IdentifyItem(pOItem);
	}

	/// <summary>A target's special look line.</summary>
	public string GetSpecialLookLine(UWEntityInfo pOTarget)
	{
		return mOLook.GetSpecialLookLine(pOTarget);
	}

	/// <summary>The full look report of a target, or null where there is none.</summary>
	public string GetLookDescription(UWEntityInfo pOTarget)
	{
		return mOLook.GetLookDescription(pOTarget);
	}

	/// <summary>Reads a readable item (book or parchment) via the conversation window.</summary>
	public bool TryReadBook(UWObject pOItem, bool pbLooking)
	{
		return mOLook.TryReadBook(pOItem, pbLooking);
	}

	/// <summary>Whether the target is within the look detail distance of the
	/// player, measured without terrain.</summary>
	public bool IsWithinLookDetail(UWEntityInfo pOTarget)
	{
		// Look detail ignores terrain and never uses the pole rule, so it can succeed where a
		// pickup would be blocked.
		return fReach( pOTarget,
			UWRules.Current.Inventory.Reach.LookDetailDistanceSquared, false, false ) == UWReachMeasure.Result.Reached;
	}

	/// <summary>
	/// The frontmost entity under a screen position.
	/// </summary>
	public UWEntityInfo TryGetEntityAt(Vector2 pOScreenPos, UWObject pOHeldItem)
	{
		var lOMeasure = UWWorldPicker.Measure( Camera.main.ScreenPointToRay( pOScreenPos ) );
		return lOMeasure.Frontmost;
	}

	/// <summary>Reach check for using an item on a target; a held item 216
	/// reaches further. Adds the refusal message when out of reach.</summary>
	public bool TryReachTarget(UWEntityInfo pOTarget, UWObject pOHeldItem,
		int piRefusal = 186)
	{
		// A held item with ID 216 switches both the longer distance and the pole flag passed to
		// the measure.
		bool lbUsingHabitWand = pOHeldItem != null && pOHeldItem.ID == 216;
		if (CanReach(pOTarget, UWReachRules.GetDistanceSquared( lbUsingHabitWand, HasTelekinesis ),
			lbUsingHabitWand))
			return true;
		AddGeneralMessage(piRefusal);
		return false;
	}

	/// <summary>
	/// Pickup reach check shared by the cursor-item path and inventory acceptance
	/// fallback. Adds the refusal message when the target cannot be reached.
	/// </summary>
	public bool TryReachForPickup(UWEntityInfo pOTarget)
	{
		// Any negative value means reachable; only a refusal adds a message.
		int liRefusal = PickupReachRefusal(pOTarget);
		if (liRefusal < 0)
			return true;
		AddGeneralMessage(liRefusal);
		return false;
	}

	/// <summary>Whether the player can reach the target to pick it up.</summary>
	public bool CanReachForPickup(UWEntityInfo pOTarget)
	{
		return PickupReachRefusal( pOTarget ) < 0;
	}

	/// <summary>Refusal message for the pickup reach attempt: 95 when something
	/// blocks the way, 94 otherwise, or -1 when reachable (shared by
	/// TryReachForPickup and CanReachForPickup).</summary>
	public int PickupReachRefusal(UWEntityInfo pOTarget)
	{
		// Pickup measures with terrain, so something in the way gives 95, while plain distance
		// gives 94. A null target always gives 94.
		switch (fReach(pOTarget,
			UWReachRules.GetPickupDistanceSquared(HasTelekinesis), false, true))
		{
			case UWReachMeasure.Result.Reached: return -1;
			case UWReachMeasure.Result.Blocked: return 95;
			default: return 94;
		}
	}

	internal bool HasTelekinesis { get { return mCharacter != null && mCharacter.Vitals.HasTelekinesis; } }

	/// <summary>Whether the player reaches the target within the given squared
	/// distance, terrain included.</summary>
	internal bool CanReach( UWEntityInfo pOTarget, int piDistanceSquared, bool pbUsingPole )
	{
		return fReach( pOTarget, piDistanceSquared, pbUsingPole, true )
			== UWReachMeasure.Result.Reached;
	}

	private UWReachMeasure.Result fReach( UWEntityInfo pOTarget, int piDistanceSquared, bool pbUsingPole, bool pbTerrain )
	{
		// A null target never reaches.
		if ( pOTarget == null )
			return UWReachMeasure.Result.OutOfRange;
		int liPlayerX, liPlayerY, liPlayerZ;
		fGetPlayerGridPosition( out liPlayerX, out liPlayerY, out liPlayerZ );
		fGetTargetGridPosition( pOTarget, out int liX, out int liY, out int liZ );
		return UWReachMeasure.Measure( mLevelLoader, liPlayerX, liPlayerY, liPlayerZ,
			liX, liY, liZ, piDistanceSquared, pbUsingPole, 0, pbTerrain );
	}

	private void fGetPlayerGridPosition(out int piX, out int piY, out int piZ)
	{
		Vector3 lOPosition = transform.position;
		piX = UWTileQueries.WorldToEighths(lOPosition.x);
		piY = UWTileQueries.WorldToEighths(lOPosition.z);
		UWCharacter lOCharacter = UWScene.Character;
		// Height comes from the scene character's feet when there is one; otherwise it comes from
		// this transform's height.
		piZ = lOCharacter != null ? lOCharacter.GetFeetZPos() : UWUnits.WorldToZPos(lOPosition.y);
	}

	private static void fGetTargetGridPosition(UWEntityInfo pOTarget,
		out int piX, out int piY, out int piZ)
	{
		// Entities with object data use their grid from the data; others, such as geometry, use
		// their transform.
		UWObject lOObject = pOTarget.ObjectData;
		if (lOObject != null)
		{
			UWReachMeasure.TargetGrid( lOObject, out piX, out piY, out piZ );
			return;
		}

		Vector3 lOPosition = pOTarget.transform.position;
		piX = UWTileQueries.WorldToEighths(lOPosition.x);
		piY = UWTileQueries.WorldToEighths(lOPosition.z);
		piZ = UWUnits.WorldToZPos(lOPosition.y);
	}
	#endregion
	#region Prompting Functions
	/// <summary>Whether the player is chanting an incantation (one word submitted, waiting for more).</summary>
	public bool IsChanting { get { return mOPrompts != null && mOPrompts.IsChanting; } }

	/// <summary>
	/// The incantation typed so far, capitalised for display (words joined with spaces).
	/// Empty when not chanting.
	/// </summary>
	public string MantraText { get { return mOPrompts == null ? string.Empty : mOPrompts.MantraText; } }

	/// <summary>Ends the chant: casts the typed spells (cancel false) or drops them (cancel true).</summary>
	public void FinishMantra(bool pbCancel)
	{
		mOPrompts.FinishMantra(pbCancel);
	}

	/// <summary>Asks a yes/no question; pOAnswered receives true for yes.</summary>
	public void AskYesNo(string psQuestion, System.Action<bool> pOAnswered)
	{
		mOPrompts.AskYesNo(psQuestion, pOAnswered);
	}

	/// <summary>Whether a yes/no question is waiting for a reply.</summary>
	public bool IsAskingYesNo { get { return mOPrompts != null && mOPrompts.IsAskingYesNo; } }

	/// <summary>The question waiting for a reply, or null.</summary>
	public string YesNoQuestion { get { return mOPrompts == null ? null : mOPrompts.YesNoQuestion; } }

	/// <summary>Answers the waiting yes/no question.</summary>
	public void AnswerYesNo(bool pbYes)
	{
		mOPrompts.AnswerYesNo(pbYes);
	}

	/// <summary>Tried to open a door holding spikes (general message 132).</summary>
	public void ReportSpikedDoor()
	{
		AddGeneralMessage(132);
	}

	/// <summary>
	/// Repair an item the player holds at an anvil. The question is asked first
	/// and the item is only repaired when the answer is Yes.
	/// </summary>
	public void TryRepairItem(UWObject pOItem)
	{
		// A second request while a question waits is dropped rather than replacing that question.
		if (pOItem == null || mOUWDataImporter == null || IsAskingYesNo)
			return;
		string lsQuestion;
		if (!UWRepairRules.TryGetQuestion(pOItem, mOUWDataImporter,
			mCharacter != null ? mCharacter.Vitals.GetSkill(UWPlayerData.Skill.Repair) : 0,
			mOUWDataImporter.GameData.Profile.Game, out lsQuestion))
		{
			AddGeneralMessage(143);
			return;
		}
		// The item is captured, and repair happens only after a Yes and then the cutscene,
		// possibly many frames later.
		AskYesNo(lsQuestion, delegate(bool pbYes)
		{
			if (pbYes)
				fPlayRepairCutscene(pOItem);
		});
	}

	/// <summary>Plays the repair cutscene and repairs the item when it ends;
	/// repairs at once when there is no intro player.</summary>
	void fPlayRepairCutscene(UWObject pOItem)
	{
		UWIntroPlayer lOIntro = UWScene.IntroPlayer;
		if (lOIntro == null)
		{
			fRepair(pOItem);
			return;
		}

		// The repair runs from the cutscene's completion callback, not now.
		lOIntro.PlayCutscene(RepairCutscene, delegate { fRepair(pOItem); });
	}

	/// <summary>Makes noise, rolls the repair on the player's repair skill,
	/// advances the clock, reports the result, removes a destroyed item and
	/// refreshes the inventory.</summary>
	void fRepair(UWObject pOItem)
	{
		// Noise comes before the roll; the clock advances by the result's minutes after it.
		if (pOItem == null)
			return;
		if (mCharacter != null)
			mCharacter.Vitals.MakeNoise(15);
		UWRepairRules.Result lOResult = UWRepairRules.Attempt(pOItem, mOUWDataImporter,
			mCharacter != null ? mCharacter.Vitals.GetSkill(UWPlayerData.Skill.Repair) : 0,
			mOUWDataImporter.GameData.Profile.Game);
		if (mCharacter != null)
			mCharacter.Vitals.AdvanceClockMinutes(lOResult.Minutes);
		if (!string.IsNullOrEmpty(lOResult.Message))
			AddMessage(lOResult.Message);
		// The destroyed item is removed before NotifyChanged, so the refresh already lacks it.
		if (lOResult.Destroyed && mInventory != null)
			mInventory.RemoveItem(pOItem);
		if (mInventory != null)
			mInventory.NotifyChanged();
	}

	/// <summary>A trap-disarming spell applies to traps and nothing else.</summary>
	/// <returns>Whether <paramref name="pOTarget"/> is a trap the spell met.</returns>
	public bool TryRemoveTrapWithSpell(UWEntityInfo pOTarget)
	{
		if (pOTarget == null || pOTarget.ObjectData == null || mLevelLoader == null
			|| mLevelLoader.CurrentLevel == null)
			return false;
		if (!UWTrapDisarming.SpellFinds(pOTarget.ObjectData, mLevelLoader.CurrentLevel.Masterlist))
			return false;
		// The spell rolls with a fixed skill of 45 instead of the player's disarming-traps skill.
		fDisarmTrap(pOTarget, 45);
		return true;
	}

	/// <summary>Tries to disarm a trap with the player's own skill.</summary>
	public void DisarmTrap(UWEntityInfo pOTarget) { fDisarmTrap(pOTarget); }

	/// <summary>Rolls the trap disarm for the skill given (-1 reads the player's
	/// own disarming-traps skill), reports the result and sets off the trap
	/// when the attempt fires it.</summary>
	void fDisarmTrap(UWEntityInfo pOTarget, int piSkill = -1)
	{
		if (pOTarget == null || pOTarget.ObjectData == null || mLevelLoader == null
			|| mLevelLoader.CurrentLevel == null)
			return;

		// Any negative skill falls back to the player's own; with no character the skill is 0.
		int liSkill = piSkill >= 0 ? piSkill
			: mCharacter != null ? mCharacter.Vitals.GetSkill(UWPlayerData.Skill.DisarmingTraps) : 0;
		UWTrapDisarming.Result lOResult = UWTrapDisarming.Disarm(
			pOTarget.ObjectData, mLevelLoader.CurrentLevel, liSkill, mOUWDataImporter);
		if (!string.IsNullOrEmpty(lOResult.Message))
			AddMessage(lOResult.Message);
		// A trap set off by the attempt fires at the target object's tile.
		if (lOResult.TrapToFire != null)
			UWTriggerSystem.SetOffDisarmableTrap(lOResult.TrapToFire, lOResult.TriggerToFire,
				pOTarget.ObjectData, pOTarget.ObjectData.TileX, pOTarget.ObjectData.TileY,
				mLevelLoader, this);
	}

	/// <summary>Whether the player is waiting for the next page of a long message.</summary>
	public bool IsWaitingForPage { get { return mOLog.IsWaitingForPage; } }
	/// <summary>Whether the page key press is still active for this page, including the frame they advanced it.</summary>
	public bool IsPagingPress { get { return mOLog.IsWaitingForPage || mOLog.IsWaitingForRelease || mOLog.PageInputConsumedThisFrame; } }
	/// <summary>Whether the current key press was consumed to page a long message this frame.</summary>
	public bool PageInputConsumedThisFrame { get { return mOLog.PageInputConsumedThisFrame; } }

	/// <summary>
	/// Whether a paged message takes key presses right now, or took one this
	/// frame.
	/// </summary>
	internal bool PagingTakesKeys => fReachesAnyKeyWaits && IsWaitingForPage || PageInputConsumedThisFrame;

	/// <summary>Whether a shown picture takes key presses right now, or was
	/// dismissed by one this frame.</summary>
	internal bool PictureTakesKeys
	{
		get
		{
			// && binds tighter than ||, so the dismissal frame alone makes this true, even when
			// any-key waits are otherwise shut. This keeps the dismissing key from reaching
			// anything else that frame.
			return fReachesAnyKeyWaits && !IsWaitingForPage
				&& mGameUi != null && mGameUi.Pictures.IsWindowPictureVisible
				|| miPictureHiddenFrame == Time.frameCount;
		}
	}

	/// <summary>Whether any-key waits may read keys: not chanting, world input
	/// not blocked, no conversation open and no yes/no question waiting.</summary>
	private bool fReachesAnyKeyWaits
	{
		get
		{
			return ! IsChanting
				&& ! ( mControlScheme != null && mControlScheme.IsWorldInputBlocked )
				&& ( mConversationScreen == null || ! mConversationScreen.IsOpen )
				&& ! IsAskingYesNo;
		}
	}

	/// <summary>Shows a paged message whose remainder shows on any key press.</summary>
	public void ShowPagedText(string psText, params string[] psLeading)
	{
		mOLog.ShowPagedText(psText, psLeading);
	}

	/// <summary>
	/// Whether the text cursor shows at the prompt line: a prompt is active and
	/// no yes/no question is waiting.
	/// </summary>
	public bool ShowsPromptTextCursor => IsPromptActive && ! IsAskingYesNo;
	public bool IsPromptActive { get { return mOLog.IsPromptActive; } }

	/// <summary>Hold the game clock while an on-screen prompt is up — the mantra
	/// being chanted, a yes/no question, the item count request — and release
	/// it a frame after the prompt ends.</summary>
	private void fHoldClockForPrompts()
	{
		// A prompt counts as up while chanting, while a yes/no question waits, or while an item
		// drag asks for a count.
		UWItemDrag lOItemDrag = UWScene.ItemDrag;
		bool lbPromptUp = IsChanting || IsAskingYesNo
			|| lOItemDrag != null && lOItemDrag.IsAskingCount;
		if ( lbPromptUp )
		{
			// A prompt that reopens before the release clears the pending end frame, and the hold
			// carries on unbroken.
			miPromptEndedFrame = -1;
			// The flag pairs each Hold with exactly one Release; a prompt that stays up does not
			// stack holds.
			if ( ! mbPromptClockHeld )
			{
				mbPromptClockHeld = true;
				// The "prompt" key here must match the one passed to Release below.
				UWGameClock.Hold( "prompt" );
			}
		}
		else if ( mbPromptClockHeld )
		{
			// The first frame with no prompt only records the frame. The release waits for a later
			// frame, so the clock stays held through the whole frame the prompt ended on.
			if ( miPromptEndedFrame < 0 )
				miPromptEndedFrame = Time.frameCount;
			else if ( Time.frameCount > miPromptEndedFrame )
			{
				mbPromptClockHeld = false;
				miPromptEndedFrame = -1;
				UWGameClock.Release( "prompt" );
			}
		}
	}

	/// <summary>Message log line holding an open prompt, or -1.</summary>
	public int PromptLineIndex { get { return mOLog.PromptLine; } }

	/// <summary>
	/// Shows a prompt line in the message log.
	/// </summary>
	public void SetPromptMessage(string psMessage)
	{
		mOLog.SetPromptMessage(psMessage);
	}

	/// <summary>Marks the shown prompt line as entered text (number input).</summary>
	public void EndPromptMessage() { mOLog.EndPromptMessage(); }

	/// <summary>Drops the shown prompt line.</summary>
	public void DropPromptMessage() { mOLog.DropPromptMessage(); }

	/// <summary>Adds a line to the message log.</summary>
	public void AddMessage(string psMessage)
	{
		mOLog.AddMessage(psMessage);
	}

	public void ClearMessages()
	{
		mOLog.ClearMessages();
	}

	public void ResetMessages()
	{
		mOLog.ResetMessages();
	}
	#endregion

	/// <summary>What the crosshair is pointed at.</summary>
	public UWEntityInfo TryGetEntityAtCrosshair(UWObject pOHeldItem)
	{
		return UWWorldPicker.Measure( UWWorldPicker.CrosshairRay() ).Frontmost;
	}

	#region Spell targeting

	/// <summary>Whether the player is choosing a spell's target.</summary>
	public bool IsSpellTargeting { get { return mOSpell != null && mOSpell.IsTargeting; } }

	/// <summary>Whether a target spell is pending — choosing its target, or
	/// aiming its projectile at one.</summary>
	public bool IsTargetSpellPending { get { return mOSpell != null && mOSpell.IsTargetSpellPending; } }

	/// <summary>Cursor style for the active (or pending) spell; 9 when none.</summary>
	public int SpellTargetingCursor { get { return mOSpell == null ? 9 : mOSpell.Cursor; } }

	/// <summary>Fires a pending projectile spell now — the click that aims it.</summary>
	public void FirePendingSpell() { mOSpell.Fire(); }

	/// <summary>Launches the pending projectile spell from the given spot and
	/// heading. False when the pending spell is not a projectile.</summary>
	public bool LaunchPendingSpellFromSpot(int piTileX, int piTileY, int piXPos, int piYPos, int piZPos, int piHeading)
	{
		return mOSpell.LaunchFromSpot( piTileX, piTileY, piXPos, piYPos, piZPos, piHeading );
	}

	/// <summary>Finishes a cast made in Modern mode.</summary>
	public void AfterModernCast() { mOSpell.AfterModernCast(); }

	/// <summary>Cancels a pending spell.</summary>
	public void CancelPendingSpell() { mOSpell.Cancel(); }

	/// <summary>Cancels a pending projectile spell.</summary>
	public void CancelPendingProjectile() { mOSpell.CancelProjectile(); }
	#endregion

	public bool TryTalkToNpcData(UWObject pONpcData)
	{
		return mOWorldUse.TryTalkToNpcData(pONpcData);
	}

	public bool BeginConversation(int piSlot)
	{
		return mOWorldUse.BeginConversation(piSlot);
	}

	/// <summary>Begins aiming a projectile spell: left-click fires it, Escape cancels.</summary>
	/// <param name="piManaCost">Mana the cast will take, shown in the spells panel
	/// while aiming</param>
	public void BeginSpellTargeting(int piProjectileId, int piDamage, int piSpeed, int piManaCost = 0)
	{
		mOSpell.BeginProjectile( piProjectileId, piDamage, piSpeed, piManaCost );
	}

	/// <summary>Begins choosing a target for a non-projectile spell of the given
	/// major and minor target class: the player clicks an object or a creature
	/// and the scripts decide.</summary>
	public void BeginTargetSpell(int piMajorClass, int piMinorClass)
	{
		mOSpell.BeginTarget( piMajorClass, piMinorClass );
	}

	public bool IsItemTargetSpellPending { get { return IsTargetSpellPending; } }

	public UWPendingSpellState.InventoryClickOutcome ResolveTargetSpellInInventory(UWObject pOItem, UWPendingSpellState.InventoryPolicy pePolicy)
	{
		return mOSpell.ResolveInInventory( pOItem, pePolicy );
	}

	#region Interaction Ray
	/// <summary>
	/// The ray interactions use: from the pointer through the screen when aiming
	/// through the screen, otherwise the crosshair's ray.
	/// </summary>
	public Ray InteractionRay()
	{
		// With screen aim, the ray follows the pointer; otherwise it follows the crosshair,
		// wherever the pointer is.
		if ( UWControlScheme.Ui.Policy.AimSource == UWAimSource.Screen )
			return Camera.main.ScreenPointToRay( UWPointer.Position );
		return UWWorldPicker.CrosshairRay();
	}

	/// <summary>The description of the level geometry a ray hit.</summary>
	internal string DescribeChunkHit(RaycastHit pOHit)
	{
		return ChunkDescriptionAt(mOUWDataImporter, pOHit);
	}

	/// <summary>
	/// The texture description of the level geometry a ray hit — the floor, the
	/// ceiling or a wall of its tile. Null when there is no such description.
	/// </summary>
	public static string ChunkDescriptionAt(DataImport pOData, RaycastHit pOHit)
	{
		if (pOData == null)
			return null;

		// Colliders without a level chunk, such as objects, have no geometry description.
		UWLevelChunk lOChunk = pOHit.collider.GetComponent<UWLevelChunk>();
		if (lOChunk == null)
			return null;

		// A negative tile index means the triangle belongs to no tile; it is checked before
		// TileData is indexed.
		int liTileIndex = lOChunk.GetTileIndex(pOHit.triangleIndex);
		if (liTileIndex < 0 || lOChunk.LevelIndex >= pOData.Levels.Count)
			return null;

		UWTile lOTile = pOData.Levels[lOChunk.LevelIndex].TileData[liTileIndex];
		float lfUp = Vector3.Dot(pOHit.normal, Vector3.up);
		int liTexture;
		// A normal within 60° of straight up (dot above 0.5) counts as floor, within 60° of
		// straight down as ceiling, and everything else as wall.
		if (lfUp > 0.5f)
			liTexture = 511 - lOTile.TextureFloor;
		else if (lfUp < -0.5f)
			liTexture = 512;
		else
			liTexture = lOTile.TextureWall + 1;

		// Any failure of the description lookup, such as an index it has no entry for, yields null
		// instead of an exception.
		try
		{
			return pOData.GetTextureDescription(liTexture);
		}
		catch
		{
			return null;
		}
	}
	#endregion

	#region Modern crosshair labels
	/// <summary>The pad verb for the thing the crosshair is aimed at.</summary>
	/// <returns>Null when nothing is aimed at.</returns>
	public string GetCrosshairPadVerb()
	{
		return mOModernInput.GetCrosshairPadVerb();
	}

	/// <summary>
	/// The name of the thing the crosshair is aimed at.
	/// </summary>
	public string GetCrosshairTargetName()
	{
		return mOModernInput.GetCrosshairTargetName();
	}

	/// <summary>
	/// Whether the crosshair sits on a locked door, with the key id it needs.
	/// </summary>
	public bool GetCrosshairLock(out int piKeyId)
	{
		return mOModernInput.GetCrosshairLock( out piKeyId );
	}

	#endregion

}
