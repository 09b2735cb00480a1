/*
 * The host: starts the game as the player would (base object, then the first scene), runs the
 * frame loop on scripted input and prints the game's log and, on request, what is on screen.
 * Script lines, one event each:
 *   <frame> p<N> <Action>        press player N's button for that frame
 *   <frame> p<N> -<Action>       its negative side for that frame
 *   <frame> p<N> <Axis> <value>  hold an axis from that frame on
 *   <frame> key <KeyCode>        press a keyboard key for that frame
 *   <frame> disconnect <N>       unplug joystick N (connect <N> plugs it back)
 *   <frame> screen               print what is on screen
 *   <frame> quit                 end the run
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Runs the game one frame at a time from a script and logs what happens. The constructor
    /// resets the shared engine, input, achievement and menu state, seeds the random generator and
    /// loads the first track. Play and Wait both advance through Step, and PrintScreen writes out
    /// the visible UI and the cars. A frame's script events are applied before that frame runs, so
    /// the game reads a press during the frame it names. Frame is both the script clock and the
    /// prefix on every log line, and Over stops all further stepping.
    /// </summary>
    public class Game
    {
        readonly TextWriter output;

        public int Frame { get; private set; }
        public bool Over { get; private set; }

        public Game(TextWriter output, int seed = 1, int joysticks = 4)
        {
            this.output = output;
            // All of this state is static and reset here, so a second Game in the same process
            // starts like the first, and the same seed repeats the same random choices.
            Engine.Reset();
            ReInput.Reset(joysticks);
            Steamworks.SteamUserStats.Reset();
            UnityEngine.Random.InitState(seed);
            MenuData.ListPlayers = new List<Player>();
            MenuData.LoadFromData = false;
            MenuData.LoadToRace = false;
            MenuData.TutorialControllerIndex = 0;
            MenuData.TutorialReturnScene = null;
            // The sink reads Frame as each line is written, and Step increments Frame only after
            // Engine.Frame, so lines logged during the first frame carry [0].
            Debug.Sink = line => output.WriteLine("[" + Frame + "] " + line);
            // Each scene name maps to a builder callback; the base is built before the first load
            // because the menu reads the track list from BaseInfo.
            Engine.RegisterScene("hippodrome", () => Scenes.BuildTrack("hippodrome"));
            Engine.RegisterScene("desert city", () => Scenes.BuildTrack("desert city"));
            Engine.RegisterScene("tutorial", Scenes.BuildTutorial);
            Scenes.BuildBase();
            Engine.LoadSceneNow("hippodrome");
        }

        /// <summary>Plays the script's events up to its last frame (frames count from the start of the run).</summary>
        public void Play(string script)
        {
            // Text after '#' is dropped, and each line splits into at most three fields so an axis
            // event keeps its value with the axis: "40 p1 Steer -0.5" gives ["40", "p1", "Steer
            // -0.5"].
            List<string[]> events = script.Split('\n')
                .Select(l => l.Split('#')[0].Trim())
                .Where(l => l.Length > 0)
                .Select(l => l.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries))
                .ToList();
            // With no events the loop still runs the current frame once. Events for frames before
            // the current Frame never match and are skipped.
            int last = events.Count == 0 ? Frame : events.Max(e => int.Parse(e[0]));
            while (Frame <= last && !Over)
            {
                bool show = false;
                // Events for the same frame apply in script order; a screen event only marks the
                // frame for printing after it runs.
                foreach (string[] e in events.Where(e => int.Parse(e[0]) == Frame))
                {
                    show |= Apply(e);
                }
                // A quit stops before Step, so the quitting frame itself is never run.
                if (Over)
                {
                    break;
                }
                Step();
                if (show)
                {
                    // Step has already advanced Frame, so the dump is labelled with the frame just
                    // run.
                    PrintScreen(Frame - 1);
                }
            }
        }

        /// <summary>Runs frames with no input.</summary>
        public void Wait(int frames)
        {
            for (int i = 0; i < frames && !Over; i++)
            {
                Step();
            }
        }

        void Step()
        {
            // The engine frame runs before the end-of-frame input calls, so input applied for this
            // frame is in place while the game reads it.
            Engine.Frame();
            Input.EndFrame();
            ReInput.EndFrame();
            Frame++;
            // Frame is already incremented, so a quit asked for during frame 0 is logged as [1].
            if (Engine.QuitRequested)
            {
                output.WriteLine("[" + Frame + "] application quit");
                Over = true;
            }
        }

        /// <summary>
        /// Returns true only for a screen event. Every other known event acts at once and returns
        /// false, and an unknown one throws FormatException.
        /// </summary>
        bool Apply(string[] e)
        {
            string what = e.Length > 1 ? e[1] : string.Empty;
            string arg = e.Length > 2 ? e[2] : string.Empty;
            if (what == "screen")
            {
                return true;
            }
            if (what == "quit")
            {
                Over = true;
            }
            else if (what == "key")
            {
                // Enum.Parse is case-sensitive here and throws on a name that KeyCode lacks.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg));
            }
            else if (what == "disconnect")
            {
                ReInput.Disconnect(int.Parse(arg));
            }
            else if (what == "connect")
            {
                ReInput.Connect(int.Parse(arg));
            }
            else if (what.StartsWith("p"))
            {
                // The digits after "p" are the player id, so "p0" selects player 0.
                Rewired.Player player = ReInput.players.GetPlayer(int.Parse(what.Substring(1)));
                string[] parts = arg.Split(' ');
                // Two space-separated parts mean an axis value. The invariant culture parses "0.5"
                // the same under any locale.
                if (parts.Length == 2)
                {
                    player.SetAxis(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture));
                }
                else if (arg.StartsWith("-"))
                {
                    player.PressNegative(arg.Substring(1));
                }
                else
                {
                    player.PressButton(arg);
                }
            }
            else
            {
                throw new FormatException("Unknown script line: " + string.Join(" ", e));
            }
            return false;
        }

        // ---- the screen ----

        public void PrintScreen(int frame)
        {
            // Lists the active scene, visible non-empty texts with their line breaks shown as " |
            // ", visible images with their colours, the selected object, the weather line and
            // every initialized car.
            output.WriteLine("[" + frame + "] screen: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            foreach (Text text in Object.FindObjectsOfType<Text>().Where(Visible))
            {
                if (text.text.Length > 0)
                {
                    output.WriteLine("  text " + text.name + ": " + text.text.Replace("\n", " | "));
                }
            }
            foreach (Image image in Object.FindObjectsOfType<Image>().Where(Visible))
            {
                output.WriteLine("  image " + image.name + " " + image.color);
            }
            GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            output.WriteLine("  selected: " + (selected ? selected.name : "none"));
            // Rain is a Unity object, so this tests that it exists; the line reports whether it is
            // active and the race camera's colour blend.
            if (RaceControl.I.Rain)
            {
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  weather {0}: rain {1}, colour blend {2:0.00}", RaceControl.I.Weather, RaceControl.I.Rain.activeSelf ? "on" : "off", RaceControl.I.RaceCamera.GetComponent<AmplifyColorEffect>().BlendAmount));
            }
            foreach (Car car in Object.FindObjectsOfType<Car>().Where(c => c.isInitialized))
            {
                output.WriteLine("  " + Describe(car));
            }
        }

        /// <summary>
        /// Builds one line per car: the gear shown one-based, speed, laps and position against
        /// spline length, any state flags, and the joystick vibration only for controller indices 0
        /// to 3.
        /// </summary>
        public static string Describe(Car car)
        {
            List<string> flags = new List<string>();
            if (car.isStopped) flags.Add("stopped");
            if (car.isBraking) flags.Add("braking");
            if (car.isBrakingHard) flags.Add("hard-braking");
            if (car.hasSpun) flags.Add("spun");
            if (car.HasCrashed) flags.Add("crashed");
            if (car.FinishedRace) flags.Add("finished");
            if (car.draftingEffect.activeSelf) flags.Add("drafting");
            if (car.hornObject.activeSelf) flags.Add("horn");
            // When both sprays play, only "spray" is listed.
            if (car.rainSpray.isPlaying || car.lightRainSpray.isPlaying) flags.Add(car.rainSpray.isPlaying ? "spray" : "light-spray");
            string rumble = car.ControllerIndex >= 0 && car.ControllerIndex < 4 ? " vibration " + ReInput.GetJoystick(car.ControllerIndex).Vibration.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty;
            return string.Format(CultureInfo.InvariantCulture, "car {0} player {1}: gear {2} speed {3:0.0} laps {4} at {5:0.0}/{6:0.0} anchor {7} line {8:0.00}{9}{10}",
                car.PlayerNumber, car.ControllerIndex, car.Gear + 1, car.walker.Speed, car.LapsCompleted, car.walker.Position,
                car.DrivePath.SplineLength, car.walker.Anchor, car.controlMag, flags.Count > 0 ? " " + string.Join(" ", flags) : string.Empty, rumble);
        }

        // On screen: active, enabled, under enabled canvases, and not moved off the screen.
        static bool Visible(Graphic g)
        {
            if (!g.enabled)
            {
                return false;
            }
            // Only the vertical offset counts: the anchoredPositions of the graphic and of every
            // RectTransform above it are summed. A parent at y -700 hides its children on any
            // screen under 1400 pixels high. Any disabled Canvas on the way up hides the graphic.
            Vector2 offset = Vector2.zero;
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas && !canvas.enabled)
                {
                    return false;
                }
                if (t is RectTransform rect)
                {
                    offset += rect.anchoredPosition;
                }
            }
            return Mathf.Abs(offset.y) < Screen.height / 2f;
        }
    }
}
