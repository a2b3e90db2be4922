/// <summary>
/// The shrine mantra dispatch, for the shrine object. The change to the character's 
/// vitals and the feedback messages come from the shrine rules of the data import.
/// </summary>
public static class UWShrine
{
    
    // -------------------------------------------- statics

    /// <summary>The shrine prompt.</summary>
    public static string Prompt
	{
		get { return UWDataImport.UWData.UWShrineRules.Prompt; }
    }

    public const int ShrineObjectId = 343;

    /// <summary>
    /// Applies the chanted mantra to the character's vitals through the shrine rules, 
    /// reporting through the interaction's messages. Does nothing when an argument is missing.
    /// </summary>
    public static void Chant(string psMantra, UWCharacter pOCharacter, Interaction pOInteraction, UWDataImport.DataImport pOData)
	{
		// Only these three arguments are checked. psMantra is passed on as it is, including null.
		if (pOCharacter == null || pOInteraction == null || pOData == null)
		{
			return;
		}
		// General messages and ordinary messages go to separate methods on the interaction.
		UWDataImport.UWData.UWShrineRules.Chant(psMantra, pOCharacter.Vitals, pOData, pOInteraction.AddGeneralMessage, pOInteraction.AddMessage, UWScene.World);
	}
}
