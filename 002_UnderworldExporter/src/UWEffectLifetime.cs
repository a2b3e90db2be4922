using UnityEngine;

/// <summary>
/// Ends an effect's world edit when its game object is destroyed, so a use that
/// replaces the effect's whole game object ends the edit with it.
/// </summary>
public class UWEffectLifetime : MonoBehaviour
{
	private UWDataImport.UWData.UWWorldEdit mOEdit;
	private int miToken;

	/// <summary>Holds the edit, identified by the token its publish returned.</summary>
	public void Hold(UWDataImport.UWData.UWWorldEdit pOEdit, int piToken)
	{
		// A second Hold replaces the first, and only the last edit is released on destroy.
		mOEdit = pOEdit;
		miToken = piToken;
	}

	private void OnDestroy()
	{
		if (mOEdit != null) { mOEdit.ReleaseEffectSlot(miToken); }
		// Cleared so the object holds no edit after its release.
		mOEdit = null;
	}
}
