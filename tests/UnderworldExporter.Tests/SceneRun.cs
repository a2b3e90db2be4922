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
    // The player's scene run frame by frame over a small first-game installation, shared by the
    // tests that drive it: the installation, the scene, the frames, a new character and a save.
    internal static class SceneRun
    {
        public const float FrameSeconds = 1f / 60f;

        // The installation under the root: the program (empty), the levels and a strings file of one
        // tree node and no blocks; with object pictures also the palettes, the screen's frame, the
        // body, the flasks (the empty one is picture 75) and that many objects' pictures. Nothing
        // here may write the player's own settings.
        public static void Install(string psRoot, byte[] pyLevels, int piObjectPictures = 0)
        {
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            string lsData = Path.Combine(psRoot, "DATA");
            Directory.CreateDirectory(lsData);
            File.WriteAllBytes(Path.Combine(psRoot, UWGameProfileUw1.ExecutableName), new byte[0]);
            File.WriteAllBytes(Path.Combine(lsData, "LEV.ARK"), pyLevels);
            File.WriteAllBytes(Path.Combine(lsData, "STRINGS.PAK"), new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 });
            if (piObjectPictures > 0)
            {
                File.WriteAllBytes(Path.Combine(lsData, "PALS.DAT"), new byte[UWPalettes.MainSize * 8]);
                File.WriteAllBytes(Path.Combine(lsData, "MAIN.BYT"), new byte[320 * 200]);
                File.WriteAllBytes(Path.Combine(lsData, "BODIES.GR"), Pictures(1));
                File.WriteAllBytes(Path.Combine(lsData, "FLASKS.GR"), Pictures(76));
                File.WriteAllBytes(Path.Combine(lsData, "OBJECTS.GR"), Pictures(piObjectPictures));
            }
            UWUserSettings.GogInstallPath = psRoot;
            UWGameStart.ForgetStart();
        }

        // The scene closed, the start forgotten and the installation gone.
        public static void Uninstall(string psRoot)
        {
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            Directory.Delete(psRoot, true);
        }

        // The first game's LEV.ARK with two levels, every tile open at height 2 and no objects but
        // what pFFirstLevel puts on the first; it gives that level's first free static and mobile
        // slots, the mobiles from 2 up to the latter being active.
        public static byte[] Levels(Func<byte[], (int, int)> pFFirstLevel = null)
        {
            UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw1, UWLevArkFile.Uw1MapNoteFirstBlock + UWLevArkFile.Uw1MapNoteLevelCount);
            for (int liLevel = 0; liLevel < 2; liLevel++)
            {
                byte[] lyBlock = new byte[UWLevArkLayout.CommonBlockSize];
                for (int liTile = 0; liTile < UWLevArkLayout.TileCount; liTile++)
                {
                    UWBinary.Write32(lyBlock, liTile * 4, (int)UWTile.TileTypeEnum.open | (2 << 4));
                }
                (int liFirstStatic, int liFirstMobile) = liLevel == 0 && pFFirstLevel != null ? pFFirstLevel(lyBlock) : (256, 2);
                List<int> lOStatics = new List<int>();
                for (int i = liFirstStatic; i < UWLevArkLayout.ObjectCount; i++) lOStatics.Add(i);
                List<int> lOMobiles = new List<int>();
                for (int i = liFirstMobile; i < UWLevArkLayout.MobileCount; i++) lOMobiles.Add(i);
                List<int> lOActive = new List<int>();
                for (int i = 2; i < liFirstMobile; i++) lOActive.Add(i);
                UWLevArkCodec.WriteStaticFreeList(lyBlock, 0, lOStatics);
                UWLevArkCodec.WriteMobileFreeList(lyBlock, 0, lOMobiles);
                UWLevArkCodec.WriteActiveMobiles(lyBlock, 0, lOActive);
                UWBinary.Write16(lyBlock, UWLevArkLayout.MagicOffset, UWLevArkLayout.Magic);
                lOArk.WriteBlock(liLevel, lyBlock);
                lOArk.WriteBlock(UWLevArkFile.Uw1TextureMapFirstBlock + liLevel, new byte[UWLevArkFile.Uw1TextureMapSize]);
            }
            return lOArk.ToBytes();
        }

        // Links the object in that slot first on the tile.
        public static void TileFirst(byte[] pyBlock, int piX, int piY, int piFirst)
        {
            int liAt = (piY * 64 + piX) * 4;
            UWBinary.Write32(pyBlock, liAt, (int)(UWBinary.Read32(pyBlock, liAt) | ((uint)piFirst << UWLevArkLayout.TileFirstObjectShift)));
        }

        public static void WriteObject(byte[] pyBlock, int piSlot, UWObject pOObject, int piNext, int piQuantity)
        {
            UWObjectRecordCodec.Write(pyBlock, UWLevArkLayout.ObjectOffset(piSlot), pOObject, pOObject.ID, piNext, piQuantity);
        }

        // A .GR file of that many entries, each the same 8-bit picture of one pixel.
        public static byte[] Pictures(int piCount)
        {
            byte[] lyFile = new byte[3 + piCount * 4 + 6];
            lyFile[0] = 1;
            UWBinary.Write16(lyFile, 1, piCount);
            for (int i = 0; i < piCount; i++) UWBinary.Write32(lyFile, 3 + i * 4, 3 + piCount * 4);
            new byte[] { 0x04, 1, 1, 1, 0, 5 }.CopyTo(lyFile, 3 + piCount * 4);
            return lyFile;
        }

        // The scene as the player's table makes it, woken together.
        public static void BuildScene()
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

        // Runs frames, reloading the scene when asked as the player does, until the condition holds.
        public static bool RunUntil(Func<bool> pFDone, int piFrames = 600)
        {
            for (int liFrame = 0; liFrame < piFrames; liFrame++)
            {
                Engine.RunFrame(FrameSeconds);
                if (Engine.SceneLoadRequested)
                {
                    Engine.UnloadScene();
                    BuildScene();
                }
                if (pFDone()) return true;
            }
            return false;
        }

        public static void Frames(int piFrames)
        {
            for (int i = 0; i < piFrames; i++) Engine.RunFrame(FrameSeconds);
        }

        // The key for one frame, then let go for that many.
        public static void Press(Key peKey, int piFramesAfter = 1)
        {
            HostInput.SetKey(peKey, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetKey(peKey, false);
            Frames(piFramesAfter);
        }

        public static bool HasWorld()
        {
            return UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld;
        }

        // A new first-game character: its world begins on the first level.
        public static UWLevelLoader BeginNewCharacter()
        {
            BuildScene();
            Assert.True(RunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.UWDataImporter != null));
            UWGameStart.StartNewCharacter(new byte[UWPlayerFile.Uw1RecordSize]);
            Assert.True(RunUntil(HasWorld));
            return UWScene.LevelLoader;
        }

        // The stand-in data under the root, written under a new session's rules, and the first game
        // pointed at it; nothing here writes the player's own settings.
        public static GameData.StandInData.Folders WriteStandIn(string psRoot)
        {
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
            GameData.StandInData.Folders lOFolders = GameData.StandInData.Write(psRoot);
            UWGameSession.MakeCurrent(null);
            UWUserSettings.Game = string.Empty;
            UWUserSettings.GogInstallPath = lOFolders.Uw1;
            UWGameStart.ForgetStart();
            return lOFolders;
        }

        // The save restored from the main menu on a 1280 by 800 screen, the world up and settled.
        public static Interaction LoadSave(string psSave)
        {
            Engine.SetScreenSize(1280, 800);
            BuildScene();
            Assert.True(RunUntil(() => UWMainMenu.IsOpen));
            Assert.True(UWGameStart.LoadSave(psSave));
            Assert.True(RunUntil(() => HasWorld() && UWScene.Interaction != null));
            Frames(60);
            return UWScene.Interaction;
        }
    }
}
