// The host's stand-in: the player that starts the game, builds its scene and runs its frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

namespace UnityPlayer
{
    /// <summary>One object of the scene: its name, parent, tag, and its components, the engine's by type and the game's by name.</summary>
    sealed class SceneObject
    {
        public string Name;
        public string Parent;
        public string Tag;
        public Type[] Engine = Type.EmptyTypes;
        public string[] Game = new string[0];
    }

    /// <summary>
    /// Calls the game's start methods, builds the scene, and runs frames of 1/60 s at the clock's pace
    /// until Application.Quit, an exit line or the end of standard input. Each input line is one of:
    /// press KEY (down one frame, up the next; KEY+KEY together), hold KEY SECONDS, move X Y, click X Y, rclick X Y
    /// (X Y in screen pixels from the top left, as in a shot), drag X1 Y1 X2 Y2 (the left button held from the
    /// first point to the second), wheel N (notches, up when positive), type TEXT (to Keyboard.onTextInput),
    /// wait SECONDS, shot FILE.png (and FILE.png.txt, the visible texts), exit. press, hold, click, drag, wheel,
    /// wait and shot keep the lines after them
    /// until they are done; move and type take effect on the next frame. "-screen-width N" and
    /// "-screen-height N" set the screen (1280 x 800 otherwise); the whole command line stays the game's.
    /// </summary>
    static class Program
    {
        const float FrameSeconds = 1f / 60f;
        /// <summary>The frames a drag takes from its first point to its second.</summary>
        const int DragFrames = 6;

        /// <summary>
        /// What the scene holds. The level loader's object carries the settings (the game in use and
        /// its data folder, read first), the lighting, the critter driver and the main menu; the loader
        /// adds the second game's world view itself when a second-game world begins. The player carries
        /// the movement, the control scheme, the look up and down and the terrain under its feet; its
        /// camera carries the interface, the interaction, the character, the inventory and the item
        /// drag (UWItemDrag reads UWGameUI, Interaction and UWInventory from its own object).
        /// Every canvas is built by the game's code, so the scene holds none.
        /// </summary>
        static readonly SceneObject[] msaScene =
        {
            new SceneObject
            {
                Name = "Level Loader",
                Game = new[] { "UWSettings", "UWLevelLoader", "UWLighting", "UWCritterDriver", "UWMainMenu" },
            },
            new SceneObject
            {
                Name = "Player",
                Engine = new[] { typeof(CharacterController) },
                Game = new[] { "UWPlayerMovement", "UWControlScheme", "UWPlayerLook", "UWPlayerTerrain" },
            },
            new SceneObject
            {
                Name = "Main Camera",
                Parent = "Player",
                Tag = "MainCamera",
                Engine = new[] { typeof(Camera), typeof(UniversalAdditionalCameraData) },
                Game = new[] { "UWGameUI", "Interaction", "UWCharacter", "UWInventory", "UWItemDrag" },
            },
        };

        static Assembly msOGame;
        static readonly HashSet<string> msOReported = new HashSet<string>();
        static readonly ConcurrentQueue<string> msOLines = new ConcurrentQueue<string>();
        static volatile bool msbInputEnded;
        static volatile bool msbInterrupted;
        static readonly List<(int Frame, Action Do)> msOScheduled = new List<(int, Action)>();
        static int miFrame;
        static int miBlockedUntil;

        static int Main(string[] args)
        {
            int liWidth = fIntArgument(args, "-screen-width", 1280);
            int liHeight = fIntArgument(args, "-screen-height", 800);
            Engine.SetScreenSize(liWidth, liHeight);

            msOGame = fLoadGame();
            if (msOGame == null) return 1;

            Thread lOReader = new Thread(fReadInput) { IsBackground = true, Name = "Standard input" };
            lOReader.Start();
            // Ctrl+C ends the player as Application.Quit would, after the frame.
            Console.CancelKeyPress += (poSender, poArgs) => { poArgs.Cancel = true; msbInterrupted = true; };

            fRunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            fRunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            fRunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
            fRunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            fBuildScene();
            fRunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);

