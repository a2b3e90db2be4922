using UWDataImport;
using UWDataImport.UWData;

/// <summary>Sleeping for the first game: runs the shared sleep rules against the current world and,
/// after passing out, shows a short black night.</summary>
public static class UWSleep
{
    /// <summary>The Bedroll's object id.</summary>
    public const int BedrollObjectId = 289;

    /// <summary>How long the screen stays black after passing out.</summary>
    private const float PassOutBlackSeconds = 0.6f;

    /// <summary>Sleeps the player where they stand or lie and returns the sleep rules' result.</summary>
    public static bool Sleep(DataImport pOData, UWCharacter pOCharacter, Interaction pOInteraction,
                             UWLevelLoader pOLevelLoader, bool pbPassedOut = false, bool pbBedroll = false)
    {
        // Missing any one of these means no sleep at all, and the call reports not rested.
        if (pOData == null || pOCharacter == null || pOInteraction == null || pOLevelLoader == null)
        {
            return false;
        }
        UWWorld woWorld = UWWorld.Of(pOLevelLoader);
        IUWWorld oWorld = UWScopedWorld.With(woWorld, UWPresentation.For(woWorld, pOInteraction));
        // The bed flag is always false here, so only the bedroll flag varies between nights.
        bool sbRested = UWSleepRules.Sleep(pOCharacter.Vitals, UWWorldLevels.NumberOr(woWorld, 1), oWorld,
                                           pbPassedOut, pbBedroll, false);
        // The black night follows only a rested pass-out that the sleeper survived.
        if (sbRested && pbPassedOut && pOCharacter.Vitals.CurrentHP > 0)
        {
            oWorld.Presentation.ShowNightBlack(PassOutBlackSeconds);
        }
        return sbRested;
    }
}
