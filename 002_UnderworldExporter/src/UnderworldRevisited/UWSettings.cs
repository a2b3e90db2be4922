using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UWDataImport.Install;
using UWDataImport.UWData;

namespace UnderworldRevisited
{
    /// <summary>
    /// The game in use and where it lives: its data folder (the installation's own, or the copy
    /// extracted from its game image into the user folder), its save folder, and the render tuning
    /// the scene reads. One lives in the scene; a switch of game or folder reloads the scene.
    /// </summary>
    public sealed class UWSettings : MonoBehaviour
    {
        public enum RenderModeEnum
        {
            Palette,
            Remastered,
        }

        public enum RemasterTonemappingEnum
        {
            Off,
            Neutral,
            Aces,
        }

        /// <summary>The one in the scene; null outside a scene.</summary>
        public static UWSettings Instance { get; private set; }

        /// <summary>Why the last look for the game's data failed; null when it did not.</summary>
        public static string LastGogError { get; private set; }

        private static IUWGameProfile msOGame;

        /// <summary>The game in use: the one chosen, while the installation holds it.</summary>
        public static IUWGameProfile Game
        {
            get { return msOGame ?? (msOGame = UWGameSwitch.Chosen()); }
        }

        /// <summary>The game's data folder, found when the scene began; null on a first run.</summary>
        public string DataPath { get; private set; }

        /// <summary>Bumped whenever a remastered value below changes, so the render path pushes them again.</summary>
        public int Revision;

        [Header("Remastered")]
        public float RemasterNormalStrength = 1f;
        public float RemasterSpecularStrength = 0.5f;
        public float RemasterSpecularPower = 16f;
        public float RemasterSpecularBase = 0.04f;
        public float RemasterRoughness = 0.6f;
        public float RemasterEmissiveStrength = 1.5f;
        public float RemasterWrapLighting = 0.25f;
        public float RemasterHeightStrength = 1f;
        public float RemasterParallaxDepth = 0.05f;
        public float RemasterParallaxLevels = 16f;
        public float RemasterParallaxSteps = 8f;
        public bool RemasterParallaxInvert;
        public float RemasterSelfShadow = 0.5f;
        public float RemasterSelfShadowDepth = 0.05f;
        public float RemasterSelfShadowReach = 4f;
        public float RemasterSelfShadowSoftness = 0.5f;
        public float RemasterCavity = 0.5f;
        public float RemasterBloomIntensity = 0.5f;
        public float RemasterBloomThreshold = 1f;
        public float RemasterBloomScatter = 0.7f;
        public bool RemasterAmbientOcclusion = true;
        public RemasterTonemappingEnum RemasterTonemapping = RemasterTonemappingEnum.Neutral;

        [Header("Look and feel")]
        public FilterMode TextureFilterMode = FilterMode.Point;
        public float PaletteRotationStepsPerSecond = 4f;
        public float FlaskFillStepSeconds = 0.25f;
        public float EyesSeconds = 4f;
        public float EyesFadeSeconds = 0.3f;
        public float HitEffectDelaySeconds = 0.2f;
        public float HitEffectSeconds = 0.6f;
        public float HitEffectHeightOffset;
        public float HitEffectHeightVariation = 8f;
        public float SwimmerHeightOffset;
        public int AttackConnectFramesFromEnd = 2;

        [Header("Diagnostics")]
        public bool LogAttacks;
        public bool CritterTrace;

        /// <summary>The render path the graphics mode asks for: the palette one, or the remastered one for both other modes.</summary>
        public RenderModeEnum RenderMode
        {
            get { return UWGraphicsDetail.Mode == UWGraphicsDetail.ModeEnum.Palette ? RenderModeEnum.Palette : RenderModeEnum.Remastered; }
        }

        /// <summary>Palette colours: the remastered path drawing in the original's colours.</summary>
        public bool RemasterDemaster
        {
            get { return UWGraphicsDetail.Mode == UWGraphicsDetail.ModeEnum.PaletteColours; }
        }

