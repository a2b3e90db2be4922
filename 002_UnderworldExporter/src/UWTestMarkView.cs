using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Test marking beacons: a badge at each tile named in the user's test-focus.json
/// (<see cref="UWTestMarks"/> parses the file). A mark on the current level is drawn over its
/// tile; when it is off screen the badge clings to the viewport edge toward it. The badge is
/// the mark's number and, when it has one, its label.
/// </summary>
public sealed class UWTestMarkView
{
    /// <summary>
    /// The file is checked at most once per second of unscaled time, so polling keeps its pace
    /// while game time is paused or slowed.
    /// </summary>
    const float kfPollSeconds = 1f;
    const float kfBadgeHeight = 22f;
    const float kfBadgePad = 6f;
    const int kiNumberSize = 16;
    const int kiLabelSize = 11;
    const float kfPinHeight = 40f;
    /// Off-screen beacons sit this far inside the edge they cling to.
    const float kfEdgeInset = 24f;

    static readonly Color kOBadgeGround = new Color(0.05f, 0.05f, 0.06f, 0.85f);
    /// The pin and the badge outline.
    static readonly Color kOPinColour = new Color(1f, 0.78f, 0.25f, kfBadgeAlpha);
    /// <summary>
    /// This must stay a const: kOPinColour above reads it, and a const has its value at compile
    /// time whatever the declaration order.
    /// </summary>
    const float kfBadgeAlpha = 0.9f;

    readonly UWKitRows mOKit;
    float mfNextPoll;
    bool mbFileSeen;
    DateTime mOFileTime = DateTime.MinValue;

    /// <summary>
    /// Why the file could not be read, or null when it read (or is absent).
    /// </summary>
    static public string Problem { get; private set; }

    public UWTestMarkView(Transform pOOwner)
    {
        mOKit = new UWKitRows(pOOwner, 899) { FixedPalette = UWGuiTheme.Plain };
    }

    public void Dispose()
    {
        mOKit.Dispose();
    }

    /// <summary>
    /// Look at test-focus.json at most once a second and re-read it when it has changed. With the
    /// file missing the marks are cleared.
    /// </summary>
    public void Poll()
    {
        // Unscaled time keeps the poll running while the game clock is stopped.
        if (Time.unscaledTime < mfNextPoll)
        {
            return;
        }
        // The next poll is scheduled before anything can fail, so a failing folder lookup or read
        // is retried one second later, not every frame.
        mfNextPoll = Time.unscaledTime + kfPollSeconds;
        string lPath;
        try
        {
            lPath = UWUserFolder.Combine("test-focus.json");
        }
        catch (Exception)
        {
            return;
        }
        if (!File.Exists(lPath))
        {
            // Marks and the problem are cleared only once, when a file that was seen goes away;
            // later polls with no file do nothing.
            if (mbFileSeen)
            {
                mbFileSeen = false;
                mOFileTime = DateTime.MinValue;
                UWTestMarks.Current = null;
                Problem = null;
            }
            return;
        }
        DateTime lOTime = File.GetLastWriteTimeUtc(lPath);
        // Any change of write time, even to an older one, counts as a new file.
        if (mbFileSeen && lOTime == mOFileTime)
        {
            return;
        }
        // The write time is recorded before parsing, so a file that fails to parse is not read
        // again until it is saved again.
        mbFileSeen = true;
        mOFileTime = lOTime;
        try
        {
            UWTestMarks lOMarks = UWTestMarks.Parse(File.ReadAllText(lPath), out string lzProblem);
            // A failed parse leaves the previous marks in place, so the last good badges stay up
            // while Problem reports the failure.
            if (lOMarks != null)
            {
                UWTestMarks.Current = lOMarks;
            }
            Problem = lzProblem;
        }
        catch (Exception e)
        {
            Problem = e.Message;
        }
        // One line per (re)read, so a session's log names the marking that was running.
        Debug.Log("[TestMarks] test-focus.json" + (Problem != null
            ? " could not be read: " + Problem
            : " read: test " + UWTestMarks.Current.Test
                + ", " + UWTestMarks.Current.Marks.Count + " marks"));
    }