            Stopwatch lOClock = Stopwatch.StartNew();
            double ldNextFrame = 0.0;
            while (true)
            {
                if (!fHandleInput()) break;
                Engine.RunFrame(FrameSeconds);
                miFrame++;
                if (Engine.QuitRequested || msbInterrupted) break;
                if (Engine.SceneLoadRequested)
                {
                    Engine.UnloadScene();
                    fBuildScene();
                }
                // Frames follow the clock; a frame that ran late is not made up for.
                ldNextFrame += FrameSeconds;
                double ldAhead = ldNextFrame - lOClock.Elapsed.TotalSeconds;
                if (ldAhead > 0.001) Thread.Sleep(TimeSpan.FromSeconds(ldAhead));
                else if (ldAhead < -0.25) ldNextFrame = lOClock.Elapsed.TotalSeconds;
            }
            Engine.Shutdown();
            Console.Out.Flush();
            return Environment.ExitCode;
        }

        static int fIntArgument(string[] paArgs, string psName, int piDefault)
        {
            for (int i = 0; i + 1 < paArgs.Length; i++)
            {
                if (string.Equals(paArgs[i], psName, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(paArgs[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int liValue) && liValue > 0)
                    return liValue;
            }
            return piDefault;
        }

        static Assembly fLoadGame()
        {
            try
            {
                return Assembly.Load("UnderworldExporter");
            }
            catch (Exception lOException)
            {
                Console.WriteLine("[Player] the game's assembly could not be loaded: " + lOException.Message);
                return null;
            }
        }

        static Type[] fGameTypes()
        {
            try
            {
                return msOGame.GetTypes();
            }
            catch (ReflectionTypeLoadException lOException)
            {
                return lOException.Types.Where(lT => lT != null).ToArray();
            }
        }

        /// <summary>Calls the game's [RuntimeInitializeOnLoadMethod] methods of one load point.</summary>
        static void fRunInitializers(RuntimeInitializeLoadType peWhen)
        {
            foreach (Type lT in fGameTypes())
            {
                foreach (MethodInfo lOMethod in lT.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute lOAttribute = lOMethod.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (lOAttribute == null || lOAttribute.loadType != peWhen || lOMethod.GetParameters().Length != 0) continue;
                    Console.WriteLine("[Player] " + peWhen + ": " + lT.FullName + "." + lOMethod.Name);
                    try
                    {
                        lOMethod.Invoke(null, null);
                    }
                    catch (TargetInvocationException lOException)
                    {
                        Exception lOInner = lOException.InnerException ?? lOException;
                        UnityEngine.Debug.LogError(lOInner.GetType().Name + ": " + lOInner.Message + "\n" + lOInner.StackTrace);
                    }
                }
            }
        }

        /// <summary>A game component class by its name, or null with one line said about it.</summary>
        static Type fGameComponent(string psName)
        {
            Type lOFound = null;
            foreach (Type lT in fGameTypes())
            {
                if (lT.Name == psName && typeof(Component).IsAssignableFrom(lT) && !lT.IsAbstract)
                {
                    lOFound = lT;
                    break;
                }
            }
            if (lOFound == null && msOReported.Add(psName))
                Console.WriteLine("[Player] could not make " + psName + " yet: the class is not in the build.");
            return lOFound;
        }

        /// <summary>Makes the scene's objects with their components; they wake together once all are made.</summary>
        static void fBuildScene()
        {
            Dictionary<string, GameObject> lOMade = new Dictionary<string, GameObject>();
            Engine.BeginSceneBuild();
            try
            {
                foreach (SceneObject lO in msaScene)
                {
                    GameObject lOObject = new GameObject(lO.Name);
                    if (lO.Parent != null && lOMade.TryGetValue(lO.Parent, out GameObject lOParent))
                        lOObject.transform.SetParent(lOParent.transform, false);
                    if (lO.Tag != null) lOObject.tag = lO.Tag;
                    foreach (Type lT in lO.Engine) lOObject.AddComponent(lT);
                    foreach (string lsName in lO.Game)
                    {
                        Type lT = fGameComponent(lsName);
                        if (lT != null && lOObject.GetComponent(lT) == null) lOObject.AddComponent(lT);
                    }
                    lOMade[lO.Name] = lOObject;
                }
            }
            finally
            {
                Engine.EndSceneBuild();
            }
        }

        // ---- standard input ----

        static void fReadInput()
        {
            try
            {
                string lsLine;
                while ((lsLine = Console.In.ReadLine()) != null) msOLines.Enqueue(lsLine);
            }
            catch (Exception)
            {
            }
            msbInputEnded = true;
        }

        /// <summary>Applies what is due before the next frame; false when the player should end.</summary>
        static bool fHandleInput()
        {
            int liNext = miFrame + 1;
            for (int i = 0; i < msOScheduled.Count; i++)
            {
                if (msOScheduled[i].Frame > liNext) continue;
                Action lFDo = msOScheduled[i].Do;
                msOScheduled.RemoveAt(i--);
                lFDo();
            }
            while (liNext >= miBlockedUntil && msOLines.TryDequeue(out string lsLine))
            {
                if (!fCommand(lsLine.Trim(), liNext)) return false;
            }
            // The end of input ends the player once what it asked for has run.
            return !(msbInputEnded && msOLines.IsEmpty && liNext >= miBlockedUntil && msOScheduled.Count == 0);
        }

        static int fFrames(float pfSeconds) => Math.Max(1, (int)Math.Round(pfSeconds / FrameSeconds));

        /// <summary>One line of input; false for exit.</summary>
        static bool fCommand(string psLine, int piNext)
        {
            if (psLine.Length == 0 || psLine.StartsWith("#", StringComparison.Ordinal)) return true;
            int liSpace = psLine.IndexOf(' ');
            string lsVerb = (liSpace < 0 ? psLine : psLine.Substring(0, liSpace)).ToLowerInvariant();
            string lsRest = liSpace < 0 ? string.Empty : psLine.Substring(liSpace + 1).Trim();
            string[] laArgs = lsRest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (lsVerb)
            {
                case "exit":
                case "quit":
                    return false;
                case "press":
                    {
                        // KEY+KEY presses them together, as Shift+F1.
                        string[] lsaKeys = lsRest.Split('+');
                        Key[] laKeys = new Key[lsaKeys.Length];
                        if (!lsaKeys.Select((ps, i) => fKey(ps, out laKeys[i])).All(pb => pb)) break;
                        foreach (Key leKey in laKeys)
                        {
                            HostInput.SetKey(leKey, true);
                            msOScheduled.Add((piNext + 1, () => HostInput.SetKey(leKey, false)));
                        }
                        miBlockedUntil = piNext + 2;
                        return true;
                    }
                case "hold":
                    {
                        if (laArgs.Length != 2 || !fKey(laArgs[0], out Key leKey) || !fSeconds(laArgs[1], out float lfSeconds)) break;
                        int liFrames = fFrames(lfSeconds);
                        HostInput.SetKey(leKey, true);
                        msOScheduled.Add((piNext + liFrames, () => HostInput.SetKey(leKey, false)));
                        miBlockedUntil = piNext + liFrames + 1;
                        return true;
                    }
                case "move":
                    {
                        if (!fPoint(laArgs, out Vector2 lOAt)) break;
                        HostInput.SetMousePosition(lOAt);
                        return true;
                    }
                case "click":
                case "rclick":
                    {
                        if (!fPoint(laArgs, out Vector2 lOAt)) break;
                        int liButton = lsVerb == "click" ? 0 : 1;
                        HostInput.SetMousePosition(lOAt);
                        HostInput.SetMouseButton(liButton, true);
                        msOScheduled.Add((piNext + 1, () => HostInput.SetMouseButton(liButton, false)));
                        miBlockedUntil = piNext + 2;
                        return true;
                    }
                case "drag":
                    {
                        // Down at the first point, a move a frame to the second, up there.
                        if (laArgs.Length != 4 || !fPoint(laArgs[..2], out Vector2 lOFrom) || !fPoint(laArgs[2..], out Vector2 lOTo)) break;
                        HostInput.SetMousePosition(lOFrom);
                        HostInput.SetMouseButton(0, true);
                        for (int i = 1; i <= DragFrames; i++)
                        {
                            Vector2 lOAt = lOFrom + (lOTo - lOFrom) * ((float)i / DragFrames);
                            msOScheduled.Add((piNext + i, () => HostInput.SetMousePosition(lOAt)));
                        }
                        msOScheduled.Add((piNext + DragFrames + 1, () => HostInput.SetMouseButton(0, false)));
                        miBlockedUntil = piNext + DragFrames + 2;
                        return true;
                    }
                case "wheel":
                    {
                        // N notches, up when positive, of 120 each as the system mouse reports them.
                        if (!int.TryParse(lsRest, NumberStyles.Integer, CultureInfo.InvariantCulture, out int liNotches)) break;
                        HostInput.Scroll(new Vector2(0f, liNotches * 120f));
                        miBlockedUntil = piNext + 1;
                        return true;
                    }
                case "type":
                    HostInput.TypeText(lsRest);
                    return true;
                case "wait":
                    {
                        if (!fSeconds(lsRest, out float lfSeconds)) break;
                        miBlockedUntil = piNext + fFrames(lfSeconds);
                        return true;
                    }
                case "shot":
                    if (lsRest.Length == 0) break;
                    // Written at the end of the next frame, before the lines after it.
                    ScreenCapture.CaptureScreenshot(lsRest);
                    miBlockedUntil = piNext + 1;
                    return true;
            }
            Console.WriteLine("[Player] not understood: " + psLine
                + " (press KEY, hold KEY SECONDS, move X Y, click X Y, rclick X Y, drag X1 Y1 X2 Y2, wheel N, type TEXT, wait SECONDS, shot FILE.png, exit)");
            return true;
        }

        static bool fSeconds(string ps, out float pf) =>
            float.TryParse(ps, NumberStyles.Float, CultureInfo.InvariantCulture, out pf) && pf >= 0f;

        /// <summary>X and Y in screen pixels from the top left, as in a shot.</summary>
        static bool fPoint(string[] paArgs, out Vector2 pOAt)
        {
            pOAt = Vector2.zero;
            if (paArgs.Length != 2
                || !float.TryParse(paArgs[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float lfX)
                || !float.TryParse(paArgs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float lfY)) return false;
            pOAt = new Vector2(lfX + 0.5f, Screen.height - lfY - 0.5f);
            return true;
        }

        static readonly Dictionary<string, Key> msOKeyNames = new Dictionary<string, Key>(StringComparer.OrdinalIgnoreCase)
        {
            { "Esc", Key.Escape }, { "Return", Key.Enter }, { "Shift", Key.LeftShift }, { "Ctrl", Key.LeftCtrl }, { "Control", Key.LeftCtrl },
            { "Alt", Key.LeftAlt }, { "Up", Key.UpArrow }, { "Down", Key.DownArrow }, { "Left", Key.LeftArrow }, { "Right", Key.RightArrow },
            { "PgUp", Key.PageUp }, { "PgDn", Key.PageDown }, { "Del", Key.Delete }, { "Ins", Key.Insert },
        };

        /// <summary>A key by its name ("Escape", "W", "F10", "Space", "1", "Numpad4"), case aside.</summary>
        static bool fKey(string psName, out Key peKey)
        {
            psName = psName.Trim();
            if (msOKeyNames.TryGetValue(psName, out peKey)) return true;
            if (psName.Length == 1 && psName[0] >= '0' && psName[0] <= '9') psName = "Digit" + psName;
            if (Enum.TryParse(psName, true, out peKey) && peKey != Key.None && Enum.IsDefined(typeof(Key), peKey)
                && !int.TryParse(psName, out _)) return true;
            return false;
        }
    }
}
