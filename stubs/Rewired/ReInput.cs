/*
 * Stand-in for the Rewired input library (not its maker's code), written from the calls the game's
 * scripts make. Players 0-3 each own joystick 0-3, player 4 is the keyboard. The host feeds it:
 * PressButton / PressNegative for one frame, SetAxis until changed, Connect / Disconnect for
 * joysticks; EndFrame clears the frame's presses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Joystick
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(int controllerId, ControllerType controllerType)
        {
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }

        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }

    public class Joystick
    {
        public Joystick(int id)
        {
            this.id = id;
        }

        public int id { get; }
        public bool supportsVibration = true;
        public bool isConnected = true;

        /// <summary>Motor levels and the time each lasts until (0: until stopped).</summary>
        public float LeftMotor, RightMotor, LeftUntil, RightUntil;

        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            SetVibration(leftMotorLevel, rightMotorLevel, 0f, 0f);
        }

        /// <summary>
        /// This stub only records the levels and the times they end so that Vibration can read them
        /// back; Rewired sends them to the device's motors.
        /// </summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel, float leftMotorDuration, float rightMotorDuration)
        {
            LeftMotor = leftMotorLevel;
            RightMotor = rightMotorLevel;
            LeftUntil = leftMotorDuration > 0f ? Time.time + leftMotorDuration : 0f;
            RightUntil = rightMotorDuration > 0f ? Time.time + rightMotorDuration : 0f;
        }

        public void StopVibration()
        {
            LeftMotor = RightMotor = LeftUntil = RightUntil = 0f;
        }

        /// <summary>The strongest motor still running now.</summary>
        public float Vibration
        {
            get
            {
                float left = LeftUntil == 0f || Time.time < LeftUntil ? LeftMotor : 0f;
                float right = RightUntil == 0f || Time.time < RightUntil ? RightMotor : 0f;
                return Mathf.Max(left, right);
            }
        }
    }

    public class Player
    {
        readonly HashSet<string> pressed = new HashSet<string>();
        readonly HashSet<string> negativePressed = new HashSet<string>();
        readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public ControllerHelper controllers { get; }

        public class ControllerHelper
        {
            readonly Player player;

            internal ControllerHelper(Player player)
            {
                this.player = player;
            }

            public IList<Joystick> Joysticks
            {
                get { return ReInput.joysticks.Where(j => j.isConnected && j.id == player.id).ToList(); }
            }
        }

        bool HasInput { get { return id == ReInput.KeyboardPlayer || controllers.Joysticks.Count > 0; } }

        public float GetAxis(string action)
        {
            // Returns the value last given to SetAxis, or zero when the player has neither the
            // keyboard slot nor a connected joystick; Rewired reads axes from the player's mapped
            // controllers.
            return HasInput && axes.TryGetValue(action, out float v) ? v : 0f;
        }

        public bool GetButtonDown(string action)
        {
            // Presses here come only from PressButton and last until EndFrame, whereas Rewired
            // detects them from the controller.
            return HasInput && pressed.Contains(action);
        }

        public bool GetNegativeButtonDown(string action)
        {
            return HasInput && negativePressed.Contains(action);
        }

        public void PressButton(string action)
        {
            pressed.Add(action);
        }

        public void PressNegative(string action)
        {
            negativePressed.Add(action);
        }

        public void SetAxis(string action, float value)
        {
            axes[action] = value;
        }

        internal void EndFrame()
        {
            pressed.Clear();
            negativePressed.Clear();
        }
    }

    public static class ReInput
    {
        public const int KeyboardPlayer = 4;
        internal static readonly List<Joystick> joysticks = new List<Joystick>();
        static readonly List<Player> playerList = new List<Player>();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public class PlayerHelper
        {
            public int playerCount { get { return playerList.Count; } }

            public Player GetPlayer(int playerId)
            {
                return playerList[playerId];
            }
        }

        public class ControllerHelper
        {
            public int joystickCount { get { return joysticks.Count(j => j.isConnected); } }

            public int GetControllerCount(ControllerType type)
            {
                return type == ControllerType.Joystick ? joystickCount : 1;
            }
        }

        /// <summary>Host: five players, the first <paramref name="connected"/> joysticks plugged in.</summary>
        public static void Reset(int connected)
        {
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
            playerList.Clear();
            joysticks.Clear();
            for (int i = 0; i <= KeyboardPlayer; i++)
            {
                playerList.Add(new Player(i));
            }
            for (int i = 0; i < KeyboardPlayer; i++)
            {
                joysticks.Add(new Joystick(i) { isConnected = i < connected });
            }
        }

        public static Joystick GetJoystick(int id)
        {
            return joysticks[id];
        }

        public static void Connect(int id)
        {
            joysticks[id].isConnected = true;
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(id, ControllerType.Joystick));
        }

        public static void Disconnect(int id)
        {
            joysticks[id].isConnected = false;
            joysticks[id].StopVibration();
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(id, ControllerType.Joystick));
        }

        public static void EndFrame()
        {
            foreach (Player p in playerList)
            {
                p.EndFrame();
            }
        }
    }
}
