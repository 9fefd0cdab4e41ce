// Stand-in for the Rewired input plug-in: one player (id 0) whose actions ("Cross", "xaxis"...) take their button and
// axis state from the device side below (the game's start feeds it), joysticks that connect and disconnect with
// Rewired's events and keep their vibration, and the UI input module that drives the EventSystem from the actions.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name; this.controllerId = controllerId; this.controllerType = controllerType;
        }
        public string name { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }
    }

    public class Controller
    {
        internal int lastDownFrame = -1;
        internal Controller(int id, string name, ControllerType type) { this.id = id; this.name = name; this.type = type; isConnected = true; }
        public int id { get; private set; }
        public string name { get; private set; }
        public ControllerType type { get; private set; }
        public bool isConnected { get; internal set; }
        // True on the frame a button of this controller went down (the device side presses through the player).
        public bool GetAnyButtonDown() { return lastDownFrame == Time.frameCount; }
    }

    public class Joystick : Controller
    {
        readonly float[] level = new float[2], until = { float.PositiveInfinity, float.PositiveInfinity };
        internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick) { }

        public void SetVibration(float leftMotorValue, float rightMotorValue) { SetVibration(0, leftMotorValue); SetVibration(1, rightMotorValue); }
        public void SetVibration(float leftMotorValue, float rightMotorValue, float leftMotorDuration, float rightMotorDuration)
        {
            SetVibration(0, leftMotorValue, leftMotorDuration); SetVibration(1, rightMotorValue, rightMotorDuration);
        }
        public void SetVibration(int motorIndex, float motorLevel) { SetVibration(motorIndex, motorLevel, 0f); }
        // A duration of 0 or less vibrates until changed; otherwise the motor stops after that many (unscaled) seconds.
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (motorIndex < 0 || motorIndex >= level.Length) return;
            level[motorIndex] = Mathf.Clamp01(motorLevel);
            until[motorIndex] = duration > 0 ? Time.unscaledTime + duration : float.PositiveInfinity;
        }
        public void StopVibration() { for (int i = 0; i < level.Length; i++) level[i] = 0; }
        public float GetVibration(int motorIndex) { return Time.unscaledTime < until[motorIndex] ? level[motorIndex] : 0f; }
    }

    public class Player
    {
        class Action { public int downFrame = -1, upFrame = -1; public float axis; }
        readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
        int seenFrame;

        internal Player(int id, string name) { this.id = id; this.name = name; controllers = new ControllerHelper(); }
        public int id { get; private set; }
        public string name { get; private set; }
        public ControllerHelper controllers { get; private set; }

        Action Get(string action)
        {
            if (Time.frameCount < seenFrame) actions.Clear(); // the engine was reset: frames count from 0 again
            seenFrame = Time.frameCount;
            Action a;
            if (!actions.TryGetValue(action, out a)) actions[action] = a = new Action();
            return a;
        }
        static bool Held(Action a, int f) { return a.downFrame >= 0 && a.downFrame <= f && (a.upFrame < a.downFrame || f < a.upFrame); }

        public bool GetButton(string actionName) { return Held(Get(actionName), Time.frameCount); }
        public bool GetButtonDown(string actionName) { return Get(actionName).downFrame == Time.frameCount; }
        public float GetAxis(string actionName) { return Get(actionName).axis; }
        public bool GetAnyButtonDown() { foreach (Action a in actions.Values) if (a.downFrame == Time.frameCount) return true; return false; }

        // ---- The device's part (not Rewired's API): the game's start feeds the player's actions with these. ----
        // Each takes effect on the next frame that runs (Time.frameCount + 1): GetButtonDown is true on that frame only.
        // PressButton: down for that one frame (up on the next). HoldButton: down until ReleaseButton.
        // SetAxis: the action's axis value from that moment until set again.
        public void PressButton(string actionName) { int f = Time.frameCount + 1; Down(actionName, f); Get(actionName).upFrame = f + 1; }
        public void HoldButton(string actionName) { int f = Time.frameCount + 1; if (!Held(Get(actionName), f)) Down(actionName, f); Get(actionName).upFrame = -1; }
        public void ReleaseButton(string actionName)
        {
            Action a = Get(actionName);
            int f = Time.frameCount + 1;
            if (Held(a, f)) a.upFrame = Math.Max(f, a.downFrame + 1);
        }
        public void SetAxis(string actionName, float value) { Get(actionName).axis = Mathf.Clamp(value, -1f, 1f); }
        void Down(string actionName, int frame)
        {
            Get(actionName).downFrame = frame;
            Controller c = controllers.joystickCount > 0 ? (Controller)controllers.Joysticks[0] : null;
            if (c != null) { c.lastDownFrame = frame; ReInput.lastActive = c; }
        }

        public class ControllerHelper
        {
            readonly List<Joystick> joysticks = new List<Joystick>();
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
            public int joystickCount { get { return joysticks.Count; } }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                Joystick j = controller as Joystick;
                if (j == null || !j.isConnected || joysticks.Contains(j)) return;
                if (removeFromOtherPlayers) foreach (Player p in ReInput.players.Players) p.controllers.joysticks.Remove(j);
                joysticks.Add(j);
            }
            public bool RemoveController(ControllerType controllerType, int controllerId)
            {
                return controllerType == ControllerType.Joystick && joysticks.RemoveAll(j => j.id == controllerId) > 0;
            }
        }
    }

    public static class ReInput
    {
        static readonly List<Player> playerList = new List<Player> { new Player(0, "Player0") };
        static readonly List<Joystick> joystickList = new List<Joystick>();
        static int nextJoystickId;
        internal static Controller lastActive;

        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public class PlayerHelper
        {
            public IList<Player> Players { get { return playerList.AsReadOnly(); } }
            public Player GetPlayer(int playerId) { return playerList.Find(p => p.id == playerId); }
        }

        public class ControllerHelper
        {
            public IList<Joystick> Joysticks { get { return joystickList.AsReadOnly(); } }
            public Joystick GetJoystick(int joystickId) { return joystickList.Find(j => j.id == joystickId); }
            public Controller GetLastActiveController() { return lastActive; }
        }

        // ---- The device's part (not Rewired's API): plugging controllers in and out. ----
        // A joystick plugged in goes to player 0 when that player has none (Rewired's auto-assignment), then
        // ControllerConnectedEvent is raised; unplugging removes it from its player, then raises ControllerDisconnectedEvent.
        public static Joystick ConnectJoystick(string name)
        {
            Joystick j = new Joystick(nextJoystickId++, name);
            joystickList.Add(j);
            if (playerList[0].controllers.joystickCount == 0) playerList[0].controllers.AddController(j, true);
            if (ControllerConnectedEvent != null) ControllerConnectedEvent(new ControllerStatusChangedEventArgs(name, j.id, ControllerType.Joystick));
            return j;
        }
        public static void DisconnectJoystick(Joystick joystick)
        {
            if (!joystickList.Remove(joystick)) return;
            joystick.isConnected = false;
            if (lastActive == joystick) lastActive = null;
            foreach (Player p in playerList) p.controllers.RemoveController(ControllerType.Joystick, joystick.id);
            if (ControllerDisconnectedEvent != null) ControllerDisconnectedEvent(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
        }
    }
}

