/*
 * Times out an object's animation. Once the seconds given to Initialise have passed, Update
 * disables itself and then does one of two things: it stops the billboard and drops the object
 * from the current level's animation list, or, when the goes flag is set, it hands removal to
 * UWDebris.
 */
using UnityEngine;
using UWDataImport.UWData;

public class UWAnimationExpiry : MonoBehaviour
{
    private UWLevelLoader mOLevelLoader;
    private UWObject      mOObject;
    private float         mfEndAt;
    private bool          mbGoes;

    public void Initialise(UWLevelLoader pOLevelLoader, UWObject pOObject, float pfSeconds, bool pbGoes)
    {
        mOLevelLoader = pOLevelLoader;
        mOObject      = pOObject;
        mfEndAt       = Time.time + pfSeconds;
        mbGoes        = pbGoes;
    }

    void Update()
    {
        if (Time.time < mfEndAt) return;
        // Disabling the component first means the expiry runs only once.
        enabled = false;
        if (!mbGoes)
        {
            UWAnimatedBillboard oBillboard = GetComponent<UWAnimatedBillboard>();
            if (oBillboard != null) oBillboard.enabled = false;
            if (mOLevelLoader != null && mOLevelLoader.CurrentLevel != null)
                mOLevelLoader.CurrentLevel.Animations.Remove(mOObject);
            return;
        }
        UWDebris.Remove(mOLevelLoader, GetComponent<UWEntityInfo>(), mOObject);
    }
}
