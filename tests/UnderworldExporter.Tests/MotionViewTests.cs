using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The Motion options' head bob (job 11) as the player's scene runs it over a small first-game
    // installation: walking moves the eye by the bob, and Off leaves it at eye height.
    public class MotionViewTests : IDisposable
    {
        private const float FrameSeconds = 1f / 60f;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-motionview-" + Guid.NewGuid().ToString("N"));

        public MotionViewTests()
        {
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            Directory.CreateDirectory(Path.Combine(msRoot, "DATA"));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "LEV.ARK"), fLevels());
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "STRINGS.PAK"), new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 });
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "PALS.DAT"), new byte[UWPalettes.MainSize * 8]);
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "MAIN.BYT"), new byte[320 * 200]);
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "BODIES.GR"), fPictures(1));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "FLASKS.GR"), fPictures(76));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "OBJECTS.GR"), fPictures(1));
            UWUserSettings.GogInstallPath = msRoot;
            UWGameStart.ForgetStart();
        }

        public void Dispose()
        {
            HostInput.SetKey(Key.W, false);
            UWUserSettingsTable.HeadBobMode.Write(UWUserSettings.Data, (int)UWHeadBobRules.ModeEnum.Original);
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            Directory.Delete(msRoot, true);
        }

        // A first-game LEV.ARK whose two levels are open at height 2 everywhere, with no objects.
        private static byte[] fLevels()
        {
            UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw1, UWLevArkFile.Uw1MapNoteFirstBlock + UWLevArkFile.Uw1MapNoteLevelCount);
            for (int liLevel = 0; liLevel < 2; liLevel++)
            {
                byte[] lyBlock = new byte[UWLevArkLayout.CommonBlockSize];
                for (int liTile = 0; liTile < UWLevArkLayout.TileCount; liTile++)
                {
                    UWBinary.Write32(lyBlock, liTile * 4, (int)UWTile.TileTypeEnum.open | (2 << 4));
                }
                List<int> lOStatics = new List<int>();
                for (int i = 256; i < UWLevArkLayout.ObjectCount; i++) lOStatics.Add(i);
                List<int> lOMobiles = new List<int>();
                for (int i = 2; i < UWLevArkLayout.MobileCount; i++) lOMobiles.Add(i);
                UWLevArkCodec.WriteStaticFreeList(lyBlock, 0, lOStatics);
                UWLevArkCodec.WriteMobileFreeList(lyBlock, 0, lOMobiles);
                UWLevArkCodec.WriteActiveMobiles(lyBlock, 0, new List<int>());
                UWBinary.Write16(lyBlock, UWLevArkLayout.MagicOffset, UWLevArkLayout.Magic);
                lOArk.WriteBlock(liLevel, lyBlock);
                lOArk.WriteBlock(UWLevArkFile.Uw1TextureMapFirstBlock + liLevel, new byte[UWLevArkFile.Uw1TextureMapSize]);
            }
            return lOArk.ToBytes();
        }

        // A .GR file of that many entries, each the same 8-bit picture of one pixel.
        private static byte[] fPictures(int piCount)
        {
            byte[] lyFile = new byte[3 + piCount * 4 + 6];
            lyFile[0] = 1;
            UWBinary.Write16(lyFile, 1, piCount);
            for (int i = 0; i < piCount; i++) UWBinary.Write32(lyFile, 3 + i * 4, 3 + piCount * 4);
            new byte[] { 0x04, 1, 1, 1, 0, 5 }.CopyTo(lyFile, 3 + piCount * 4);
            return lyFile;
        }

        // The scene as the player's table makes it, woken together.
        private static void fBuildScene()
        {
            Engine.BeginSceneBuild();
            GameObject lOLoader = new GameObject("Level Loader");
            lOLoader.AddComponent<UnderworldRevisited.UWSettings>();
            lOLoader.AddComponent<UWLevelLoader>();
            lOLoader.AddComponent<UWLighting>();
            lOLoader.AddComponent<UWCritterDriver>();
            lOLoader.AddComponent<UWMainMenu>();
            GameObject lOPlayer = new GameObject("Player");
            lOPlayer.AddComponent<CharacterController>();
            lOPlayer.AddComponent<UWPlayerMovement>();
            lOPlayer.AddComponent<UWControlScheme>();
            lOPlayer.AddComponent<UWPlayerLook>();
            lOPlayer.AddComponent<UWPlayerTerrain>();
            GameObject lOCamera = new GameObject("Main Camera");
            lOCamera.transform.SetParent(lOPlayer.transform, false);
            lOCamera.tag = "MainCamera";
            lOCamera.AddComponent<Camera>();
            lOCamera.AddComponent<UniversalAdditionalCameraData>();
            lOCamera.AddComponent<UWGameUI>();
            lOCamera.AddComponent<Interaction>();
            lOCamera.AddComponent<UWCharacter>();
            lOCamera.AddComponent<UWInventory>();
            lOCamera.AddComponent<UWItemDrag>();
            Engine.EndSceneBuild();
        }

        private static bool fRunUntil(Func<bool> pFDone, int piFrames = 600)
        {
            for (int liFrame = 0; liFrame < piFrames; liFrame++)
            {
                Engine.RunFrame(FrameSeconds);
                if (Engine.SceneLoadRequested)
                {
                    Engine.UnloadScene();
                    fBuildScene();
                }
                if (pFDone()) return true;
            }
            return false;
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
            fBuildScene();
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.UWDataImporter != null));
            UWGameStart.StartNewCharacter(new byte[UWPlayerFile.Uw1RecordSize]);
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld));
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
    }
}