    /// <summary>
    /// Carry the test file and the marked traps into the snapshot for the test HUD.
    /// </summary>
    static public void Fill(UWDebugSnapshot pOSnapshot, UWLevelLoader pOLoader)
    {
        UWTestMarks lOMarks = UWTestMarks.Current;
        // With neither marks nor a problem, the snapshot is left untouched.
        if (lOMarks == null && Problem == null)
        {
            return;
        }
        // Example: test "T3" with title "Doors" gives "T3: Doors"; with only a problem known, "?".
        pOSnapshot.Test = lOMarks != null
            ? lOMarks.Test + (string.IsNullOrEmpty(lOMarks.Title) ? string.Empty : ": " + lOMarks.Title)
            : "?";
        pOSnapshot.TestProblem = Problem;
        // Marked traps are copied even when no marks could be read.
        foreach (UWTrapLog.Entry lOEntry in UWTrapLog.MarkedEntries)
        {
            pOSnapshot.MarkedTraps.Add(lOEntry);
        }
        if (lOMarks == null)
        {
            return;
        }
        // Which game world this is.
        bool lbWorld2 = UWGameRun.IsSecondGameWorld;
        // The level index plus one is compared with the marks' levels; 0 is used when there is no
        // loader.
        int liLevel = pOLoader != null ? pOLoader.CurrentLevelIndex + 1 : 0;
        UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
        UWTile lOHere = pOSnapshot.HasPlace && lOLevel != null
            ? lOLevel.GetTile(pOSnapshot.TileX, pOSnapshot.TileZ)
            : null;
        foreach (UWTestMarks.Mark lOMark in lOMarks.Marks)
        {
            bool lbHere = lOMark.IsOn(lbWorld2, liLevel);
            string lzDirection;
            if (!lbHere)
            {
                lzDirection = "on level " + lOMark.Level
                    + (lOMark.Game != null ? " of " + lOMark.Game.ToUpperInvariant() : string.Empty);
            }
            else if (!pOSnapshot.HasPlace)
            {
                lzDirection = "on this level";
            }
            else
            {
                // The mark's Y is the tile's Z, as for the snapshot's own tile.
                UWTile lOMarked = lOLevel != null ? lOLevel.GetTile(lOMark.X, lOMark.Y) : null;
                int liLift = lOHere != null && lOMarked != null
                    ? (lOMarked.FloorHeight - lOHere.FloorHeight) >> 4
                    : 0;
                lzDirection = UWTestMarks.Direction(pOSnapshot.TileX, pOSnapshot.TileZ,
                    lOMark.X, lOMark.Y, liLift);
            }
            pOSnapshot.TestMarks.Add(new UWDebugTestMark
            {
                Number = lOMark.Number,
                Label = lOMark.Label,
                Expect = lOMark.Expect,
                Where = lzDirection,
                IsHere = lbHere
            });
        }
    }

    static UWKitRows.HelpLook fLook(int piSize, Color pOColour, bool pbBold)
    {
        return new UWKitRows.HelpLook
        {
            Size = piSize,
            Colour = pOColour,
            Anchor = TextAnchor.MiddleCenter,
            Bold = pbBold
        };
    }

