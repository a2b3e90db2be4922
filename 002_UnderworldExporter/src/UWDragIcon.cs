using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The held item's icon, drawn where the pointer is between a drag's begin and
/// its release, on its own canvas above the game's interface.
/// </summary>
public sealed class UWDragIcon
{
	private const float DragIconSize = 14f;

	public UWDragIcon(UWGameUI pOGameUi)
	{
		mOGameUi = pOGameUi;
		mOCanvas = UWUiKit.CreateClassicCanvas(null, "Item Drag Canvas", UWUiSorting.ItemDrag).gameObject;
		mOIcon = UWUiKit.CreateImage(mOCanvas.transform, "DragIcon", UWUiKit.Centre, UWUiKit.Centre, Color.white);
		mOIcon.rectTransform.sizeDelta = new Vector2(DragIconSize, DragIconSize);

		// Hidden until Hold or Change shows an item.
		mOIcon.enabled = false;
	}

	public void Destroy()
	{
		// The icon is a child of the canvas and goes with it.
		if (mOCanvas != null) { Object.Destroy(mOCanvas); }
	}

	/// <summary>A press on an item: the icon goes up and follows the pointer.
	/// The system pointer is hidden from here until the release: the drag icon
	/// is the cursor while the item is held.</summary>
	public void Hold(UWDataImport.UWData.UWObject pOItem)
	{
		fShow(pOItem);
		UWPointer.IsShown = false;
	}

	/// <summary>A new press replaces the held item before the old one is released
	/// (a quick change between presses).</summary>
	public void Change(UWDataImport.UWData.UWObject pOItem)
	{
		// Pointer visibility is left as Hold set it.
		fShow(pOItem);
	}

	public void Release()
	{
		mOIcon.enabled = false;
		UWPointer.IsShown = true;
	}

	public void MoveTo(Vector2 pOPosition)
	{
		mOIcon.rectTransform.position = pOPosition;
	}

	/// <summary>Hides the system pointer when it is shown and hiding is allowed;
	/// it is never shown again from here.</summary>
	public void KeepSystemPointerHidden(bool pbMayHide)
	{
		if (UWPointer.IsShown && pbMayHide) { UWPointer.IsShown = false; }
	}

    public void Follow()
    {
		// Without a mouse, the icon stays where it was last placed.
		if (mOIcon == null || !mOIcon.enabled || !UWPointer.HasMouse) { return; }

        mOIcon.rectTransform.position = PointerPosition(mOGameUi);
    }

	/// <summary>
	/// Where <see cref="Follow"/> places the icon: under the pointer.
	/// </summary>
	public static Vector2 PointerPosition(UWGameUI pOGameUi)
	{
		return UWPointer.Position;
	}

	private void fShow(UWDataImport.UWData.UWObject pOItem)
	{
		UWDataImport.UWData.UWTexture lOTexture = pOItem?.Icon ?? pOItem?.Texture;
		if (lOTexture == null)
		{
			// With no item, or no icon and no texture, the icon is hidden. Hold still hides the
			// system pointer afterwards.
			mOIcon.enabled = false;
			return;
		}

		UWIconPalette.Apply(mOIcon);

		mOIcon.sprite = UWIconCache.Sprite(lOTexture, FilterMode.Point);

		if (UWPointer.HasMouse)
		{
			mOIcon.rectTransform.position = PointerPosition(mOGameUi);
		}

		mOIcon.enabled = true;
		// The width is stretched by the same HorizontalPixelFactor that the drag test divides
		// horizontal travel by.
		mOIcon.rectTransform.localScale = new Vector3(UWClassicScreen.HorizontalPixelFactor, 1f, 1f);
	}

	private readonly UWGameUI mOGameUi;
	private readonly GameObject mOCanvas;
	private readonly Image mOIcon;
}
