/*
 * Drives two motion-platform devices from two background loops. A serial loop at about 90 Hz turns
 * pitch, roll and heave into four cylinder lengths and sends framed hex packets that carry a
 * CRC-16 XMODEM checksum. A socket loop at about 10 Hz sends surge moves through
 * SCN6_SocketCommunication. Game code writes targets into _currentModifier, which both loops read,
 * and the loops merge what they send into _lastSentModifier. Activate must run before anything
 * moves: each loop searches for its device, initializes it, then streams values. Quitting is
 * deferred through WantsToQuit so both loops can park their actuators and close connections before
 * Application.Quit is called again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// MotionVR and MotionVR+ device controller
    /// </summary>
    public class MotionVR_Manager : Singleton<MotionVR_Manager>
    {
        /// <summary>
        /// Disabled skips a device's loop body entirely. Optionnal lets port research give up after
        /// 15 seconds and logs open failures as warnings. Needed logs open failures as errors and
        /// keeps the MotionVR search going with no time limit.
        /// </summary>
        public enum Usage
        {
            Disabled,
            Optionnal,
            Needed
        }

        /// <summary>
        /// Usage state data related to MotionVR device
        /// </summary>
        public Usage motionVRUsage = Usage.Needed;

        /// <summary>
        /// Usage state data related to MotionVR+ device
        /// </summary>
        public Usage motionVRPlusUsage = Usage.Needed;

        /// <summary>
        /// Replaced by Activate whenever it is missing or its thread is no longer running.
        /// </summary>
        private ThreadController _motionVRThreadController;
        private SerialPort _serialPort_motionVR;

        /// <summary>
        /// While true, the MotionVR loop retries opening the serial port on every tick. The thread
        /// start, MotionVRCommunicationErrorCallback and RestartResearch_MotionVR set it.
        /// </summary>
        private bool _motionVRPortResearchEnabled;
        /// <summary>
        /// Times the research phase for the 15-second give-up rule. It is created when
        /// MotionVR_Thread starts, so RestartResearch_MotionVR needs that thread to have run first.
        /// </summary>
        private Stopwatch _motionVRPortResearchStopWatch;
        private bool _isMotionVRInitialized;
        private bool _isMotionVRInitializing;
        /// <summary>
        /// Times the 5-second neutral hold during initialization, and is reused as the 5-second
        /// parking timer during shutdown.
        /// </summary>
        private Stopwatch _motionVRInitializationStopWatch;
        private bool _isMotionVRConnected;
        /// <summary>
        /// Set by the MotionVR loop once its port is closed at shutdown. The surge loop's closure
        /// reads it to decide whether _shutdowned can become true.
        /// </summary>
        private bool _hasMotionVREndedItsClosure;

        private ThreadController _motionVRPlusThreadController;

        private bool _motionVRPlusPortResearchEnabled;
        private Stopwatch _motionVRPlusPortResearchStopWatch;
        private bool _isMotionVRPlusInitialized;
        private bool _isMotionVRPlusInitializing;
        /// <summary>
        /// Most negative surge command allowed; GetMotionVRPlusValueFromDelta clamps to [_maxSurge,
        /// 0]. -10000 allows the full range unless GetMaxSurge reads an override.
        /// </summary>
        private int _maxSurge = -10000;
        /// <summary>
        /// Surge last sent to the device. A new move is sent only when the chosen surge differs
        /// from it, and emergency or flexible mode hold it.
        /// </summary>
        private float _lastSurgeValue = 0f;
        private bool _hasMotionVRPlusEndedItsClosure;
        /// <summary>
        /// Ensures the MotionVR+ close sequence is started only once even though the shutdown
        /// branch runs every tick.
        /// </summary>
        private bool _hasMotionVRPlusStartedItsClosure;

        /// <summary>
        /// Created lazily by the surge loop and set back to null when an emergency stop closes it.
        /// </summary>
        private SCN6_SocketCommunication SCN6SocketCommunication = null;

        /// <summary>
        /// Once set, SendModifiers and SendRawModifiers ignore new targets, and only
        /// MoveToEmergencyTop and MoveToEmergencyBottom change _currentModifier.
        /// </summary>
        private bool _emergencyStop;

        /// <summary>
        /// Snapshot returned by GetCurrentModifiers. Pitch, roll and heave come from the MotionVR
        /// loop and surge from the surge loop, each rebuilding the object while keeping the other's
        /// values.
        /// </summary>
        private LogicalModifiers _lastSentModifier;
        /// <summary>
        /// Target written from game code and read by both loops. It is replaced by a new object on
        /// each write rather than mutated.
        /// </summary>
        private LogicalModifiers _currentModifier;
        /// <summary>
        /// Exit condition for both loops, set only in OnApplicationQuit after shutdown has
        /// finished.
        /// </summary>
        private bool _stopThreads;

        /// <summary>
        /// _shutdownInProgress switches both loops into their parking and closing branches.
        /// _shutdowned is what finally lets WantsToQuit return true.
        /// </summary>
        private bool _shutdownInProgress;
        private bool _shutdowned;

        /// <summary>
        /// When true and manual control is off, MotionVR follows the StaticVR centre of gravity and
        /// surge holds its last value.
        /// </summary>
        public bool flexibleModeEnabled;

        /// <summary>
        /// Takes precedence over flexible mode in both loops and uses the input cached by Update.
        /// </summary>
        public bool manualControlEnabled;

        public bool verbose = true;

        [Header("Settings")]
        public float MaxPitchAmplitude = 24;
        public float MaxRollAmplitude = 24;
        /// <summary>
        /// Full heave travel in the same length units as the cylinder sizes. Heave of ±1 moves
        /// every cylinder by half of this value.
        /// </summary>
        public float MaxHeaveAmplitude = 0.15f;
        /// <summary>
        /// Useless for now
        /// </summary>
        [Tooltip("Useless for now")]
        public float MaxSurgeAmplitude = 0.1f;

        /// <summary>
        /// Written only at the end of MoveFactors; ApplyFactors scales by the per-axis factors.
        /// </summary>
        [Header("Factors")]
        [Range(0f, 1f)]
        public float _factorGlobal = 0.25f;

        /// <summary>
        /// Global factor.
        /// </summary>
        public static float FactorGlobal
        {
            get { return Instance._factorGlobal; }
            set { Instance._factorGlobal = value; }
        }

        [Range(0f, 1f)]
        public float _factorFront = 0.25f;

        /// <summary>
        /// Front axis factor.
        /// </summary>
        public static float FactorFront
        {
            get { return Instance._factorFront; }
            set { Instance._factorFront = value; }
        }

        [Range(0f, 1f)]
        public float _factorRear = 0.25f;

        /// <summary>
        /// Rear axis factor.
        /// </summary>
        public static float FactorRear
        {
            get { return Instance._factorRear; }
            set { Instance._factorRear = value; }
        }

        [Range(0f, 1f)]
        public float _factorLeft = 0.25f;

        /// <summary>
        /// Left axis factor.
        /// </summary>
        public static float FactorLeft
        {
            get { return Instance._factorLeft; }
            set { Instance._factorLeft = value; }
        }

        [Range(0f, 1f)]
        public float _factorRight = 0.25f;

        /// <summary>
        /// Right axis factor.
        /// </summary>
        public static float FactorRight
        {
            get { return Instance._factorRight; }
            set { Instance._factorRight = value; }
        }

        [Range(0f, 1f)]
        public float _factorTop = 0.25f;

        /// <summary>
        /// Top axis factor.
        /// </summary>
        public static float FactorTop
        {
            // Effective top factor is capped by the configured maximal heave factor, clamped to
            // [0, 1]. With _factorTop 0.8 and maximalHeaveFactor 0.3 the getter gives 0.3; with
            // maximalHeaveFactor 1.5 it gives 0.8. The setter stores the uncapped value, so a
            // later config change can raise the result again.
            get { return Mathf.Min(Instance._factorTop, Mathf.Clamp(PlatformsConfiguration.Singleton.maximalHeaveFactor, 0, 1)); }
            set { Instance._factorTop = value; }
        }

        [Range(0f, 1f)]
        public float _factorBottom = 0.25f;

        /// <summary>
        /// Bottom axi factor.
        /// </summary>
        public static float FactorBottom
        {
            // Same cap as FactorTop, applied to downward heave.
            get { return Mathf.Min(Instance._factorBottom, Mathf.Clamp(PlatformsConfiguration.Singleton.maximalHeaveFactor, 0, 1)); }
            set { Instance._factorBottom = value; }
        }

        /// <summary>
        /// First surge position sent while MotionVR+ initializes. It also sets the wait after that
        /// move: 5000 × value milliseconds, so 0.4 waits 2000 ms, and 0 skips the move.
        /// </summary>
        [Range(0f, 1f)]
        public float MotionVRPlusStartSurge = 0.0f;

        [Range(0f, 1f)]
        public float _factorSurge = 1f;

        /// <summary>
        /// Surge axis factor.
        /// </summary>
        public static float FactorSurge
        {
            get { return Instance._factorSurge; }
            set { Instance._factorSurge = value; }
        }

        /// <summary>
        /// Subscribes to wantsToQuit so quitting can be delayed until the devices are parked.
        /// Configuration is loaded here because FactorTop, FactorBottom and the save on quit read
        /// PlatformsConfiguration.Singleton.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Application.wantsToQuit += WantsToQuit;

            // If singleton null, load config from file
            if (PlatformsConfiguration.Singleton == null)
                PlatformsConfiguration.LoadFromFile();

            _stopThreads = false;
            _currentModifier = new LogicalModifiers(0f, 0f, 0f);

            _isMotionVRInitialized = false;
            _isMotionVRInitializing = false;
            _isMotionVRConnected = false;

            _isMotionVRPlusInitialized = false;
            _isMotionVRPlusInitializing = false;

            SCN6_SocketCommunication.ResetLogs();

            // Reads the surge override before any thread can send surge commands.
            GetMaxSurge();
        }

        /// <summary>
        /// Unity's Input API is read here on the main thread and cached in a static field, so the
        /// device loops never touch Input themselves.
        /// </summary>
        void Update()
        {
            _logicalModifiersFromInputs = GetModifiersFromInputs();
        }

        /// <summary>
        /// Reads an integer surge limit from streaming assets. If the file is absent, it writes
        /// "-5000" for later runs, but this run keeps -10000. An unparsable file also leaves
        /// -10000, and a failed write is only logged.
        /// </summary>
        private void GetMaxSurge()
        {
            string overridePath = Application.streamingAssetsPath + "/SCN6/override_max_surge.cfg";
            if (File.Exists(overridePath))
            {
                if (int.TryParse(File.ReadAllText(overridePath), out int maxSurge))
                {
                    _maxSurge = maxSurge;
                    Debug.Log($"[MotionVR] MotionVR+ actuator max surge clamped to {this._maxSurge}");
                }
                else
                {
                    Debug.LogWarning($"[MotionVR] {overridePath} file found but maximum surge override cannot be parsed from it.");
                }
            }
            else
            {
                try
                {
                    File.WriteAllText(overridePath, "-5000");
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Enable all threads. Can be called multiple times.
        /// </summary>
        public static void Activate()
        {
            // MotionVR (motion still) thread
            if (Instance._motionVRThreadController == null || !Instance._motionVRThreadController.IsRunning())
            {
                // Each controller gets its own thread. A new thread restarts that device's port
                // research from scratch.
                Instance._motionVRThreadController = ThreadController.Instantiate(Instance.transform, "MotionVR_ThreadController");
                Instance._motionVRThreadController.StartThread(Instance.MotionVR_Thread);
            }

            // MotionVR+ (surge) thread
            if (Instance._motionVRPlusThreadController == null || !Instance._motionVRPlusThreadController.IsRunning())
            {
                Instance._motionVRPlusThreadController = ThreadController.Instantiate(Instance.transform, "MotionVRPlus_ThreadController");
                Instance._motionVRPlusThreadController.StartThread(Instance.MotionVRPlus_Thread);
            }
        }

        /// <summary>
        /// Send 3D modifiers in regards to the active factors.
        /// </summary>
        /// <param name="modifiers"></param>
        public static void SendModifiers(LogicalModifiers modifiers)
        {
            if (Instance._emergencyStop) return;
            // Factors are applied at call time, so a later factor change only affects the next
            // call.
            Instance._currentModifier = ApplyFactors(modifiers);
        }

        /// <summary>
        /// Send the 4 axes linear actuators logical values.
        /// </summary>
        /// <param name="modifiers"></param>
        public static void SendRawModifiers(LogicalModifiers modifiers)
        {
            if (Instance._emergencyStop)
                return;
            // Stored without factors, but the MotionVR loop still turns pitch, roll and heave into
            // cylinder lengths through GetCylinderSize.
            Instance._currentModifier = modifiers;
        }

        public static LogicalModifiers ApplyFactors(LogicalModifiers modifiers)
        {
            // Negative values use the first factor and the rest use the second. Pitch -0.8 with
            // FactorRear 0.25 gives -0.2; pitch 0.8 with FactorFront 0.5 gives 0.4. Negative surge
            // is scaled by 0, so it becomes 0.
            float ApplyFactor(float value, float factorMin, float factorMax)
            {
                if (value < 0)
                {
                    return value * factorMin;
                }

                return value * factorMax;
            }

            return new LogicalModifiers(
                ApplyFactor(modifiers.Pitch, FactorRear, FactorFront),
                ApplyFactor(modifiers.Roll, FactorLeft, FactorRight),
                ApplyFactor(modifiers.Heave, FactorBottom, FactorTop),
                ApplyFactor(modifiers.Surge, 0f, FactorSurge)
            );
        }

        /// <summary>
        /// Get 4 axes linear actuator logical values.
        /// </summary>
        public static LogicalModifiers GetCurrentModifiers()
        {
            // Uses Unity's object truth test so a destroyed or absent instance gives a zero
            // snapshot, as does a snapshot no loop has written yet.
            return !Instance || Instance._lastSentModifier == null ? new LogicalModifiers(0, 0, 0, 0) : Instance._lastSentModifier;
        }

        /// <summary>
        /// Restart MotionVR port research.
        /// </summary>
        public static void RestartResearch_MotionVR()
        {
            // The stopwatch exists only after MotionVR_Thread has started.
            Instance._motionVRPortResearchStopWatch.Restart();
            Instance._motionVRPortResearchEnabled = true;
        }

        /// <summary>
        /// Restart MotionVR+ port research.
        /// </summary>
        public static void RestartResearch_MotionVRPlus()
        {
            Instance._motionVRPlusPortResearchStopWatch.Restart();
            Instance._motionVRPlusPortResearchEnabled = true;
        }

        /// <summary>
        /// Return the state of the MotionVR device.
        /// </summary>
        public static State GetState_MotionVR()
        {
            // Order decides overlaps: an active search reports Searching even while connected.
            // Running needs connection, no search and completed initialization. A connected device
            // that is neither initializing nor initialized falls through to Disabled.
            if (!Instance) return State.Searching;

            if (Instance.motionVRUsage == Usage.Disabled)
                return State.Disabled;

            if (!Instance._isMotionVRConnected && !Instance._motionVRPortResearchEnabled)
                return State.Disconnected;

            if (Instance._motionVRPortResearchEnabled)
                return State.Searching;

            if (Instance._isMotionVRInitializing)
                return State.Initializing;

            if (Instance._isMotionVRConnected && !Instance._motionVRPortResearchEnabled && Instance._isMotionVRInitialized)
                return State.Running;

            return State.Disabled;
        }

        /// <summary>
        /// Return the state of the MotionVR+ device.
        /// </summary>
        public static State GetState_MotionVRPlus()
        {
            if (!Instance) return State.Searching;

            if (Instance.motionVRPlusUsage == Usage.Disabled)
                return State.Disabled;

            // No connection object exists before the first initialization attempt or after an
            // emergency stop closes it.
            if (Instance.SCN6SocketCommunication == null) return State.Disconnected;

            // Once research has ended, anything other than a running connection counts as
            // disconnected. During research the connection's own state is reported.
            if (!Instance._motionVRPlusPortResearchEnabled && Instance.SCN6SocketCommunication.State != State.Running) return State.Disconnected;

            if (Instance._isMotionVRPlusInitializing)
                return State.Initializing;

            return Instance.SCN6SocketCommunication.State;
        }

        /// <summary>
        /// Smoothly set all axis factors to a given value.
        /// </summary>
        public static void SetFactorPreset(float percentage)
        {
            // Stopping the previous coroutine keeps only one interpolation writing the factors.
            // StartCoroutine requires the main thread.
            if (Instance._moveFactorsCoroutine != null)
            {
                Instance.StopCoroutine(Instance._moveFactorsCoroutine);
            }

            Instance._moveFactorsCoroutine = Instance.StartCoroutine(Instance.MoveFactors(percentage));
        }



        /// <summary>
        /// Inform the Manager that an emergency stop has occurred. The actuators will be blocked, you can force movement with MoveToEmergencyTop and MoveToEmergencyBottom
        /// </summary>
        public static void SetEmergencyStop()
        {
            Instance._emergencyStop = true;
        }

        /// <summary>
        /// Force MotionVR to go to the top position
        /// </summary>
        public static void MoveToEmergencyTop()
        {
            if (Instance._emergencyStop)
            {
                // SendModifiers is blocked during an emergency stop, so this writes
                // _currentModifier directly at slow speed (0.02). The loop only sends it while
                // manual and flexible modes are off.
                Instance.SendInitToMotionVR(0.02f);
                Instance._currentModifier = new LogicalModifiers(0, 0, 1, Instance._currentModifier.Surge);
            }
        }

        /// <summary>
        /// Force MotionVR to go to the bottom position
        /// </summary>
        public static void MoveToEmergencyBottom()
        {
            if (Instance._emergencyStop)
            {
                Instance.SendInitToMotionVR(0.02f);
                Instance._currentModifier = new LogicalModifiers(0, 0, -1, Instance._currentModifier.Surge);
            }
        }

        /// <summary>
        /// Return a boolean that indicate if the system is in emergency stop state
        /// </summary>
        public static bool IsEmergencyStop()
        {
            return Instance && Instance._emergencyStop;
        }

        /// <summary>
        /// Return modifiers from keyboard and joystick inputs.
        /// </summary>
        public static LogicalModifiers GetModifiersFromInputs()
        {
            // Vertical axis drives pitch and Horizontal drives roll. Heave is -1 when minus or
            // button 4 is held, which wins over plus or button 5 (+1). Surge is 1 while divide or
            // button 3 is held.
            return new LogicalModifiers(
                Input.GetAxisRaw("Vertical"),
                Input.GetAxisRaw("Horizontal"),
                ((Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.JoystickButton4)) ? (-1f) : ((Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.JoystickButton5)) ? (1f) : 0f)),
                ((Input.GetKey(KeyCode.KeypadDivide) || Input.GetKey(KeyCode.JoystickButton3)) ? (1f) : (0f))
            );
        }

        static LogicalModifiers _logicalModifiersFromInputs = new LogicalModifiers(0, 0, 0, 0);

        public static LogicalModifiers GetModifiersFromStaticVR()
        {
            Vector2 cog = StaticVR_Manager.GetClampedCoG();
            // The centre of gravity's y feeds pitch and x feeds roll; heave and surge stay zero.
            return new LogicalModifiers(cog.y, cog.x, 0, 0);
        }

        /// <summary>
        /// Return true if initialization is in progress.
        /// </summary>
        public static bool IsInitializationInProgress()
        {
            return Instance._isMotionVRInitializing || Instance._isMotionVRPlusInitializing;
        }

        /// <summary>
        /// Return true if shutdown is in progress.
        /// </summary>
        public static bool IsShutdownInProgress()
        {
            return Instance._shutdownInProgress || Instance._shutdowned;
        }

        /// <summary>
        /// Per tick: search for the serial port, then initialize with a 5-second neutral hold at
        /// slow speed, then stream the pose chosen by mode. During shutdown it parks the cylinders
        /// at their minimum, closes the port after 5 seconds and requests quit. Paced to roughly 90
        /// ticks per second.
        /// </summary>
        void MotionVR_Thread()
        {
            if (verbose) UnityEngine.Debug.Log("[MotionVR] Thread started !");

            Stopwatch timer = new Stopwatch();
            timer.Start();

            _motionVRPortResearchEnabled = true;
            _motionVRPortResearchStopWatch = new Stopwatch();
            _motionVRPortResearchStopWatch.Start();

            while (!_stopThreads)
            {
                bool hasBeenExecuted = true;

                if (motionVRUsage != Usage.Disabled)
                {
                    // Open port if not opened
                    if (_motionVRPortResearchEnabled)
                    {
                        if (_serialPort_motionVR == null || !_serialPort_motionVR.IsOpen)
                        {
                            // The port number is fixed at COM8. After a reconnect of an
                            // already-initialized device, full speed is re-sent because the
                            // initialization branch will not run again.
                            _serialPort_motionVR = OpenSerialPort_MotionVR(8);
                            if (_isMotionVRInitialized)
                            {
                                SendInitToMotionVR(1f);
                            }
                        }
                    }

                    if (_serialPort_motionVR != null)
                    {
                        if (!_isMotionVRInitialized)
                        {
                            if (!_isMotionVRInitializing)
                            {
                                // The first tick with an open port starts initialization: slow
                                // speed, then a neutral pose. Later ticks repeat the neutral pose
                                // until 5 seconds have passed.
                                _motionVRInitializationStopWatch = new Stopwatch();
                                _motionVRInitializationStopWatch.Start();
                                _isMotionVRInitializing = true;

                                SendInitToMotionVR(0.02f);
                                SendDataToMotionVR(new LogicalModifiers(0f, 0f, 0f));
                            }
                            else
                            {
                                // Trying to initialize the platform
                                if (!_isMotionVRInitializing || !(_motionVRInitializationStopWatch.Elapsed.TotalSeconds >= 5d))
                                    SendDataToMotionVR(new LogicalModifiers(0f, 0f, 0f));
                                else
                                {
                                    // After the hold, the device is marked initialized and
                                    // switched to full speed (1.0) for normal streaming.
                                    _isMotionVRInitialized = true;
                                    _isMotionVRInitializing = false;
                                    _motionVRInitializationStopWatch.Stop();

                                    // Restore state
                                    if (!_serialPort_motionVR.IsOpen) _serialPort_motionVR = OpenSerialPort_MotionVR(8);
                                    SendInitToMotionVR(1f);
                                }
                            }
                        }
                        else
                        {
                            if (_shutdownInProgress)
                            {
                                // The initialization stopwatch was stopped when initialization
                                // ended, so the first shutdown tick finds it idle and restarts it
                                // as the parking timer. All-zero raw lengths clamp up to the
                                // minimum of 512, retracting every cylinder at slow speed.
                                if (!_motionVRInitializationStopWatch.IsRunning)
                                {
                                    _motionVRInitializationStopWatch.Restart();
                                    if (!_serialPort_motionVR.IsOpen) _serialPort_motionVR = OpenSerialPort_MotionVR(8);
                                    SendInitToMotionVR(0.02f);
                                    SendRawDataToMotionVR(new int[4]);
                                }
                                else
                                {
                                    if (_motionVRInitializationStopWatch.Elapsed.TotalSeconds > 5)
                                    {
                                        if (_serialPort_motionVR != null && _serialPort_motionVR.IsOpen)
                                        {
                                            _serialPort_motionVR.Close();
                                        }
                                        _hasMotionVREndedItsClosure = true;
                                        // Shutdown is complete only if MotionVR+ has finished
                                        // closing or was never initialized. Application.Quit
                                        // re-enters WantsToQuit, which lets quitting proceed once
                                        // _shutdowned is true.
                                        _shutdowned = _isMotionVRPlusInitialized ? _hasMotionVRPlusEndedItsClosure : true;
                                        Application.Quit();
                                    }
                                    else
                                    {
                                        SendRawDataToMotionVR(new int[4]);
                                    }
                                }
                            }
                            else
                            {
                                // Source precedence: manual input, then StaticVR centre of
                                // gravity, then the target written by game code.
                                if (manualControlEnabled)
                                {
                                    SendDataToMotionVR(_logicalModifiersFromInputs);
                                }
                                else if (flexibleModeEnabled)
                                {
                                    SendDataToMotionVR(GetModifiersFromStaticVR());
                                }
                                else
                                {
                                    SendDataToMotionVR(_currentModifier);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null port means the open failed this tick; the message repeats every
                        // tick while research lasts.
                        if (_motionVRPortResearchEnabled && verbose)
                        {
                            if (motionVRUsage == Usage.Needed)
                                UnityEngine.Debug.LogError("[MotionVR] Can't open MotionVR port!");
                            else
                                UnityEngine.Debug.LogWarning("[MotionVR] Can't open MotionVR port!");
                        }
                        hasBeenExecuted = false;
                    }
                }

                // Research ends on any tick where the port existed or the device was disabled.
                // Otherwise it ends after 15 seconds for Disabled or Optionnal usage or a running
                // device. Under Needed with no port it keeps retrying.
                if (hasBeenExecuted || (_motionVRPortResearchEnabled && _motionVRPortResearchStopWatch.Elapsed.TotalSeconds > 15d && (motionVRUsage == Usage.Disabled || motionVRUsage == Usage.Optionnal || GetState_MotionVR() == State.Running)))
                {
                    _motionVRPortResearchEnabled = false;
                    if (_motionVRPortResearchStopWatch.IsRunning)
                    {
                        _motionVRPortResearchStopWatch.Stop();
                    }
                    if (!hasBeenExecuted && verbose)
                    {
                        UnityEngine.Debug.LogError("[MotionVR] Timeout! Research abort.");
                    }
                }

                // Replaces the snapshot written by SendDataToMotionVR with the current target,
                // surge included.
                _lastSentModifier = _currentModifier;

                // Targets about 11.1 ms per tick. With 4 ms already spent, it sleeps round(7.11) =
                // 7 ms.
                if (timer.ElapsedMilliseconds < (1000 / 90f))
                {
                    System.Threading.Thread.Sleep(Mathf.RoundToInt((1000 / 90f) - timer.ElapsedMilliseconds));
                }

                timer.Restart();
            }

            if (_serialPort_motionVR != null && _serialPort_motionVR.IsOpen)
            {
                _serialPort_motionVR.Close();
            }
        }
  
        /// <summary>
        /// The \\.\COM prefix is the Windows device path form that also works for port numbers
        /// above 9. The link is 19200 baud, 8 data bits, no parity, two stop bits, with RTS and DTR
        /// raised. Returns null on any failure, logging the full exception only when usage is
        /// Needed.
        /// </summary>
        SerialPort OpenSerialPort_MotionVR(int index)
        {
            if (verbose) UnityEngine.Debug.Log("[MotionVR] Trying to access port " + index);
            SerialPort serialPort = null;
            try
            {
                serialPort = new SerialPort(@"\\.\COM" + index);

                serialPort.BaudRate = 19200;
                serialPort.DataBits = 8;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.Two;
                serialPort.RtsEnable = true;
                serialPort.Handshake = Handshake.None;
                serialPort.DtrEnable = true;
                serialPort.Open();

                return serialPort;
            }
            catch (Exception e)
            {
                if (serialPort != null && serialPort.IsOpen) serialPort.Close();
                
                if (verbose)
                {
                    if (motionVRUsage == Usage.Needed)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(e.Message);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Command bounds inside the 16-bit range keep the values sent away from 0 and 65535.
        /// </summary>
        const int _motionVRMaxCylinderLength = 64511;
        const int _motionVRMinCylinderLength = 512;

        /// <summary>
        /// Packet layout: AA 01 04, speed high and low bytes, five zero bytes, CRC high and low
        /// over the preceding bytes, then 55 00. Speed 0.02 gives round(1310.7) = 1311 = "051F";
        /// speed 1 gives "FFFF". A successful write marks the device connected.
        /// </summary>
        private void SendInitToMotionVR(float speedCoefficient)
        {
            string speedHex = Mathf.RoundToInt(Mathf.Clamp(speedCoefficient * 65535f, 0f, 65535f)).ToString("X4");

            List<string> stringList = new List<string>
                {
                    "AA",
                    "01",
                    "04",
                    speedHex.Substring(0, 2),
                    speedHex.Substring(2, 2),
                    "00",
                    "00",
                    "00",
                    "00",
                    "00"
                };

            string CRC16 = Get_CRC_16_CCITT_XMODEM(String.Join(" ", stringList));

            stringList.Add(CRC16.Substring(0, 2));
            stringList.Add(CRC16.Substring(2, 2));
            stringList.Add("55");
            stringList.Add("00");

            if (!SendHexToMotionVRSerialPort(stringList.ToArray()))
            {
                MotionVRCommunicationErrorCallback();
                return;
            }

            _isMotionVRConnected = true;

            if (verbose) Debug.Log("[MotionVR] Initialized with speed : " + speedCoefficient);
            Debug.Log("Debug Initialized with speed : " + speedCoefficient);
        }

        /// <summary>
        /// Each orientation column gives a cylinder's pitch and roll signs: (-1,-1), (-1,1), (1,1),
        /// (1,-1). A length maps to 65535 × length / 0.2. Neutral 0.125 gives 40959 = "9FFF", and
        /// minimum 0.05 gives 16384 = "4000". Maximum 0.2 gives 65535, clamped to 64511 = "FBFF".
        /// The frame is AA 02, four big-endian values, CRC, then 55 00.
        /// </summary>
        private void SendDataToMotionVR(LogicalModifiers modifiers)
        {
            float[] cylinderSizeFloat = new float[4];
            float[,] cylinderOrientation = new float[,] {
                    { -1, -1, 1, 1 },
                    { -1, 1, 1 , -1 } };

            for (int i = 0; i < 4; i++)
            {
                cylinderSizeFloat[i] = GetCylinderSize(modifiers, cylinderOrientation[0, i], cylinderOrientation[1, i]);
            }

            int[] cylinderSizeInt = new int[4];
            for (int i = 0; i < 4; i++)
            {
                cylinderSizeInt[i] = Mathf.RoundToInt(((cylinderSizeFloat[i] / 0.2f) * 65535f));
            }

            string[] cylinderSizeString = new string[4];
            for (int i = 0; i < 4; i++)
            {
                cylinderSizeString[i] = Mathf.Clamp(cylinderSizeInt[i], _motionVRMinCylinderLength, _motionVRMaxCylinderLength).ToString("X4");
            }

            List<string> stringList = new List<string>
                {
                    "AA",
                    "02"
                };
            for (int i = 0; i < 4; i++)
            {
                stringList.Add(cylinderSizeString[i].Substring(0, 2));
                stringList.Add(cylinderSizeString[i].Substring(2, 2));
            }

            string CRC16 = Get_CRC_16_CCITT_XMODEM(String.Join(" ", stringList));

            stringList.Add(CRC16.Substring(0, 2));
            stringList.Add(CRC16.Substring(2, 2));
            stringList.Add("55");
            stringList.Add("00");
            if (!SendHexToMotionVRSerialPort(stringList.ToArray()))
            {
                MotionVRCommunicationErrorCallback();
            }

            // Keeps the surge written by the surge loop while recording the pitch, roll and heave
            // just sent.
            if (_lastSentModifier == null) _lastSentModifier = new LogicalModifiers(0, 0, 0, 0);
            _lastSentModifier = new LogicalModifiers(modifiers.Pitch, modifiers.Roll, modifiers.Heave, _lastSentModifier.Surge);
        }

        /// <summary>
        /// Same AA 02 frame as SendDataToMotionVR, but the caller gives the four 16-bit values
        /// directly. Each is still clamped, so zeros are sent as 512 = "0200".
        /// </summary>
        private void SendRawDataToMotionVR(int[] cylinderLogicalValues)
        {
            string[] cylinderValuesString = new string[4];
            for (int i = 0; i < 4; i++)
            {
                cylinderValuesString[i] = Mathf.Clamp(cylinderLogicalValues[i], _motionVRMinCylinderLength, _motionVRMaxCylinderLength).ToString("X4");
            }

            List<string> stringList = new List<string>
                {
                    "AA",
                    "02"
                };
            for (int i = 0; i < 4; i++)
            {
                stringList.Add(cylinderValuesString[i].Substring(0, 2));
                stringList.Add(cylinderValuesString[i].Substring(2, 2));
            }

            string CRC16 = Get_CRC_16_CCITT_XMODEM(String.Join(" ", stringList));

            stringList.Add(CRC16.Substring(0, 2));
            stringList.Add(CRC16.Substring(2, 2));
            stringList.Add("55");
            stringList.Add("00");

            if (!SendHexToMotionVRSerialPort(stringList.ToArray()))
            {
                MotionVRCommunicationErrorCallback();
            }
        }

        /// <summary>
        /// Drops the port and re-enters research, so the next MotionVR tick reopens it. Because
        /// _isMotionVRInitialized is unchanged, the reopen path re-sends full speed instead of
        /// running the 5-second initialization again.
        /// </summary>
        private void MotionVRCommunicationErrorCallback()
        {
            Debug.LogError("[MotionVR] Communication error catched ! Trying to restart the platform.");
            _isMotionVRConnected = false;
            _motionVRPortResearchEnabled = true;
            _motionVRPortResearchStopWatch.Restart();
            if (_serialPort_motionVR != null && _serialPort_motionVR.IsOpen) _serialPort_motionVR.Close();
            _serialPort_motionVR = null;
        }

        /// <summary>
        /// A null port throws inside the try, so it is reported as a failed send like any write or
        /// hex-parsing error.
        /// </summary>
        private bool SendHexToMotionVRSerialPort(string[] hexCommandArray)
        {
            Debug.Log("Send to MotionVR : " + string.Join(" ", hexCommandArray));
            try
            {
                var rawData = GetBytesFromHex(hexCommandArray);
                _serialPort_motionVR.Write(rawData, 0, rawData.Length);
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[MotionVR] Can't send message : " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Per tick: give up or finish research, detect connection failures, and start SCN6
        /// initialization with an optional first surge. Once initialized, it sends surge moves only
        /// when the value changes. On shutdown it closes the connection once and requests quit from
        /// the close continuation. Paced to roughly 10 ticks per second.
        /// </summary>
        void MotionVRPlus_Thread()
        {
            if (verbose) UnityEngine.Debug.Log("[MotionVR+] Thread started !");

            Stopwatch timer = new Stopwatch();
            timer.Start();

            _motionVRPlusPortResearchEnabled = true;
            _motionVRPlusPortResearchStopWatch = new Stopwatch();
            _motionVRPlusPortResearchStopWatch.Start();

            _isMotionVRPlusInitialized = false;
            _isMotionVRPlusInitializing = false;

            while (!_stopThreads)
            {
                // Emergency stop closes and discards the connection. Later sends are skipped by
                // their null checks.
                if (_emergencyStop && SCN6SocketCommunication != null)
                {
                    Debug.Log("Close MotionVR+ form emergency");
                    SCN6SocketCommunication.Close(true);
                    SCN6SocketCommunication = null;
                }

                if (motionVRPlusUsage != Usage.Disabled)
                {
                    // Research stops when an Optionnal device has been searched for more than 15
                    // seconds, or as soon as the connection reports Running.
                    if (motionVRPlusUsage == Usage.Disabled || (motionVRPlusUsage == Usage.Optionnal && _motionVRPlusPortResearchEnabled && _motionVRPlusPortResearchStopWatch.Elapsed.TotalSeconds > 15d) || GetState_MotionVRPlus() == State.Running)
                    { 
                        _motionVRPlusPortResearchEnabled = false;
                        if (_motionVRPlusPortResearchStopWatch.IsRunning)
                            _motionVRPlusPortResearchStopWatch.Stop();
                        if (verbose) UnityEngine.Debug.LogError("[MotionVR+] Timeout! Research abort.");
                    }

                    if (_isMotionVRPlusInitialized || _isMotionVRPlusInitializing)
                    {
                        // A failure sends the device back to research. The timeout clock restarts
                        // only if the device had fully initialized, so a failure during
                        // initialization keeps the original search time.
                        if (SCN6SocketCommunication != null && SCN6SocketCommunication.FailureHappened)
                        {
                            if (_isMotionVRPlusInitialized)
                            {
                                _motionVRPlusPortResearchStopWatch.Restart();
                            }
                            _isMotionVRPlusInitialized = false;
                            _isMotionVRPlusInitializing = false;
                            _motionVRPlusPortResearchEnabled = true;
                        }
                    }

                    // Initialize is called on every fresh attempt, whether the connection object
                    // is new or reused.
                    if (_motionVRPlusPortResearchEnabled && !_isMotionVRPlusInitialized && !_isMotionVRPlusInitializing && !_shutdownInProgress)
                    {
                        if (SCN6SocketCommunication == null)
                        {
                            SCN6SocketCommunication = new SCN6_SocketCommunication();
                            SCN6SocketCommunication.verbose = this.verbose;
                        }
                        SCN6SocketCommunication.Initialize(9);
                        _isMotionVRPlusInitializing = true;
                    }
                    else if (_isMotionVRPlusInitializing && !_isMotionVRPlusInitialized && SCN6SocketCommunication != null && SCN6SocketCommunication.State == State.Running)
                    {
                        // 1000 × s × 10 / 2 equals 5000 × s milliseconds; a start surge of 0.3
                        // waits 1500 ms. Speed 2 maps to "750" for the slow first move, and speed
                        // 20 restores "7500" afterwards.
                        int sleepTime = Mathf.FloorToInt(1000 * MotionVRPlusStartSurge * 10 / 2);
                        if (sleepTime > 0)
                        {
                            // Stop platform movement
                            SCN6SocketCommunication.SendData(SCN6_SocketCommunication.MessageType.SetSpeedSCN6, GetMotionVRPlusValueFromSpeed(2), false, false);
                            System.Threading.Thread.Sleep(100);

                            // Send first surge.
                            SCN6SocketCommunication.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, GetMotionVRPlusValueFromDelta(MotionVRPlusStartSurge), false, false);

                            // Wait for the above program to end before accept more surge...
                            System.Threading.Thread.Sleep(sleepTime);
                        }

                        // Good, MotionVR accept action from controle!...
                        _isMotionVRPlusInitializing = false;
                        _isMotionVRPlusInitialized = true;

                        // ... and back normal speed
                        if (SCN6SocketCommunication != null) SCN6SocketCommunication.SendData(SCN6_SocketCommunication.MessageType.SetSpeedSCN6, GetMotionVRPlusValueFromSpeed(20), false, false);
                    }
                    else if (_isMotionVRPlusInitialized && !_shutdownInProgress)
                    {
                        // Surge source precedence: held value during emergency, manual input, held
                        // value in flexible mode, otherwise the game target.
                        float surge = _currentModifier.Surge;
                        if (_emergencyStop)
                        {
                            surge = _lastSurgeValue;
                        }
                        else if (manualControlEnabled)
                        {
                            surge = _logicalModifiersFromInputs.Surge;
                        }
                        else if (flexibleModeEnabled)
                        {
                            surge = _lastSurgeValue;
                        }

                        if (_lastSurgeValue != surge)
                        {
                            if (SCN6SocketCommunication != null)
                            SCN6SocketCommunication.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, GetMotionVRPlusValueFromDelta(surge), false, false);
                            _lastSurgeValue = surge;
                        }
                    }
                    else if (_shutdownInProgress)
                    {
                        if (!_hasMotionVRPlusStartedItsClosure)
                        {
                            _hasMotionVRPlusStartedItsClosure = true;
                            _hasMotionVRPlusEndedItsClosure = false;
                            // An emergency stop has already closed the connection
                            (SCN6SocketCommunication?.Close(false) ?? Task.FromResult("")).ContinueWith((_) =>
                            {
                                _hasMotionVRPlusEndedItsClosure = true;
                                // Mirrors the MotionVR side: done only if MotionVR has closed or
                                // was never initialized.
                                _shutdowned = _isMotionVRInitialized ? _hasMotionVREndedItsClosure : true;
                                Application.Quit();
                            });
                        }
                    }

                    if (_lastSentModifier == null) _lastSentModifier = new LogicalModifiers(0, 0, 0, 0);
                    // Merges the surge just sent into the snapshot while keeping the MotionVR
                    // loop's pitch, roll and heave.
                    _lastSentModifier = new LogicalModifiers(_lastSentModifier.Pitch, _lastSentModifier.Roll, _lastSentModifier.Heave, _lastSurgeValue);
                }

                // Targets 100 ms per tick. With 30 ms spent, it sleeps 70 ms.
                if (timer.ElapsedMilliseconds < (1000 / 10f))
                {
                    System.Threading.Thread.Sleep(Mathf.RoundToInt((1000 / 10f) - timer.ElapsedMilliseconds));
                }

                timer.Restart();
            }

            if (_isMotionVRPlusInitialized || _isMotionVRPlusInitializing)
            {
                _isMotionVRPlusInitialized = false;
                _isMotionVRPlusInitializing = false;
                _motionVRPlusPortResearchStopWatch.Stop();
                _motionVRPlusPortResearchEnabled = false;
                if (SCN6SocketCommunication != null) SCN6SocketCommunication.Close(false);
            }
        }

        /// <summary>
        /// Scales speed linearly so 20 maps to 7500, then clamps to [100, 7500]. Speed 2 gives 750
        /// and speed 0.1 gives 37.5, raised to 100.
        /// </summary>
        string GetMotionVRPlusValueFromSpeed(float speed)
        {
            return Mathf.FloorToInt(Mathf.Clamp(7500 * speed / 20, 100, 7500)).ToString();
        }

        string GetMotionVRPlusValueFromDelta(float delta)
        {
            // Clamps the delta to [0,1], scales it to [-10000, 0], then limits it by _maxSurge.
            // 0.3 gives "-3000"; 0.8 with _maxSurge -5000 gives -8000, limited to "-5000".
            return Mathf.Clamp((Mathf.Clamp01(delta)) * -10000, _maxSurge, 0).ToString("F0");
        }

        /// <summary>
        /// Throws instead of queueing when the actuator is not initialized or shutdown has begun.
        /// </summary>
        public void SetMotionVRPlusSpeed(float speed)
        {
            if (_isMotionVRPlusInitialized && !_shutdownInProgress)
            {
                SCN6SocketCommunication.SendData(SCN6_SocketCommunication.MessageType.SetSpeedSCN6, GetMotionVRPlusValueFromSpeed(speed), false, false);
            }
            else
                throw new Exception($"Actuator is not in good condition for receiving speed change command. (motionVRPlusInitialized: {_isMotionVRPlusInitialized}, shutdownInProgress: {_shutdownInProgress})");
        }

        public void StopMotionVRPlusMove()
        {
            if (_isMotionVRPlusInitialized && !_shutdownInProgress)
            {
                SCN6SocketCommunication.SendData(SCN6_SocketCommunication.MessageType.StopMoveSCN6, "");
            }
            else
                throw new Exception("Actuator is not in good condition for receiving speed change command.");
        }

        private float GetCylinderSize(LogicalModifiers modifiers, float signPitch, float signRoll)
        {
            // Each offset divides by the tangent of half the amplitude, so a full ±1 input moves a
            // cylinder by exactly ±0.075, with smaller inputs following the tangent curve. Pitch 1
            // alone gives 0.125 - 0.075 = 0.05 on negative-sign cylinders and 0.2 on positive
            // ones. Combined extremes are clamped to [0.05, 0.2].
            float pitchOffset = 0.15f / Mathf.Tan((MaxPitchAmplitude / 2f) * Mathf.Deg2Rad);
            float rollOffset = 0.15f / Mathf.Tan((MaxRollAmplitude / 2f) * Mathf.Deg2Rad);
            float cylinderValue = (0.125f /*Height of the cylinder*/) +
                (signPitch * pitchOffset * Mathf.Tan((MaxPitchAmplitude / 2f) * modifiers.Pitch * Mathf.Deg2Rad) / 2f +
                (signRoll * rollOffset * Mathf.Tan((MaxRollAmplitude / 2f) * modifiers.Roll * Mathf.Deg2Rad) / 2f +
                modifiers.Heave * MaxHeaveAmplitude / 2f));
            return Mathf.Clamp(cylinderValue, 0.05f, 0.2f);
        }

        /// <summary>
        /// Each element must be two hex digits and becomes one byte; anything else throws from
        /// Convert.ToByte.
        /// </summary>
        private byte[] GetBytesFromHex(string[] Hex)
        {
            byte[] data = new byte[Hex.Length];

            for (int i = 0; i < Hex.Length; ++i)
            {
                data[i] = Convert.ToByte(Hex[i], 16);
            }

            return data;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0, no bit reflection and no final XOR.
        /// Spaces are removed and each digit pair parsed as a byte. The 256-entry table is rebuilt
        /// on every call. The result is four uppercase hex digits, high byte first.
        /// </summary>
        private static string Get_CRC_16_CCITT_XMODEM(string hexaString)
        {
            hexaString = hexaString.Replace(" ", "");
            var Bytes = Enumerable.Range(0, hexaString.Length)
                                     .Where(x => x % 2 == 0)
                                     .Select(x => Convert.ToByte(hexaString.Substring(x, 2), 16))
                                     .ToArray();

            ushort POLYNOMIAL = 0x1021; // CRC-16-CCITT polynomial x^16 + x^12 + x^5 + 1
            ushort PRESET = 0x0000;                // Initial value per spec is 0x0000 for XMODEM
                                                   // Compute lookup table
            ushort[] lookupTable = new ushort[256];
            // Each entry is the remainder of the index shifted into the high byte, after eight
            // shift-and-XOR steps.
            for (int i = 0; i < lookupTable.Length; ++i)
            {
                ushort remainder = 0x000;
                ushort dividend = (ushort)(i << 8);
                for (byte bit = 0; bit < 8; ++bit)
                {
                    if (((remainder ^ dividend) & 0x8000) != 0)
                        remainder = (ushort)((remainder << 1) ^ POLYNOMIAL);
                    else
                        remainder <<= 1;

                    dividend <<= 1;
                }
                lookupTable[i] = remainder;
            }

            // Each byte is XORed with the CRC's high byte to pick a table entry, which is XORed
            // into the CRC shifted left by 8.
            ushort crc = PRESET;
            // Compute CRC-16 sum
            for (int x = 0; x < Bytes.Length; ++x)
                crc = (ushort)((crc << 8) ^ lookupTable[((crc >> 8) ^ Bytes[x]) & 0xff]);

            return crc.ToString("X4");
        }

        Coroutine _moveFactorsCoroutine = null;

        /// <summary>
        /// Duration is 3 seconds per unit of the largest factor gap: moving all factors from 0.25
        /// to 0.75 takes 1.5 s. FactorTop and FactorBottom start from their capped getter values. A
        /// zero gap skips the loop and writes the final values at once.
        /// </summary>
        private IEnumerator MoveFactors(float percentage)
        {
            float base_factorFront = FactorFront;
            float base_factorRear = FactorRear;
            float base_factorLeft = FactorLeft;
            float base_factorRight = FactorRight;
            float base_factorTop = FactorTop;
            float base_factorBottom = FactorBottom;

            float distance = Mathf.Max(Mathf.Abs(percentage - FactorFront), Mathf.Abs(percentage - FactorRear), Mathf.Abs(percentage - FactorLeft), Mathf.Abs(percentage - FactorRight), Mathf.Abs(percentage - FactorTop), Mathf.Abs(percentage - FactorBottom));

            float time = 0;
            float duration = 3f * distance;
            while (duration > 0 && time < duration)
            {
                // Deltatime
                time += Time.deltaTime;

                // Set factors
                FactorFront = Mathf.Lerp(base_factorFront, percentage, time / duration);
                FactorRear = Mathf.Lerp(base_factorRear, percentage, time / duration);
                FactorLeft = Mathf.Lerp(base_factorLeft, percentage, time / duration);
                FactorRight = Mathf.Lerp(base_factorRight, percentage, time / duration);
                FactorTop = Mathf.Lerp(base_factorTop, percentage, time / duration);
                FactorBottom = Mathf.Lerp(base_factorBottom, percentage, time / duration);

                // Wait next frame
                yield return new WaitForEndOfFrame();
            }

            // Force factors to end final value
            FactorFront = percentage;
            FactorRear = percentage;
            FactorLeft = percentage;
            FactorRight = percentage;
            FactorTop = percentage;
            FactorBottom = percentage;
            FactorGlobal = percentage;

            // Clearing the handle lets SetFactorPreset tell no interpolation is running.
            _moveFactorsCoroutine = null;
        }

        private void OnApplicationQuit()
        {
            // Runs its cleanup only once both devices have reported closure, after which the loops
            // exit and the configuration is saved.
            if (_shutdowned)
            {
                _stopThreads = true;
                _motionVRThreadController?.StopThread();
                _motionVRPlusThreadController?.StopThread();

                if (_serialPort_motionVR != null && _serialPort_motionVR.IsOpen)
                {
                    _serialPort_motionVR.Close();
                }
                PlatformsConfiguration.Save();
            }
        }

        /// <summary>
        /// The first call marks shutdown and returns false unless there is nothing to close. The
        /// loops then park and close their devices and call Application.Quit again, and that call
        /// returns true.
        /// </summary>
        private bool WantsToQuit()
        {
            if (_shutdowned) return true;
            _shutdownInProgress = true;
            // Nothing to shut down: no MotionVR initialized or initializing, no MotionVR+ thread to close its server
            _shutdowned = !_isMotionVRInitialized && !_isMotionVRInitializing
                && (motionVRPlusUsage == Usage.Disabled || _motionVRPlusThreadController == null || !_motionVRPlusThreadController.IsRunning());
            return _shutdowned;
        }

        private void OnDestroy()
        {
            // Removes the static-event subscription so a destroyed instance is not asked about
            // quitting.
            Application.wantsToQuit -= WantsToQuit;
        }
    }
}
