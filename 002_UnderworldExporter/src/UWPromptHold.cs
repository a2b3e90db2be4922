using UnityEngine;

/// <summary>
/// Holds the game clock and the world's input (UW2's prompts hold both) under one name while a
/// prompt is open, and lets go of them once the prompt has closed and the frame it closed on is
/// over, so the press that answered it cannot reach the game in that frame.
/// </summary>
public sealed class UWPromptHold
{
    private readonly string msName;
    private bool mbHeld;

    public UWPromptHold(string psName)
    {
        msName = psName;
    }

    /// <summary>Whether the clock is held now.</summary>
    public bool IsHeld
    {
        get { return mbHeld; }
    }

    /// <summary>Holds the clock and the input; a second Begin while held holds nothing more.</summary>
    public void Begin()
    {
        if (mbHeld) return;
        mbHeld = true;
        UWGameClock.Hold(msName);
        UWControlScheme.Shared?.HoldInput(msName);
    }

    /// <summary>Called every frame: lets go once the prompt is shut and its last frame is past.</summary>
    public void ReleaseAfter(bool pbOpen, int piEndedFrame)
    {
        if (!mbHeld || pbOpen || Time.frameCount <= piEndedFrame) return;
        mbHeld = false;
        UWGameClock.Release(msName);
        UWControlScheme.Shared?.ReleaseInput(msName);
    }
}
