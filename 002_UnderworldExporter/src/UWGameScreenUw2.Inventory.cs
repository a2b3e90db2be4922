using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;
public sealed partial class UWGameScreenUw2 : MonoBehaviour
{
	static RectTransform fCreateGroup(RectTransform pOParent, string psName, float pfLeft, float pfTop, float pfWidth, float pfHeight)
	{
		GameObject lOGroup = new GameObject(psName, typeof(RectTransform));
		lOGroup.transform.SetParent(pOParent, false);
		RectTransform lORect = (RectTransform) lOGroup.transform;
		// Anchored at the parent's top-left, so a top offset becomes a negative y.
		lORect.anchorMin        = new Vector2(0f, 1f);
		lORect.anchorMax        = new Vector2(0f, 1f);
		lORect.pivot            = new Vector2(0f, 1f);
		lORect.anchoredPosition = new Vector2(pfLeft, -pfTop);
		lORect.sizeDelta        = new Vector2(pfWidth, pfHeight);
		return lORect;
	}
	Color fPaletteColour(int piIndex)
	{
		// Palette 0 is used; without palettes, every index is black.
		UWPalette lOPalette = mOData.Palettes != null ? mOData.Palettes.GetPalette(0) : null;
		UWColor32 lOColour  = lOPalette != null ? lOPalette.GetUWColor(piIndex) : new UWColor32(0, 0, 0, 255);
		return new Color32(lOColour.R, lOColour.G, lOColour.B, 255);
	}
	static float fDisplayLeft(int piDisplay)
	{
		return UWClassicLayoutUw2.Inventory.PictureX[piDisplay];
	}
	static float fDisplayTop(int piDisplay)
	{
		// The layout counts its rows up from the bottom of the screen.
		return 199f - UWClassicLayoutUw2.Inventory.PictureY[piDisplay];
	}
	RawImage fTextImage(RectTransform pOParent, string psName, float pfLeft, float pfTop)
	{
		GameObject lOText = new GameObject(psName, typeof(RectTransform), typeof(RawImage));
		lOText.transform.SetParent(pOParent, false);
		RectTransform lORect = (RectTransform) lOText.transform;
		lORect.anchorMin        = new Vector2(0f, 1f);
		lORect.anchorMax        = new Vector2(0f, 1f);
		lORect.pivot            = new Vector2(0f, 1f);
		lORect.anchoredPosition = new Vector2(pfLeft, -pfTop);
		RawImage lOImage = lOText.GetComponent<RawImage>();
		// Text images never catch pointer rays and start hidden until text is set.
		lOImage.raycastTarget = false;
		lOImage.enabled       = false;
		return lOImage;
	}
	void fUpdateCharacter()
	{
		UWGameSession session = UWGameSession.Current;
		UWPlayerFile   record  = session != null ? session.PlayerFileUw2 : null;

		// The sheet is rebuilt only when the session's player record changes or appears or goes
		// away. Comparing the shown flag with "record != null" also skips the case where no record
		// was shown and there is still none. Otherwise only a pending model change is redrawn.
		if (record == mOShownPlayer && mbCharacterShown == (record != null))
		{
			if (mbInventoryDirty)
				fShowInventory();
			fFollowFlasks();
			return;
		}

		mOShownPlayer   = record;
		mbCharacterShown = record != null;

		mOInventory = null;
		// A fresh gauge each time the sheet is rebuilt.
		mOFlaskGauge = new UWFlaskGauge();
		if (record != null)
		{
			UWInventoryWorkspace workspace = UWInventoryWorkspace.Read(record);
			workspace.AssignPictures(mOData.Textures);
			mOWorkspaceRecords = workspace.Records;

			// The loader is looked up on each call, so the model follows level changes.
			mOInventory = new UWInventoryModel(() => UWScene.LevelLoader == null ? null : UWScene.LevelLoader.UWDataImporter, () => UWScene.LevelLoader == null ? null : UWScene.LevelLoader.CurrentLevel);

			mOInventory.LoadFromSlots(UWPlayerRecordUw2.IsLeftHanded(record),
				workspace.Equipment, workspace.Backpack, UWPlayerRecordUw2.Weight(record));
			// Rebuild the visible sheet after every accepted transition.
			mOInventory.InventoryChanged += fOnInventoryChanged;
			mOInventory.LearnRuneStone    = fLearnRune;
			mOInventory.CarriedLightChanged += fSetCarriedLight;
			mOInventory.LightBurnedOut    += pOLight => UWObjectMechanics.Extinguish(pOLight, mOData.Textures);
			mOInventory.ApplyCarriedLight();

			for (int liRune = 0; liRune < miShelf.Length; liRune++)
				miShelf[liRune] = UWPlayerRecordUw2.ShelfRune(record, liRune);
			miShelfCount = UWPlayerRecordUw2.ShelfCount(record);
		}
		fShowRunes();
		fShowFlasks();

		// The panel is shown only when it has a sprite.
		mOPanel.enabled = mOPanel.sprite != null;
		// Female bodies start five pictures later; for example, Body 2 on a female picks picture
		// 7.
		Sprite lOBody = record != null ? fCachedPicture(UWTexture.TextureTypes.Paperdoll, (UWPlayerRecordUw2.IsFemale(record) ? 5 : 0) + UWPlayerRecordUw2.Body(record)) : null;
		fPlace(mOBody, lOBody, fDisplayLeft(0), fDisplayTop(0));

		fShowInventory();
		fUpdateStatistics();
	}
	UWObject fDisplayItem(int piDisplay)
	{
		if (mOInventory == null || piDisplay < 1)
			return null;
		// Display 20 is answered before the DisplayToSlot bound, so it works whatever the table's
		// length.
		if (piDisplay == 20) return mOInventory.OpenContainer;   // the open container
		if (piDisplay >= UWClassicLayoutUw2.Inventory.DisplayToSlot.Length)
			return null;

		int liSlot = UWClassicLayoutUw2.Inventory.DisplayToSlot[piDisplay];
		// Slots below 11 are equipment, converted from savegame numbering. Higher slots index the
		// open container or the backpack; for example, slot 13 gives index 2.
		if (liSlot < 11)
			return mOInventory.EquipSlots[(int) UWInventoryModel.FromSavegameSlot(liSlot)];

		int liIndex = liSlot - 11;
		// While a container is open, these boxes show its contents instead of the backpack. A
		// backpack index past the end gives an empty box.
		return mOInventory.OpenContainer != null ? mOInventory.GetContainerItem(liIndex) : (liIndex >= mOInventory.Backpack.Length ? null : mOInventory.Backpack[liIndex]);
	}
	void fShowInventory()
	{
		// A visible-sheet rebuild acknowledges any model notification received
		// while the sheet was hidden.
		mbInventoryDirty = false;
		UWPlayerFile record = mOShownPlayer;

		for (int liDisplay = 1; liDisplay < mODisplays.Length; liDisplay++)
		{
			UWObject lOItem = fDisplayItem(liDisplay);

			Sprite lOIcon = null;
			if (lOItem != null && liDisplay < 6)
			{
				// The hand picture is the low five ID bits plus a quality band of 15 pictures;
				// pictures above 14 always use band 3. For example, low bits 5 and Quality 0x25
				// give band 2, so picture 5 + 30 = 35.
				int liPicture = lOItem.ID & 31;
				int liQuality = liPicture > 14 ? 3 : (lOItem.Quality >> 4);
				lOIcon = fCachedPicture(UWPlayerRecordUw2.IsFemale(record) ? UWTexture.TextureTypes.Paperdoll1Hands : UWTexture.TextureTypes.Paperdoll2Hands, liPicture + liQuality * 15);
			}
			else if (lOItem != null)
				lOIcon = fCachedPicture(UWTexture.TextureTypes.Inventory, lOItem.ID);
			fPlace(mODisplays[liDisplay], lOIcon, fDisplayLeft(liDisplay), fDisplayTop(liDisplay));

			if (mOCounts[liDisplay] != null)
			{
				// An empty box counts as 1, so it shows no number.
				int liCount = lOItem != null ? UWStackRules.Count(lOItem) : 1;
				fSetText(mOCounts[liDisplay], UWFonts.FontType.Counter, liCount > 1 ? liCount.ToString() : null, 2, AlignEnum.Left, fDisplayLeft(liDisplay) + 3f);
			}
		}

		UWObject lOOpen = mOInventory != null ? mOInventory.OpenContainer : null;
		Sprite   lOBagBack = null;
		if (lOOpen != null)
			lOBagBack = fCachedPicture(UWTexture.TextureTypes.Inventory, UWObjectIds.OpenPicture((int) lOOpen.ID));
		mOBagBack.enabled = lOOpen != null && mOBagBack.sprite != null;
		fPlace(mOOpenBag, lOBagBack, fDisplayLeft(20), fDisplayTop(20));
		fPlace(mOUpArrow,   lOOpen != null && mOInventory.CanIncreaseContainerScrollOffset ? fCachedPicture(UWTexture.TextureTypes.Buttons, 27) : null, fDisplayLeft(21), fDisplayTop(21));
		fPlace(mODownArrow, lOOpen != null && mOInventory.CanDecreaseContainerScrollOffset ? fCachedPicture(UWTexture.TextureTypes.Buttons, 28) : null, fDisplayLeft(22), fDisplayTop(22));

		// Carry weight is counted in tenths of a stone and shown in stones.
		int liCarried = mOInventory != null && mOData.CommonObjectProperties != null ? mOInventory.GetCarriedTenthStones(mOData.CommonObjectProperties) : 0;
		// Integer division truncates toward zero. A maximum of 350 with 127 carried shows 22, and
		// a 5-tenth overload shows 0, not -1.
		fSetText(mOWeight, UWFonts.FontType.Indicators, record != null ? ((UWPlayerRecordUw2.MaxWeight(record) - liCarried) / 10).ToString() : null, 136, AlignEnum.Centre, 305f);
	}
	/// <summary>
	/// The display region the pointer is over, derived from the captured
	/// <see cref="UWClassicLayoutUw2.Inventory"/> geometry; -1 when none.
	/// </summary>
	static int fInventoryHit(int piX, int piY)
	{
		// Bounds are inclusive, Y grows upward, and the first matching region wins.
		for (int liDisplay = 0; liDisplay < UWClassicLayoutUw2.Inventory.HitLeft.Length; liDisplay++)
		{
			if (UWClassicLayoutUw2.Inventory.HitLeft[liDisplay] <= piX && UWClassicLayoutUw2.Inventory.HitRight[liDisplay] >= piX && UWClassicLayoutUw2.Inventory.HitBottom[liDisplay] <= piY && UWClassicLayoutUw2.Inventory.HitTop[liDisplay] >= piY)
				return liDisplay;
		}
		return -1;
	}
	void fClickInventory(int piX, int piY, bool pbRight)
	{
		fClickDisplay(fInventoryHit(piX, piY), pbRight);
	}
	/// <summary>
	/// The item in an inventory display box.
	/// </summary>
	public UWObject DisplayItem(int piDisplay)
	{
		return fDisplayItem(piDisplay);
	}
	/// <summary>
	/// A click on an inventory display region.
	/// </summary>
	void fClickDisplay(int piHit, bool pbRight)
	{
		int liDisplay = piHit;
		// Only displays 1 to 22 respond; 0 and a miss (-1) do nothing.
		if (mOInventory == null || liDisplay < 1 || liDisplay > 22)
			return;

		UWObject lOItem = fDisplayItem(liDisplay);

		if (liDisplay == 21)
		{
			// Each arrow click scrolls by four items, and only while scrolling that way is
			// possible.
			if (mOInventory.OpenContainer != null && mOInventory.CanIncreaseContainerScrollOffset)
				mOInventory.ScrollContainer(4);
			return;
		}
		if (liDisplay == 22)
		{
			if (mOInventory.OpenContainer != null && mOInventory.CanDecreaseContainerScrollOffset)
				mOInventory.ScrollContainer(-4);
			return;
		}

		// A held item goes into whatever box was clicked, the open container included. That is why
		// this comes before the display-20 close below.
		if (mOInventory.CursorItem != null)
		{
			fPutInto(liDisplay, lOItem);
			return;
		}

		if (liDisplay == 20)
		{
			mOInventory.CloseContainer();
		}
		else if (lOItem == null)
		{
			// An empty weapon hand toggles fight mode, except during a conversation.
			if (UWClassicLayoutUw2.Inventory.DisplayToSlot[liDisplay] == WeaponHandSlot && !UWConversationScreenUw2.IsOpen)
				fChoose(CommandEnum.Fight);
			return;
		}
		else
		{
			// The action is decided when the press is followed through.
			mbInventoryPress       = true;
			// The pointer position is kept so a later move can be measured against the drag
			// distance.
			miInventoryPressHit    = liDisplay;
			mbInventoryPressRight  = pbRight;
			mOInventoryPressAt     = UWPointer.Position;
		}
	}
	/// <summary>
	/// Follows a press on a carried item: a press still held that has moved
	/// far enough takes the item; a released press looks at it, toggles the
	/// fight mode for a weapon in the weapon hand, or uses it.
	/// </summary>
	void fFollowInventoryPress()
	{
		if (!mbInventoryPress || mOInventory == null)
		{
			mbInventoryPress = false;
			return;
		}

		// The button is read directly.
		Mouse lOMouse   = Mouse.current;
		// The same button that made the press is read, so a right press is not ended by the left
		// button.
		bool  lbHeld    = lOMouse != null && (mbInventoryPressRight ? UWPointer.Held(lOMouse.rightButton) : UWPointer.Held(lOMouse.leftButton));
		// The item is read again at follow-through, because the box may have changed since the
		// press. If it is now empty, the press is dropped.
		UWObject lOItem = fDisplayItem(miInventoryPressHit);
		// A press still held waits until it has moved far enough to be a drag.
		if (lbHeld && !UWDragDistance.Crossed(mOInventoryPressAt, UWPointer.Position))
			return;
		mbInventoryPress = false;
		if (lOItem == null)
			return;

		if (lbHeld)
			fTakeFrom(miInventoryPressHit, lOItem);
		else if (mbInventoryPressRight ? (Command != CommandEnum.Use || UWConversationScreenUw2.IsOpen) : Command == CommandEnum.Look)
			fLookAtCarried(lOItem);
		else if (UWClassicLayoutUw2.Inventory.DisplayToSlot[miInventoryPressHit] == WeaponHandSlot && UWClickRules.WeaponHandTogglesFight((int) lOItem.ID))   // a weapon in the weapon hand is a toggle
		{
			if (!UWConversationScreenUw2.IsOpen)
				fChoose(CommandEnum.Fight);
		}
		else
			fUseCarried(lOItem);
	}
	/// <summary>
	/// Looks at a carried object.
	/// </summary>
	void fLookAtCarried(UWObject pOItem)
	{
		if (pOItem == null)
			return;
		if (UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null)
			UWTriggerSystem.CheckTrapUw2(pOItem, 5, pOItem.TileX, pOItem.TileY, UWScene.LevelLoader, UWDataImport.UWData.UWTrapRules.Setter.Player, UWVitalsUw2.Current.Vitals.GetSkill(UWPlayerData.Skill.BaneResist));
		if (UWAttackUw2.Current != null) UWAttackUw2.Current.Look.AddItemLookMessages(pOItem);
		UWDataImport.UWData.UWReadRulesUw2.Reading lORead = UWReadRulesUw2.Look(pOItem);
		ShowReading(pOItem, lORead);
	}
	// ── Modern-control verbs ──
	//
	// The UW2 game screen, made drivable for the rebuilt control scheme.
	//
	/// <summary>Use a carried object.</summary>
	/// <returns>Whether the verb could run at all.</returns>
	public bool ModernUse(UWObject pOItem)
	{
		if (pOItem == null || mOInventory == null || UWConversationScreenUw2.IsOpen || UWVitalsUw2.PlayerParalysed || UWVitalsUw2.PlayerAsleepInVoid)
			return false;
		fUseCarried(pOItem);
		return true;
	}
	/// <summary>Look at a carried object.</summary>
	public void ModernLook(UWObject pOItem)
	{
		fLookAtCarried(pOItem);
	}
	/// <summary>Eat what the pointer carries.</summary>
	/// <returns>Whether eating was attempted.</returns>
	public bool ModernEatFromPointer()
	{
		return mOInventory != null && fEatFromPointer();
	}
	/// <summary>Drop what the pointer carries at the pointer
	/// (see <see cref="UWWorldViewUw2.DropHeld(UWInventoryModel, Vector2)"/>).</summary>
	/// <returns>Whether the pointer is empty after the drop.</returns>
	public bool ModernDrop(Vector2 pOPointer)
	{
		if (mOInventory == null || mOInventory.CursorItem == null || UWConversationScreenUw2.IsOpen || UWWorldViewUw2.Current == null)
			return false;
		if (UWAttackUw2.Current != null) UWAttackUw2.Current.TakeDropPress();
		UWWorldViewUw2.Current.DropHeld(mOInventory, pOPointer);
		// True only when the drop really emptied the pointer.
		return mOInventory.CursorItem == null;
	}
	/// <summary>Checks a newly opened container's trap and carried spell.</summary>
	public void ModernContainerOpened(UWObject pOContainer)
	{
		if (pOContainer == null || UWConversationScreenUw2.IsOpen)
			return;
		fCheckCarriedTrap(pOContainer);
		fAfterCarriedCast(UWCarriedSpellRulesUw2.CheckSpell(pOContainer, null, fCastClock, fCastCarriedSpell));
	}
	/// <summary>Draw weapon/magic — the weapon-hand toggle.</summary>
	public void ModernToggleFight()
	{
		if (!UWConversationScreenUw2.IsOpen)
			fChoose(CommandEnum.Fight);
	}
	/// <summary>Marks this frame as one where the pointer shows the held thing alone.</summary>
	public void ModernThingIsPointer(bool pbThingAlone)
	{
		// Frame counts are never negative, so -10 never matches the current frame.
		miThingIsPointerFrame = pbThingAlone ? Time.frameCount : -10;
	}
	Texture2D fClearPointer()
	{
		if (mOClearPointer == null)
		{
			mOClearPointer       = new Texture2D(ClearPointerSize, ClearPointerSize, TextureFormat.RGBA32, false);
			mOClearPointer.name  = "UW2 clear pointer";
			// A fresh Color32 array is all zeros, so every pixel is fully transparent. The texture
			// is built once and kept.
			mOClearPointer.SetPixels32(new Color32[ClearPointerSize * ClearPointerSize]);
			mOClearPointer.Apply(updateMipmaps: false, makeNoLongerReadable: false);
		}
		return mOClearPointer;
	}
	void fUseCarried(UWObject pOItem)
	{
		if (pOItem.ID == 0x8F)   // rune bag
		{
			// In the classic scheme, the panel slides only when it is not already turning and not
			// already on the rune bag.
			if (!IsClassicScheme)
				UWModernBags.OpenRunes(pOItem);
			else if (!mOSlide.IsTurning && mOSlide.Side != UWPanelTurn.SideEnum.Runes)
				fStartSlide(UWPanelTurn.SideEnum.Runes);
		}
		else if (pOItem.GetCategory() == UWObject.ObjectCategoryEnum.Containers)
		{
			// The container is opened first, then its trap and its carried spell are checked.
			mOInventory.TryOpenContainer(pOItem);
			fCheckCarriedTrap(pOItem);
			fAfterCarriedCast(UWCarriedSpellRulesUw2.CheckSpell(pOItem, null, fCastClock, fCastCarriedSpell));
		}
		else if (pOItem.ID == 314)    // the map
		{
			// The map message is said before the map opens.
			Say(UWText.Block(mOData, 1, 0x8F, string.Empty));
			fOpenMap();
		}
		else if (pOItem.ID == 313)   // a map scrap
		{
			fUseMapScrap(pOItem);
		}
		else if (UWFoodUw2.IsEatenOnUse((int) pOItem.ID))
		{
			fEatCarried(pOItem);   // eaten in the hand
		}
		else if (pOItem.ID == 289 && UWSleepUw2.Current != null)   // the bedroll
		{
			UWSleepUw2.Current.InBedroll();
		}
		else if (UWObjectMechanics.IsAnyLight((int) pOItem.ID))
		{
			UWDataImport.UWData.UWItemUse.ToggleLight(pOItem, mOData, mOInventory, piString => Say(UWText.Block(mOData, 1, piString, string.Empty)), () => UWAudioService.PlayEffect(32, 0));
		}
		else if (UWLockUseUw2.IsKeyOrLockpick(pOItem))
		{
			UWLockUseUw2.Begin(pOItem, mOData, mOInventory);
		}
		else if (UWCarriedSpellRulesUw2.IsWand((int) pOItem.ID))   // a ready wand casts in the hand
		{
			fUseWand(pOItem);
		}
		else if (UWToolUseUw2.Handles(pOItem.ID))
		{
			UWToolUseUw2.Use(pOItem, mOData, mOInventory, gameObject);
			fCheckCarriedTrap(pOItem);
		}
		else if (!UWCarriedSpellRulesUw2.IsBrokenWand((int) pOItem.ID))             // a broken wand does nothing
		{
			if (UWReadRulesUw2.IsReadable((int) pOItem.ID))
			{
				fReadCarried(pOItem);
				// Reading returns early, so the trap and spell checks below are skipped;
				// fReadCarried runs its own checks for a spell.
				return;
			}
			if (pOItem.ID == 0xAF)                             // the watch
				Say(UWText.Block(mOData, 1, 0x28, string.Empty) + UWReadRulesUw2.WatchTime(UWPlayerRecordUw2.GameClock(UWGameSession.Current.PlayerFileUw2)) + UWText.Block(mOData, 1, 0x61, string.Empty));
			else if (pOItem.ID == 0xA1)                        // the crystal
				Say(UWText.Block(mOData, 1, 0x161, string.Empty) + UWReadRulesUw2.CrystalSignature(pOItem.Quality));
			fCheckCarriedTrap(pOItem);
			fAfterCarriedCast(UWCarriedSpellRulesUw2.CheckSpell(pOItem, null, fCastClock, fCastCarriedSpell));
		}
	}
	void fReadCarried(UWObject pOBook)
	{
		UWReadRulesUw2.Reading lORead = UWReadRulesUw2.Use(pOBook, true);
		if (lORead.Kind == UWReadRulesUw2.ReadEnum.Spell)
		{
			fCheckCarriedTrap(pOBook);
			UWCarriedSpellRulesUw2.CastEnum lCast = UWCarriedSpellRulesUw2.CheckSpell(pOBook, null, fCastClock, fCastCarriedSpell);
			fAfterCarriedCast(lCast);
			// The book is used up only when its spell actually cast.
			if (lCast == UWCarriedSpellRulesUw2.CastEnum.Cast)
				UWToolUseUw2.UseUp(pOBook, mOInventory);
		}
		else
			ShowReading(pOBook, lORead);
	}
	/// <summary>
	/// Shows a reading: a cutscene, a book with its header line, or a text.
	/// </summary>
	public void ShowReading(UWObject pOBook, UWReadRulesUw2.Reading pORead)
	{
		switch (pORead.Kind)
		{
			case UWReadRulesUw2.ReadEnum.Cutscene:
				if (UWScene.IntroPlayer != null) UWScene.IntroPlayer.PlayCutscene(pORead.Cutscene);
				break;
			case UWReadRulesUw2.ReadEnum.HeaderAndText:
				Say(UWItemMessages.ReadHeader(mOData, (int) pOBook.ID));
				if (pORead.SetsQuest && UWGameSession.Current != null)
					UWDataImport.UWData.UWPlayerRecordUw2.SetQuest(UWGameSession.Current.PlayerFileUw2, 106, 1);
				// The book text is fetched one past Text; for example, Text 3 reads book text 4.
				SayPaged(mOData.GetBookText(pORead.Text + 1));
				break;
			case UWReadRulesUw2.ReadEnum.TextAlone:
				SayPaged(mOData.GetBookText(pORead.Text + 1));
				break;
		}
	}
	/// <summary>
	/// Looks at an item in a trade window: its description, any special
	/// line, and its reading.
	/// </summary>
	public static void LookInTrade(UWObject pOItem, int piDetail)
	{
		// Static entry, so it needs a live screen and a look handler; otherwise nothing is said.
		if (Current == null || pOItem == null || UWAttackUw2.Current == null || UWAttackUw2.Current.Look == null) return;
		Say(UWAttackUw2.Current.Look.DescribeInventoryItem(pOItem, piDetail));
		string lsSpecial = UWItemDescriptions.SpecialLookLine(pOItem, Current.mOData);
		if (lsSpecial != null)
			Say(lsSpecial);
		Current.ShowReading(pOItem, UWReadRulesUw2.Look(pOItem));
	}
	/// <summary>Uses a wand: casts its stored spell, and says so when the
	/// wand breaks.</summary>
	void fUseWand(UWObject pOWand)
	{
		UWVitalsUw2 lOWandVitals = UWVitalsUw2.Current;
		if (lOWandVitals == null || lOWandVitals.Vitals == null) return;
		fCheckCarriedTrap(pOWand);
		UWCarriedSpellRulesUw2.CastEnum lCast;
		bool lbBroke;
		lCast = UWCarriedSpellRulesUw2.UseWand(pOWand, null, fCastClock, fCastCarriedSpell, out lbBroke);
		fAfterCarriedCast(lCast);
		// A broken wand changes its picture, and the sheet is told so it redraws.
		if (lbBroke)
		{
			Say(UWText.Block(mOData, 1, 0x8C, string.Empty));
			UWObjectAppearance.Apply(pOWand, mOData.Textures);
			mOInventory.NotifyChanged();
		}
	}
	/// <summary>The spell wait clock.</summary>
	static int fCastClock { get { return (int) UWThingSpellWait.Clock; } }
	/// <summary>
	/// Checks the trap on a carried thing the player handles.
	/// </summary>
	void fCheckCarriedTrap(UWObject pOThing)
	{
		if (UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null)
			UWTriggerSystem.CheckTrapUw2(pOThing, 4, pOThing.TileX, pOThing.TileY, UWScene.LevelLoader, UWTrapRules.Setter.Player, UWVitalsUw2.Current.Vitals.GetSkill(UWPlayerData.Skill.BaneResist));
	}
	/// <summary>
	/// A spell effect on the player, cast through the host seam
	/// (<see cref="UWDataImport.UWData.IUWSpellHost"/>).
	/// </summary>
	public bool CastOnPlayer(int piMajor, int piEffect)
	{
		return fCastCarriedSpell(piMajor, piEffect);
	}
	bool fCastCarriedSpell(int piMajor, int piEffect)
	{
		UWVitalsUw2 lOVitals = UWVitalsUw2.Current;
		UWWorld lOWorld = UWWorld.Of(UWScene.LevelLoader);
		// Without vitals, a world or the sleep handler, nothing casts and false is returned.
		if (lOVitals == null || lOVitals.Vitals == null || lOWorld == null || UWSleepUw2.Current == null)
			return false;
		UWSpellHostUw2 lOHost = new UWSpellHostUw2(lOVitals, UWScene.LevelLoader, UWSleepUw2.Current.ScrollPresentation(lOWorld));
		// A negative class casts from the object; else by class.
		return piMajor < 0
			? UWDataImport.UWData.UWSpellCasting.CastFromObject(piEffect, false, lOHost)
			: UWDataImport.UWData.UWSpellCasting.CastByClass(piMajor, piEffect, lOHost);
	}
	/// <summary>
	/// After a carried spell casts: the sound and message for a cast by
	/// pointer; for a successful cast, the record is written and the runes
	/// are shown again.
	/// </summary>
	void fAfterCarriedCast(UWCarriedSpellRulesUw2.CastEnum peCast)
	{
		if (peCast == UWCarriedSpellRulesUw2.CastEnum.NotReady)
		{
			UWAudioService.PlayEffect(21, 0);
			Say(UWText.Block(mOData, 1, 0xC, string.Empty));
		}
		else if (peCast == UWCarriedSpellRulesUw2.CastEnum.Cast && UWVitalsUw2.Current != null)
		{
			UWVitalsUw2.Current.WriteToRecord();
			fShowRunes();
		}
	}
	/// <summary>The carried light, passed on to the scene lighting.</summary>
	static void fSetCarriedLight(int piObjectId)
	{
		if (UWScene.Lighting != null)
			UWScene.Lighting.SetCarriedLight(piObjectId);
	}
	/// <summary>
	/// Eat a carried food and return the outcome; what is left over is the
	/// caller's (stack or pointer).
	/// </summary>
	UWFoodUw2.OutcomeEnum fEat(UWObject pOFood)
	{
		UWVitalsUw2 lOVitals = UWVitalsUw2.Current;
		if (lOVitals == null || lOVitals.Vitals == null)
			return UWFoodUw2.OutcomeEnum.Unknown;
		UWFoodUw2.OutcomeEnum lOutcome = UWFoodUw2.Eat(pOFood, mOData, lOVitals.Vitals, Say, fPassOut, pSound => UWAudioService.PlayEffect(pSound, 0));
		// The record is written for every outcome once vitals exist, not only when the food is
		// eaten.
		lOVitals.WriteToRecord();   // the record is the store; push it out
		if (lOutcome == UWFoodUw2.OutcomeEnum.Eaten)
		{
			if (pOFood.ID == 276 && UWDataImport.UWData.UWGameSession.Current != null)   // the dream plant
				UWDataImport.UWData.UWVoidRulesUw2.EatDreamPlant(UWDataImport.UWData.UWGameSession.Current.PlayerFileUw2, UWRandom.Next(0x8000));
			// The wait is cleared on both sides of the spell check, so the check starts with no
			// spell wait set and eating leaves none behind.
			UWCarriedSpellRulesUw2.ClearWait();
			fAfterCarriedCast(UWCarriedSpellRulesUw2.CheckSpell(pOFood, null, fCastClock, fCastCarriedSpell));
			UWCarriedSpellRulesUw2.ClearWait();
			fCheckCarriedTrap(pOFood);
		}
		return lOutcome;
	}
	/// <summary>Pass out from eating (<see cref="UWSleepUw2.PassOut"/>).</summary>
	static void fPassOut()
	{
		if (UWSleepUw2.Current != null)
			UWSleepUw2.Current.PassOut();
	}
	/// <summary>Eat from the hand: a single with a leftover becomes the
	/// leftover; otherwise one is taken from the stack or the item removed,
	/// and any leftover goes on an empty pointer.</summary>
	void fEatCarried(UWObject pOFood)
	{
		// The leftover is looked up before eating, while the item still has its eaten ID.
		int liLeftover = UWFoodUw2.LeftoverOf((int) pOFood.ID);   // 0 = entirely consumed

		if (fEat(pOFood) != UWFoodUw2.OutcomeEnum.Eaten)
			return;

		// A single item with a leftover becomes that leftover in place, keeping its box.
		if (liLeftover > 0 && !UWStackRules.IsStack(pOFood))
		{
			pOFood.ID = (ushort) liLeftover;
			UWObjectAppearance.Apply(pOFood, mOData.Textures);
			mOInventory.NotifyChanged();
			return;
		}
		else if (UWStackRules.TryTakeOne(pOFood))
			mOInventory.NotifyChanged();                 // one fewer in the hand, item kept
		else
			mOInventory.RemoveItem(pOFood);              // the hand is empty now
		// A leftover is made only onto an empty pointer. If the pointer already holds something,
		// the leftover is not created.
		if (liLeftover > 0 && mOInventory.CursorItem == null)
			fPutOnPointer(liLeftover);
	}
	/// <summary>Put a newly made item on the pointer.</summary>
	void fPutOnPointer(int piId)
	{
		UWObject lOItem = UWObjectFactory.Create(piId, mOData);
		UWObjectAppearance.Apply(lOItem, mOData.Textures);
		mOInventory.PickUpToCursor(lOItem);
	}
	/// <summary>
	/// Eat from the pointer: if the held object eats from there (<see cref="UWFoodUw2.IsEatenFromHead"/> /
	/// <see cref="UWFoodUw2.LeftoverOf"/>), spend it and put any leftover
	/// back on the pointer. False for a non-edible.
	/// </summary>
	bool fEatFromPointer()
	{
		UWObject lOHeld = mOInventory.CursorItem;
		// Stacks are refused here, so only a single held item is spent by ReleaseCursorItem.
		if (lOHeld == null || !UWFoodUw2.IsEatenFromHead((int) lOHeld.ID) || UWStackRules.IsStack(lOHeld))
			return false;

		int liLeftover = UWFoodUw2.LeftoverOf((int) lOHeld.ID);
		UWFoodUw2.OutcomeEnum lOutcome = fEat(lOHeld);
		if (lOutcome == UWFoodUw2.OutcomeEnum.Eaten)
		{
			mOInventory.ReleaseCursorItem();             // the held item is spent
			if (liLeftover > 0)
				fPutOnPointer(liLeftover);              // the leftover, back in hand
		}
		// True for Eaten and for any other known outcome; false only without vitals.
		return lOutcome != UWFoodUw2.OutcomeEnum.Unknown;
	}
	/// <summary>Passes whether a sheet that holds the cursor is open —
	/// Options, a conversation or the map — on to the shared control scheme.</summary>
	void fFollowModal()
	{
		bool lbModal = mbOptionsOpen || UWConversationScreenUw2.IsOpen || UWMapScreenUw2.IsOpen;
		// Nothing is recorded while the shared scheme is missing, so the change is passed on at a
		// later call.
		if (lbModal == mbModal || UWControlScheme.Shared == null)
			return;
		mbModal = lbModal;
		// The flag is set for any sheet holding the cursor, not only conversations.
		UWControlScheme.Shared.IsConversationOpen = lbModal;
	}
}