        /// <summary>The folder the save slots lie in, as the SaveFolder setting picks it; null without an installation.</summary>
        public string SavegameRoot
        {
            get { return UWGogInstall.SaveRootOf(fInstallationOf(Game), Game, UWGogInstall.ParseSaveFolderMode(UWUserSettings.SaveFolder)); }
        }

        private void Awake()
        {
            Instance = this;
            // The game is chosen afresh with each scene, since a switch reloads it.
            msOGame = null;
            DataPath = AutoDetectDataPath();
            UWGraphicsDetail.ApplyCustom();
            Debug.Log("[Settings] " + Game.Title + ": data " + (DataPath ?? "not found (" + (LastGogError ?? "no installation") + ")")
                + ", saves " + (SavegameRoot ?? "none"));
        }

        private void Start()
        {
            // Without the game's data the player is asked for the installation first.
            if (DataPath == null)
            {
                UWSetupMenu.ShowFirstRun();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// The image of the game's installation (the first game's by default); null when there is
        /// none. The second game without a folder of its own is also looked for in its usual
        /// folders, as the start looks for the game in use.
        /// </summary>
        public string FindGogImage(IUWGameProfile pOGame = null)
        {
            IUWGameProfile lOGame = pOGame ?? UWGameProfiles.Uw1;
            string lsImage = UWGogInstall.FindImage(fFolderOf(lOGame));
            if (lOGame.Game != UWDataImport.UWData.UWGame.Uw2 || !string.IsNullOrEmpty(UWUserSettings.GogInstallPathUw2)
                || UWGogInstall.HasGame(lsImage, lOGame)) return lsImage;
            foreach (string lsFolder in GetCandidateGogPaths(lOGame))
            {
                string lsFound = UWGogInstall.FindImage(lsFolder);
                if (UWGogInstall.HasGame(lsFound, lOGame)) return lsFound;
            }
            return lsImage;
        }

        /// <summary>
        /// The data folder of the game in use: the saved folder's first, then the usual folders';
        /// from a folder that holds the game's files as they are, or from its image, extracted into
        /// the user folder. A folder found other than the saved one is saved. Null, with
        /// <see cref="LastGogError"/> set, when none serves.
        /// </summary>
        public static string AutoDetectDataPath()
        {
            IUWGameProfile lOGame = Game;
            LastGogError = null;
            string lsSaved = fFolderOf(lOGame);
            List<string> lOFolders = new List<string>();
            if (!string.IsNullOrEmpty(lsSaved)) lOFolders.Add(lsSaved);
            lOFolders.AddRange(GetCandidateGogPaths());
            foreach (string lsFolder in lOFolders)
            {
                string lsData = fDataIn(lsFolder, lOGame);
                if (lsData == null) continue;
                if (!UWInstallations.SameFolder(lsFolder, lsSaved))
                {
                    if (lOGame.Game == UWDataImport.UWData.UWGame.Uw2 && !string.IsNullOrEmpty(UWUserSettings.GogInstallPath)) UWUserSettings.GogInstallPathUw2 = lsFolder;
                    else UWUserSettings.GogInstallPath = lsFolder;
                    UWUserSettings.Save();
                    Debug.Log("[Settings] Installation found and kept: " + lsFolder);
                }
                return lsData;
            }
            return null;
        }

        /// <summary>The usual places of an installation of the game (the one in use by default) that exist: the registry's, then the stores' usual folders.</summary>
        public static List<string> GetCandidateGogPaths(IUWGameProfile pOGame = null)
        {
            IUWGameProfile lOGame = pOGame ?? Game;
            List<string> lOCandidates = new List<string>(UWInstallRegistry.FoldersOf(lOGame));
            string lsHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            List<string> lORoots = new List<string>();
            foreach (Environment.SpecialFolder leFolder in new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles })
            {
                string lsRoot = Environment.GetFolderPath(leFolder);
                if (string.IsNullOrEmpty(lsRoot)) continue;
                lORoots.Add(Path.Combine(lsRoot, "GOG Galaxy", "Games"));
                lORoots.Add(Path.Combine(lsRoot, "GOG.com"));
                lORoots.Add(Path.Combine(lsRoot, "Steam", "steamapps", "common"));
            }
            lORoots.Add(Path.Combine(Path.GetPathRoot(lsHome) ?? string.Empty, "GOG Games"));
            lORoots.Add(Path.Combine(lsHome, "GOG Games"));
            lORoots.Add(Path.Combine(lsHome, ".steam", "steam", "steamapps", "common"));
            lORoots.Add(Path.Combine(lsHome, ".local", "share", "Steam", "steamapps", "common"));
            lORoots.Add(Path.Combine(lsHome, "Library", "Application Support", "Steam", "steamapps", "common"));
            List<string> lONames = new List<string>(lOGame.GogFolderNames) { lOGame.SteamFolderName };
            foreach (string lsRoot in lORoots)
            {
                foreach (string lsName in lONames)
                {
                    lOCandidates.Add(Path.Combine(lsRoot, lsName));
                }
            }
            List<string> lOFound = new List<string>();
            foreach (string lsFolder in lOCandidates)
            {
                if (Directory.Exists(lsFolder) && !lOFound.Exists(psAt => UWInstallations.SameFolder(psAt, lsFolder))) lOFound.Add(lsFolder);
            }
            return lOFound;
        }

        /// <summary>The folder saved for the game: the second game's own when it has one, else the first game's.</summary>
        private static string fFolderOf(IUWGameProfile pOGame)
        {
            if (pOGame.Game == UWDataImport.UWData.UWGame.Uw2 && !string.IsNullOrEmpty(UWUserSettings.GogInstallPathUw2)) return UWUserSettings.GogInstallPathUw2;
            return UWUserSettings.GogInstallPath;
        }

        /// <summary>The installation the game's saves belong to: the folder its image lies in, or the saved folder itself.</summary>
        private static string fInstallationOf(IUWGameProfile pOGame)
        {
            string lsFolder = fFolderOf(pOGame);
            if (string.IsNullOrEmpty(lsFolder)) return null;
            string lsImage = UWGogInstall.FindImage(lsFolder);
            return lsImage != null ? Path.GetDirectoryName(lsImage) : lsFolder;
        }

        /// <summary>The game's data folder in an installation folder; null, with LastGogError, when it holds none.</summary>
        private static string fDataIn(string psFolder, IUWGameProfile pOGame)
        {
            // A folder holding the game's files as they are, as a DOS installation does: the game's
            // own when its executable lies beside them; another game's is left to the image check.
            foreach (string lsData in new[] { Path.Combine(psFolder, UWGogInstall.DataFolder), Path.Combine(psFolder, pOGame.ImageFolder, UWGogInstall.DataFolder) })
            {
                if (File.Exists(Path.Combine(lsData, "LEV.ARK")) && File.Exists(Path.Combine(Path.GetDirectoryName(lsData), pOGame.Executable))) return lsData;
            }
            string lsImage = UWGogInstall.FindImage(psFolder);
            if (lsImage == null)
            {
                LastGogError = LastGogError ?? UWText.F("setup.folder.no_image", "game.gog / game.bin");
                return null;
            }
            if (!UWGogInstall.HasGame(lsImage, pOGame))
            {
                LastGogError = lsImage + ": " + pOGame.Title + " is not in this image";
                return null;
            }
            string lsExtracted = UWGogInstall.Extract(lsImage, pOGame, UWUserFolder.Combine(pOGame.CacheFolder), out string lsError);
            if (lsExtracted == null) LastGogError = lsError;
            return lsExtracted;
        }
    }
}