    /// <summary>
    /// Draw the marks of the current level: over the marked tile when it is on screen, at the
    /// nearest viewport edge otherwise.
    /// </summary>
    public void Draw(bool pbShown, Camera pOCamera, UWLevelLoader pOLoader)
    {
        UWTestMarks lOMarks = UWTestMarks.Current;
        UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
        bool lbAny = pbShown && pOCamera != null && lOMarks != null && lOLevel != null
            && lOMarks.Marks.Count > 0;
        // Begin runs before the early return, so the kit is told on every call whether anything
        // shows.
        mOKit.Begin(lbAny, false, false, false);
        if (!lbAny)
        {
            return;
        }
        // Which game world this is.
        bool lbWorld2 = UWGameRun.IsSecondGameWorld;
        int liLevel = pOLoader.CurrentLevelIndex + 1;
        float lfScale = UWGuiTheme.Scale;
        float lfWidth = mOKit.Width;
        // Kit units are screen pixels over the theme scale: 1080 pixels at scale 1.5 give 720.
        float lfHeight = Screen.height / lfScale;
        foreach (UWTestMarks.Mark lOMark in lOMarks.Marks)
        {
            if (!lOMark.IsOn(lbWorld2, liLevel))
            {
                continue;
            }
            // The marked tile's centre, at its floor height.
            UWTile lOTile = lOLevel.GetTile(lOMark.X, lOMark.Y);
            if (lOTile == null)
            {
                continue;
            }
            float lfFloor = UWUnits.ZPosToWorld(lOTile.FloorHeight >> 1);
            Vector3 lOFoot = new Vector3(UWUnits.TileCentreToWorldAxis(lOMark.X), lfFloor,
                UWUnits.TileCentreToWorldAxis(lOMark.Y));
            Vector3 lOTop = lOFoot + Vector3.up * kfPinHeight;
            fDrawMark(lOMark, pOCamera, lOFoot, lOTop, lfScale, lfWidth, lfHeight);
        }
        mOKit.End();
    }

