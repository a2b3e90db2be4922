using System;
using System.IO;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // The Motion options' head bob as the player's scene runs it over a small first-game
    // installation: walking moves the eye by the bob, and Off leaves it at eye height.
    public class MotionViewTests : IDisposable
    {
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-motionview-" + Guid.NewGuid().ToString("N"));

        public MotionViewTests()
        {
            Install(msRoot, Levels(), 1);
        }

        public void Dispose()
        {
            HostInput.SetKey(Key.W, false);
            UWUserSettingsTable.HeadBobMode.Write(UWUserSettings.Data, (int)UWHeadBobRules.ModeEnum.Original);
            Uninstall(msRoot);
        }

        // The largest distance of the camera from eye height over a second of walking forward.
        private static float fWalkAndMeasure(UWPlayerMovement pOMovement)
        {
            Camera lOCamera = pOMovement.GetComponentInChildren<Camera>();
            float lfLargest = 0f;
            HostInput.SetKey(Key.W, true);
            for (int liFrame = 0; liFrame < 60; liFrame++)
            {
                Engine.RunFrame(FrameSeconds);
                lfLargest = Mathf.Max(lfLargest, Mathf.Abs(lOCamera.transform.localPosition.y - pOMovement.EyeHeight));
            }
            HostInput.SetKey(Key.W, false);
            return lfLargest;
        }

        [Fact]
        public void WalkingBobsTheEyeByTheRulesAndOffLeavesItStill()
        {
            BeginNewCharacter();
            UWPlayerMovement lOMovement = UWScene.PlayerMovement;
            UWUserSettingsTable.HeadBobStrength.Write(UWUserSettings.Data, 1f);

            UWUserSettingsTable.HeadBobMode.Write(UWUserSettings.Data, (int)UWHeadBobRules.ModeEnum.Original);
            int liStartY = lOMovement.Motion.Params.Y;
            float lfBob = fWalkAndMeasure(lOMovement);
            Assert.NotEqual(liStartY, lOMovement.Motion.Params.Y);
            // At full speed the bob reaches 4 * 7 eighths of a height step: 7 world units.
            Assert.InRange(lfBob, 1f, 7.01f);

            UWUserSettingsTable.HeadBobMode.Write(UWUserSettings.Data, (int)UWHeadBobRules.ModeEnum.Off);
            Assert.Equal(0f, fWalkAndMeasure(lOMovement));
        }

        // Easy movement's steps (shift with the arrows and X) from the stand-in save, a tile east
        // of the start and facing east: a tile west, then south onto the stairs, whose move trigger
        // takes the player down to the second level.
        [Fact]
        public void EasyStepsOntoTheStairsTakeThePlayerDown()
        {
            StandInData.Folders lOFolders = WriteStandIn(Path.Combine(msRoot, "stand-in"));
            LoadSave(lOFolders.Uw1Save);
            HostInput.SetKey(Key.LeftShift, true);
            foreach (Key leKey in new[] { Key.LeftArrow, Key.LeftArrow, Key.LeftArrow, Key.LeftArrow, Key.X, Key.X, Key.LeftArrow, Key.LeftArrow })
            {
                Press(leKey, 2);
            }
            for (int liStep = 0; liStep < 8 && UWScene.LevelLoader.CurrentLevelIndex == 0; liStep++)
            {
                Press(Key.X, 2);
            }
            HostInput.SetKey(Key.LeftShift, false);
            Assert.Equal(1, UWScene.LevelLoader.CurrentLevelIndex);
        }
    }
}