namespace Rewired.Integration.UnityUI
{
    // Sends move, submit and cancel to the EventSystem's selected object from the players' actions, as Unity's
    // standalone module does (a held direction repeats after repeatDelay, then inputActionsPerSecond times a second).
    // The action names are the ones the game's scene gives the module.
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        public int[] RewiredPlayerIds = { 0 };
        public string horizontalAxis = "horizontal", verticalAxis = "vertical", submitButton = "Cross", cancelButton = "Circle";
        public float inputActionsPerSecond = 10f, repeatDelay = 0.5f;
        int consecutiveMoves;
        float nextMoveTime;
        MoveDirection lastDir = MoveDirection.None;

        IEnumerable<Player> Players()
        {
            foreach (int id in RewiredPlayerIds) { Player p = ReInput.players.GetPlayer(id); if (p != null) yield return p; }
        }

        // Activating selects what was selected, else the system's first selected object; deactivating clears it.
        public override void ActivateModule()
        {
            EventSystem es = eventSystem;
            if (es == null) return;
            GameObject toSelect = es.currentSelectedGameObject;
            if (toSelect == null) toSelect = es.firstSelectedGameObject;
            es.SetSelectedGameObject(toSelect);
        }
        public override void DeactivateModule()
        {
            EventSystem es = eventSystem;
            if (es != null) es.SetSelectedGameObject(null);
        }

        public override void Process()
        {
            EventSystem es = eventSystem;
            if (es == null || !es.sendNavigationEvents) return;
            if (!SendMove(es)) SendSubmitCancel(es);
        }

        bool SendMove(EventSystem es)
        {
            Vector2 v = Vector2.zero;
            foreach (Player p in Players()) { v.x += p.GetAxis(horizontalAxis); v.y += p.GetAxis(verticalAxis); }
            MoveDirection dir = v.sqrMagnitude < 0.36f ? MoveDirection.None
                : Mathf.Abs(v.x) > Mathf.Abs(v.y) ? (v.x > 0 ? MoveDirection.Right : MoveDirection.Left)
                : (v.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            if (dir == MoveDirection.None) { consecutiveMoves = 0; lastDir = dir; return false; }
            if (dir == lastDir && Time.unscaledTime < nextMoveTime) return false;
            if (dir != lastDir) consecutiveMoves = 0;
            lastDir = dir;
            nextMoveTime = Time.unscaledTime + (consecutiveMoves == 0 ? repeatDelay : 1f / inputActionsPerSecond);
            consecutiveMoves++;
            AxisEventData data = new AxisEventData(es) { moveVector = v, moveDir = dir };
            ExecuteEvents.Execute(es.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
            return data.used;
        }

        void SendSubmitCancel(EventSystem es)
        {
            GameObject target = es.currentSelectedGameObject;
            if (target == null) return;
            bool submit = false, cancel = false;
            foreach (Player p in Players()) { submit |= p.GetButtonDown(submitButton); cancel |= p.GetButtonDown(cancelButton); }
            if (submit) ExecuteEvents.Execute(target, new BaseEventData(es), ExecuteEvents.submitHandler);
            if (cancel) ExecuteEvents.Execute(target, new BaseEventData(es), ExecuteEvents.cancelHandler);
        }
    }
}