    /// <summary>
    /// One beacon: a pin from the tile's floor up to the badge when it shows, or a badge at the
    /// nearest viewport edge when it stands off screen.
    /// </summary>
    void fDrawMark(UWTestMarks.Mark pOMark, Camera pOCamera, Vector3 pOFoot, Vector3 pOTop,
        float pfScale, float pfWidth, float pfHeight)
    {
        // Project the floor point and the pin tip; both must lie in front of the camera.
        Vector3 lOFootScreen = pOCamera.WorldToScreenPoint(pOFoot);
        Vector3 lOTopScreen = pOCamera.WorldToScreenPoint(pOTop);
        // A projected z of zero or less means the point is behind the camera, where x and y are
        // mirrored.
        bool lbShow = lOFootScreen.z > 0f && lOTopScreen.z > 0f;
        // Screen y counts up from the bottom and kit y down from the top: screen y 150 at scale
        // 1.5 with a kit height of 720 gives 620.
        Vector2 lOShowPoint = new Vector2(lOFootScreen.x / pfScale, pfHeight - lOFootScreen.y / pfScale);
        Vector2 lOTopPoint = new Vector2(lOTopScreen.x / pfScale, pfHeight - lOTopScreen.y / pfScale);
        string lzNumber = pOMark.Number.ToString(CultureInfo.InvariantCulture);
        UWKitRows.HelpLook lONumeral = fLook(kiNumberSize, UWGuiTheme.Plain.Accent, true);
        UWKitRows.HelpLook lOWordStyle = fLook(kiLabelSize, UWGuiTheme.Plain.Text, false);
        // At least as wide as tall, so a one-digit number gets a square badge.
        float lfBadgeWidth = Mathf.Max(kfBadgeHeight, mOKit.HelpTextWidth(lzNumber, lONumeral) + 2f * kfBadgePad);
        float lfLabelWidth = string.IsNullOrEmpty(pOMark.Label)
            ? 0f
            : mOKit.HelpTextWidth(pOMark.Label, lOWordStyle) + 2f * kfBadgePad;
        // Kit coordinates: the camera's viewport rectangle in the overlay's flipped system.
        Rect lORect = pOCamera.pixelRect;
        Rect lOViewport = new Rect(lORect.x / pfScale, pfHeight - lORect.yMax / pfScale,
            lORect.width / pfScale, lORect.height / pfScale);
        // On screen when both points lie in front of the camera and the tip is in the viewport.
        bool lbOnScreen = lbShow && lOViewport.Contains(lOTopPoint);
        Vector2 lOPin = lOTopPoint;
        if (lbOnScreen)
        {
            // On screen: a shaft between the tip and the floor point, clipped to the viewport,
            // and a small foot where the floor point is visible.
            float lfShaftTop = Mathf.Max(lOViewport.yMin, Mathf.Min(lOTopPoint.y, lOShowPoint.y));
            float lfShaftBottom = Mathf.Min(lOViewport.yMax, Mathf.Max(lOTopPoint.y, lOShowPoint.y));
            if (lfShaftBottom > lfShaftTop && lOShowPoint.x >= lOViewport.xMin && lOShowPoint.x <= lOViewport.xMax)
            {
                mOKit.Fill(new Rect(lOShowPoint.x - 1f, lfShaftTop, 2f, lfShaftBottom - lfShaftTop), kOPinColour);
                if (lOViewport.Contains(lOShowPoint))
                {
                    mOKit.Fill(new Rect(lOShowPoint.x - 4f, lOShowPoint.y - 2f, 8f, 4f), kOPinColour);
                }
            }
        }
        else
        {
            // Off screen: cling to the viewport's edge along the line toward the mark, inset a
            // little.
            Vector2 lOCentre = lOViewport.center;
            Vector2 lODirection = lOTopPoint - lOCentre;
            if (!lbShow)
            {
                // A point behind the camera projects mirrored through the centre, so the direction
                // is turned round.
                lODirection = -lODirection; // a mark behind the camera: the far side of centre
            }
            if (lODirection.sqrMagnitude < 0.001f)
            {
                lODirection = Vector2.down; // ... or on it: a fixed place below the centre
            }
            // The half-extents are at least 1, so a viewport smaller than twice the inset still
            // gives a positive distance.
            float lfHalfX = Mathf.Max(1f, lOViewport.width * 0.5f - kfEdgeInset);
            float lfHalfY = Mathf.Max(1f, lOViewport.height * 0.5f - kfEdgeInset);
            // The scale brings the nearer of the two inset edges onto the line. Example: an 800 by
            // 600 viewport gives half-extents 376 and 276; direction (100, 50) gives min(3.76,
            // 5.52) = 3.76, so the pin lands at the centre plus (376, 188). The 0.001 floor keeps
            // an axis-parallel direction from dividing by zero.
            float lfToEdge = Mathf.Min(lfHalfX / Mathf.Max(0.001f, Mathf.Abs(lODirection.x)),
                lfHalfY / Mathf.Max(0.001f, Mathf.Abs(lODirection.y)));
            lOPin = lOCentre + lODirection * lfToEdge;
        }
        float lfTotalWidth = lfBadgeWidth + lfLabelWidth;
        // The badge sits centred above the pin, kept inside the viewport.
        Rect lOBadge = new Rect(lOPin.x - lfBadgeWidth * 0.5f, lOPin.y - kfBadgeHeight, lfBadgeWidth, kfBadgeHeight);
        // The clamp uses the number and label width together, so the label stays inside too; when
        // that total is wider than the viewport, the badge sits at the left edge.
        lOBadge.x = Mathf.Clamp(lOBadge.x, lOViewport.xMin, Mathf.Max(lOViewport.xMin, lOViewport.xMax - lfTotalWidth));
        lOBadge.y = Mathf.Clamp(lOBadge.y, lOViewport.yMin, Mathf.Max(lOViewport.yMin, lOViewport.yMax - kfBadgeHeight));
        // The outline is a rectangle one unit larger on each side, drawn first so the ground
        // covers all but its border.
        mOKit.Fill(new Rect(lOBadge.x - 1f, lOBadge.y - 1f, lfTotalWidth + 2f, kfBadgeHeight + 2f), kOPinColour);
        mOKit.Fill(new Rect(lOBadge.x, lOBadge.y, lfTotalWidth, kfBadgeHeight), kOBadgeGround);
        mOKit.HelpText(lOBadge, lzNumber, lONumeral);
        if (lfLabelWidth > 0f)
        {
            mOKit.HelpText(new Rect(lOBadge.xMax, lOBadge.y, lfLabelWidth, kfBadgeHeight), pOMark.Label, lOWordStyle);
        }
    }
}
