/*
 * Finds two force plates on serial ports, keeps them connected and turns their readings into
 * weights and a combined centre of gravity. A background research thread, started by Activate,
 * wakes about once a second. While either plate lacks an open port, it starts one short-lived
 * probe thread per port name; each probe asks for a name and hands a matching port to the left or
 * right KFORCEPlate. GetState combines the plates' port status with the research stopwatch, and
 * every weight and CoG getter returns zero unless that state is Running. Update samples the CoG
 * each frame into a short history that GetSmoothCoG averages, and reopens the search window
 * whenever a running pair drops out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using UnityEngine;
using LorreNix.PlatformPackage;

namespace LorreNix.PlatformPackage
{

    /// <summary>
    /// Every public entry point is static and goes through
    /// Singleton&lt;StaticVR_Manager&gt;.Instance, so one instance holds the plates, the threads
    /// and the CoG history.
    /// </summary>
    public class StaticVR_Manager : Singleton<StaticVR_Manager>
    {
        /// <summary>
        /// Copied onto both plates in Activate and read by the probe threads to decide whether to
        /// log each step.
        /// </summary>
        public bool verbose;
        private ThreadController _staticVRResearchThreadController;
        /// <summary>
        /// Set only in OnApplicationQuit; the research loop checks it once per pass, so it exits
        /// within about a second of the flag being set.
        /// </summary>
        private bool _stopThread;
        /// <summary>
        /// Created by the research thread. While it runs, a port search is allowed. It is stopped
        /// once both ports are open, after 15 seconds in Optionnal mode, or when usage is Disabled.
        /// Update and RestartResearch restart it.
        /// </summary>
        private System.Diagnostics.Stopwatch _portResearchStopWatch;
        /// <summary>
        /// Maps a port name to the thread probing it. The research thread fills it and each probe
        /// removes its own entry, so every access locks the dictionary itself. An empty map is what
        /// allows a new round of probes.
        /// </summary>
        private Dictionary<string, Thread> _serialPortThreads = new Dictionary<string, Thread>();
        /// <summary>
        /// Needed keeps searching with no time limit, Optionnal gives up after 15 seconds of
        /// search, and Disabled stops all probes and makes GetState report Disabled.
        /// </summary>
        public Usage staticVRUsage = Usage.Needed;

        private KFORCEPlate _leftPlatform;
        private KFORCEPlate _rightPlatform;

        /// <summary>
        /// Length in seconds of the CoG history kept by Update, and the window over which
        /// GetSmoothCoG weights older samples down to zero.
        /// </summary>
        public float smoothnessDuration = 0.25f;
        /// <summary>
        /// Under this total weight the CoG getters return Vector2.zero instead of a position.
        /// </summary>
        public float minimalWeight = 2;
        /// <summary>
        /// Timestamped CoG samples, oldest first, appended each frame by Update.
        /// </summary>
        List<Tuple<DateTime, Vector2>> centerOfGravityList = new List<Tuple<DateTime, Vector2>>();

        /// <summary>
        /// Geometry of one model: two plates side by side, each platformSize long on an axis,
        /// separated by platformSpace. GetCoG maps the two per-plate CoGs onto one axis spanning
        /// both plates.
        /// </summary>
        [Serializable]
        public class PlatformSetting
        {
            public Vector2 platformSize;
            public Vector2 platformSpace;

            /// <summary>
            /// Per-plate CoGs arrive in the -1..1 range and are moved to 0..1 by InverseLerp. They
            /// are merged per axis, and the 0..1 result is mapped back to -1..1. Example: x size
            /// 0.5, space 0.1, both plates centred at 0 and carrying 40 each; GetCogAxis gives 0.5,
            /// and (0.5 - 0.5) * 2 = 0.
            /// </summary>
            public Vector2 GetCoG(Vector2 leftCoG, float leftWeight, Vector2 rightCoG, float rightWeight)
            {
                float x = GetCogAxis(Mathf.InverseLerp(-1,1,leftCoG.x), leftWeight, Mathf.InverseLerp(-1, 1, rightCoG.x), rightWeight, platformSize.x, platformSize.x + platformSpace.x);
                float y = GetCogAxis(Mathf.InverseLerp(-1, 1, leftCoG.y), leftWeight, Mathf.InverseLerp(-1, 1, rightCoG.y), rightWeight, platformSize.y, platformSize.y + platformSpace.y);

                return new Vector2(x - 0.5f, y - 0.5f) * 2f;
            }

            /// <summary>
            /// Works in fractions of the whole span, totalSpace = size + space, with the left plate
            /// starting at 0 and the right plate ending at 1.
            /// </summary>
            private float GetCogAxis(float leftDelta, float leftWeight, float rightDelta, float rightWeight, float size, float totalSpace)
            {
                // Under 2 in combined weight the axis reads the centre, 0.5, which GetCoG turns
                // into 0; this also keeps the division below away from a zero sum.
                if (leftWeight + rightWeight < 2) { return 0.5f; }

                // Position of the left plate's CoG within the span: with size 0.5, space 0.1 and
                // delta 0.5 it is 0.5 * 0.5 / 0.6 ≈ 0.417.
                float leftETotalBarre = leftDelta * size / totalSpace;
                // The right plate starts at 1 - size / totalSpace, so with the same numbers this
                // gives 1 - 0.833 + 0.417 ≈ 0.583.
                float rightETotalBarre = 1 - (size / totalSpace) + rightDelta * size / totalSpace;

                // The share of weight on the right plate moves the result toward the right CoG.
                // Weights of 40 and 40 give the midpoint 0.5, and 0 on the left gives the right
                // CoG alone.
                return Mathf.Lerp(leftETotalBarre, rightETotalBarre, rightWeight / (leftWeight + rightWeight));
            }
        }

        [Header("Settings")]
        public PlatformSetting StaticVRModelSettings;
        public PlatformSetting MotionVRModelSettings;

        [Serializable]
        public class KalmanSettings
        {
            public KalmanFilter.KalmanModel model = KalmanFilter.KalmanModel.CONSTANT_JERK;
            public float processNoise = 0.01f;
            public float confidenceMeasure = 0.00121f;
            public float timeCoefficient = 1;
        }

        public KalmanSettings kalmanSettings;

        /// <summary>
        /// Remembers whether the last frame was Running, so Update reacts only once when that state
        /// is lost.
        /// </summary>
        private bool previousRunning;


        protected override void Awake()
        {
            base.Awake();

            // A configuration must exist before the model and baselines are read below, so it is
            // loaded from file when none has been set yet.
            if (PlatformsConfiguration.Singleton == null)
            {
                PlatformsConfiguration.LoadFromFile();
            }

            // we don't want to break the SDK
            if (PlatformsConfiguration.Singleton.platformModel == PlatformModel.None && File.Exists(Application.persistentDataPath + "/../GPData/StaticVRModel.settings"))
            {
                // The file text picks the model by case-insensitive substring. "plus" is tested
                // before "motion", so text holding both gives MotionVRPlus, and text with neither
                // gives StaticVR.
                string text = File.ReadAllText(Application.persistentDataPath + "/../GPData/StaticVRModel.settings");
                PlatformsConfiguration.Singleton.platformModel = text.ToLower().Contains("plus") ? PlatformModel.MotionVRPlus : text.ToLower().Contains("motion") ? PlatformModel.MotionVR : PlatformModel.StaticVR;
            }
            

            // Both plates are created here, before Activate can use them, and get the stored tare
            // baselines so readings start from the last saved tare.
            _leftPlatform = new KFORCEPlate();
            _rightPlatform = new KFORCEPlate();

            Singleton<StaticVR_Manager>.Instance._leftPlatform.tareBaseLine = PlatformsConfiguration.Singleton.leftBaseline;
            Singleton<StaticVR_Manager>.Instance._rightPlatform.tareBaseLine = PlatformsConfiguration.Singleton.rightBaseline;

            _stopThread = false;
        }
        
        private void Update()
        {
            // Each frame adds the current CoG and drops samples older than smoothnessDuration; at
            // 0.25 seconds and 60 frames per second, about 15 samples remain.
            centerOfGravityList.Add(new Tuple<DateTime, Vector2>(DateTime.Now, GetCoG()));
            while (centerOfGravityList.Count > 0 && (DateTime.Now - centerOfGravityList[0].Item1).TotalSeconds > smoothnessDuration)
            {
                centerOfGravityList.RemoveAt(0);
            }


            // Only the change from Running to another state restarts the search stopwatch. This
            // way a lost plate reopens a search window even in Optionnal mode after an earlier
            // search timed out.
            if (GetState() == State.Running)
            {
                previousRunning = true;
            }
            else
            {
                if (previousRunning)
                {
                    _portResearchStopWatch.Restart();
                    previousRunning = false;
                }
            }
        }


        /// <summary>
        /// Starts the research thread only when none is running, but activates both plates and
        /// copies verbose on every call.
        /// </summary>
        public static void Activate()
        {
            // We start the research thread if it isn't already running
            if (Singleton<StaticVR_Manager>.Instance._staticVRResearchThreadController == null || !Singleton<StaticVR_Manager>.Instance._staticVRResearchThreadController.IsRunning())
            {
                Singleton<StaticVR_Manager>.Instance._staticVRResearchThreadController = ThreadController.Instantiate(Singleton<StaticVR_Manager>.Instance.transform, "StaticVR_ResearchThreadController");
                // ClearAllSubThreads is handed to the controller together with the research loop.
                Singleton<StaticVR_Manager>.Instance._staticVRResearchThreadController.StartThread(Singleton<StaticVR_Manager>.Instance.StaticVR_ResearchThread, Singleton<StaticVR_Manager>.Instance.ClearAllSubThreads);
            }

            Singleton<StaticVR_Manager>.Instance._leftPlatform.Activate(Singleton<StaticVR_Manager>.Instance.transform, "StaticVR_LeftThreadController", "KFORCEPlateL");
            Singleton<StaticVR_Manager>.Instance._rightPlatform.Activate(Singleton<StaticVR_Manager>.Instance.transform, "StaticVR_RightThreadController", "KFORCEPlateR");

            Singleton<StaticVR_Manager>.Instance._leftPlatform.verbose = Singleton<StaticVR_Manager>.Instance.verbose;
            Singleton<StaticVR_Manager>.Instance._rightPlatform.verbose = Singleton<StaticVR_Manager>.Instance.verbose;
        }

        public static void Tare()
        {
            Singleton<StaticVR_Manager>.Instance._leftPlatform.Tare();
            Singleton<StaticVR_Manager>.Instance._rightPlatform.Tare();
            // Both plates tare first, so the baselines passed to PlatformsConfiguration.Update are
            // the new ones; Awake reads them back from the configuration.
            PlatformsConfiguration.Update(Singleton<StaticVR_Manager>.Instance._leftPlatform.tareBaseLine, Singleton<StaticVR_Manager>.Instance._rightPlatform.tareBaseLine);
        }

        /// <summary>
        /// Restart a Pool Research if it was aborted by a timeout.
        /// </summary>
        public static void RestartResearch()
        {
            if (GetState() == State.Disconnected)
            {
                // The stopwatch is created by the research thread, so before that thread runs it
                // is null and nothing happens. Restarting it lets the research loop probe ports
                // again in Optionnal mode.
                Singleton<StaticVR_Manager>.Instance._portResearchStopWatch?.Restart();
            }
        }

        public static bool InconsistantWeight()
        {
            bool InconsistantWeight(float weight)
            {
                // A reading below -10 or above 2400 on either plate counts as inconsistent. The
                // weight getters return 0 unless Running, so this is false whenever the pair is
                // not running.
                return weight < -10 || weight > 2400;
            }

            float leftWeight = GetWeight_LeftPlatform(PlatformWeightFlag.Total);
            float rightWeight = GetWeight_RightPlatform(PlatformWeightFlag.Total);

            return InconsistantWeight(leftWeight) || InconsistantWeight(rightWeight);
        }

        /// <summary>
        /// Research thread used to check if new StaticVR is available on COM ports.
        /// </summary>
        private void StaticVR_ResearchThread()
        {
            if (verbose)
            {
                Debug.Log("[StaticVR] Research thread started !");
            }

            // Paces the loop so each pass lasts at least one second.
            System.Diagnostics.Stopwatch researchTimeoutWatch = new System.Diagnostics.Stopwatch();
            researchTimeoutWatch.Start();

            _portResearchStopWatch = new System.Diagnostics.Stopwatch();
            _portResearchStopWatch.Start();


            // Starts stopped and runs only while a round of probes is out; a round still alive
            // after 5 seconds is aborted so a new one can start.
            System.Diagnostics.Stopwatch portTimeoutWatch = new System.Diagnostics.Stopwatch();
            portTimeoutWatch.Stop();

            while (!_stopThread)
            {
                if (portTimeoutWatch.IsRunning)
                {
                    if (portTimeoutWatch.Elapsed.TotalSeconds > 5)
                    {
                        ClearAllSubThreads();
                        portTimeoutWatch.Stop();
                    }
                }

                // Disabled ends any search at once, and Optionnal ends it after 15 seconds of
                // search. The stopwatch then stays stopped until Update, RestartResearch or a new
                // research thread restarts it.
                if (staticVRUsage == Usage.Disabled || (staticVRUsage == Usage.Optionnal && _portResearchStopWatch.IsRunning && _portResearchStopWatch.Elapsed.TotalSeconds > 15))
                {
                    _portResearchStopWatch.Stop();
                    ClearAllSubThreads();
                    if (staticVRUsage == Usage.Optionnal)
                    {
                        Debug.LogError("[StaticVR] Timeout ! Research abort.");
                    }
                }

                // Probes start only while at least one plate has no open port; otherwise the
                // search window closes and leftover probes are aborted.
                bool missingPlatform = !(_leftPlatform.IsPortOpen() && _rightPlatform.IsPortOpen());

                // Start ports threads
                if (missingPlatform)
                {
                    // Start research if the research is still running OR StaticVR usage is set to needed
                    if (_portResearchStopWatch.IsRunning || staticVRUsage == Usage.Needed)
                    {
                        // Start research
                        if (_serialPortThreads.Count == 0)
                        {
                            // A new round begins only when the map is empty, meaning every probe
                            // of the last round finished or was cleared; the 5-second round timer
                            // restarts with it.
                            portTimeoutWatch.Restart();
                            ClearAllSubThreads();
                            if (verbose)
                            {
                                Debug.Log("[StaticVR] Open all micro threads : " + _leftPlatform.IsPortOpen() + " " + _rightPlatform.IsPortOpen());
                            }

                            // Each port gets its own thread, so a silent port, which can block a
                            // read for 2 seconds, does not hold up the others.
                            string[] ports = SerialPort.GetPortNames();

                            lock (_serialPortThreads) // The search threads remove their own entries
                            {
                                foreach (string portName in ports)
                                {
                                    if (!_serialPortThreads.ContainsKey(portName))
                                    {
                                        Thread serialPortThread = new Thread(() => SearchForPlatform(portName));

                                        if (!_serialPortThreads.ContainsKey(portName))
                                        {
                                            _serialPortThreads.Add(portName, serialPortThread);
                                            serialPortThread.Start();
                                        }
                                        else if (verbose)
                                        {
                                            Debug.LogWarning("[StaticVR] Micro thread already opened on port : " + portName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    _portResearchStopWatch.Stop();
                    ClearAllSubThreads();
                }

                // Thread limiter
                if (researchTimeoutWatch.ElapsedMilliseconds < 1000)
                {
                    // Example: a pass that took 200 ms sleeps 800 ms, and a pass over 1000 ms does
                    // not sleep.
                    Thread.Sleep(Mathf.RoundToInt(1000 - researchTimeoutWatch.ElapsedMilliseconds));
                }
                researchTimeoutWatch.Restart();
            }

            // Stopping the stopwatch on exit lets GetState report Disconnected rather than
            // Searching when no plate is open.
            if (_portResearchStopWatch != null)
            {
                _portResearchStopWatch.Stop();
            }
        }

        /// <summary>
        /// Probes one port. It returns early on skipped ports or ports a plate already uses;
        /// otherwise it opens the port, asks for a name and passes a match to OnPlatformFound.
        /// Every exit path removes this port's entry from _serialPortThreads, which the research
        /// loop needs before it can start the next round.
        /// </summary>
        private void SearchForPlatform(string portName)
        {
            SerialPort serialPort = null;
            bool found = false;

            try
            {
                // Skip COM8 used by xbox kinect
                if (portName.EndsWith("COM8") || portName.EndsWith("COM9"))
                {
                    // The entry is removed before returning because these early returns never
                    // reach the removal at the end.
                    lock (_serialPortThreads) _serialPortThreads.Remove(portName);
                    if (Singleton<StaticVR_Manager>.Instance.verbose)
                    {
                        Debug.LogWarning("[StaticVR] Skipped thread on port " + portName);
                    }
                    return;
                }

                // Skip port already joined
                if (_leftPlatform.IsPortOpen() && _leftPlatform.GetPortName().EndsWith(portName))
                {
                    // A port an open plate already uses is left alone; it is matched against the
                    // end of that plate's port name.
                    lock (_serialPortThreads) _serialPortThreads.Remove(portName);
                    if (Singleton<StaticVR_Manager>.Instance.verbose)
                    {
                        Debug.LogWarning("[StaticVR] Skipped thread on port " + portName + " (left plaftorm already opened on it)");
                    }
                    return;
                }

                if (_rightPlatform.IsPortOpen() && _rightPlatform.GetPortName().EndsWith(portName))
                {
                    lock (_serialPortThreads) _serialPortThreads.Remove(portName);
                    if (Singleton<StaticVR_Manager>.Instance.verbose)
                    {
                        Debug.LogWarning("[StaticVR] Skipped thread on port " + portName + " (right plaftorm already opened on it)");
                    }
                    return;
                }

                if (Singleton<StaticVR_Manager>.Instance.verbose) { Debug.Log("[StaticVR] Open micro thread on port " + portName); }

                // Init serial port connection
                serialPort = new SerialPort(portName)
                {
                    BaudRate = 9600,
                    Parity = Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One,

                    WriteTimeout = 2000,
                    ReadTimeout = 2000,
                };

                // 9600 baud, 8 data bits, no parity, one stop bit. A read or write waits at most 2
                // seconds, and its timeout exception ends the probe through the general catch.
                serialPort.Open();

                // Discard messy values
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();

                // Check if platform on port
                SendMessageToPort(serialPort, StaticVRByteCode.STOP_DATAFLOW);
                // The plate may already be streaming, so data flow is stopped, pending bytes get
                // 10 ms to arrive and are thrown away, and only then is the name requested.
                Thread.Sleep(10);
                serialPort.ReadExisting();
                SendMessageToPort(serialPort, StaticVRByteCode.GET_NAME);

                string name = "";

                int ret = -1;
                // Reads one byte at a time while the text so far still fits inside an expected
                // name. A reply spelling KFORCEPlateR stops with 2 on its last character, and the
                // first text that fits neither name stops with -1.
                while ((ret = MatchPlatformName(name)) == 0)
                {
                    name += ((char)serialPort.ReadByte()).ToString();
                }
                if (ret == 1)
                {
                    found = true;
                    // found keeps the port open after the try, since the plate now owns it.
                    OnPlatformFound("KFORCEPlateL", portName, serialPort);
                }
                else if (ret == 2)
                {
                    found = true;
                    OnPlatformFound("KFORCEPlateR", portName, serialPort);
                }
                else
                {
                    if (Singleton<StaticVR_Manager>.Instance.verbose)
                    {
                        Debug.LogWarning("Can't find platform on port " + portName + " : name mismatch " + name);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ClearAllSubThreads aborts probes with Thread.Abort. ResetAbort cancels the
                // rethrow at the end of this catch, so the port is still closed and the entry
                // removed below.
                Thread.ResetAbort(); // Go on closing the port
                if (Singleton<StaticVR_Manager>.Instance.verbose)
                {
                    Debug.LogWarning("Research abort on port " + portName);
                }
            }
            catch (Exception e)
            {
                if (Singleton<StaticVR_Manager>.Instance.verbose)
                {
                    Debug.LogWarning("Can't find platform on port " + portName + " : " + e.Message);
                }
            }

            // Any port that did not lead to a plate is closed here, including after a timeout or
            // an abort.
            if (!found && serialPort != null && serialPort.IsOpen)
            {
                serialPort.Close();
            }

            lock (_serialPortThreads)
            {
                if (_serialPortThreads.ContainsKey(portName))
                {
                    _serialPortThreads.Remove(portName);
                }
            }
            if (Singleton<StaticVR_Manager>.Instance.verbose) { Debug.Log("[StaticVR] Close micro thread on port " + portName); }
        }

        /// <summary>
        /// Hands the port to the first plate whose name matches and whose port is still closed; a
        /// matching reply for a plate that is already open is logged as an error.
        /// </summary>
        private void OnPlatformFound(string platformName, string portName, SerialPort serialPort)
        {
            if (_leftPlatform.GetPlatformName() == platformName && !_leftPlatform.IsPortOpen())
            {
                if (verbose)
                {
                    Debug.Log("[StaticVR] Left platform found at " + portName);
                }
                _leftPlatform.Initialisation(serialPort, portName);
            }
            else if (_rightPlatform.GetPlatformName() == platformName && !_rightPlatform.IsPortOpen())
            {
                if (verbose)
                {
                    Debug.Log("[StaticVR] Right platform found at " + portName);
                }
                _rightPlatform.Initialisation(serialPort, portName);
            }
            else
            {
                Debug.LogError("[StaticVR] Unknown error !");
            }
        }

        /// <summary>
        /// Close all sub-threads and close serial connections.
        /// </summary>
        private void ClearAllSubThreads()
        {
            if (_serialPortThreads == null)
            {
                _serialPortThreads = new Dictionary<string, Thread>();
            }

            if (_serialPortThreads != null)
            {
                if (_serialPortThreads.Count > 0)
                {
                    if (verbose)
                    {
                        Debug.Log("Clear all sub-threads");
                    }

                    List<Thread> threads;
                    // Threads are copied under the lock and aborted outside it, so probes can take
                    // the same lock for their own cleanup while the aborts go on.
                    lock (_serialPortThreads) threads = _serialPortThreads.Values.ToList();
                    foreach (Thread t in threads)
                    {
                        if (t != null)
                        {
                            t.Abort();
                        }
                    }
                }
            }

            // The map is emptied at once, even while aborted probes are still finishing, so the
            // research loop can start a fresh round; a finishing probe removes its key only if it
            // is still there.
            lock (_serialPortThreads) _serialPortThreads.Clear();
        }

        internal static void SendMessageToPort(SerialPort serialPort, StaticVRByteCode message)
        {
            SendMessageToPort(serialPort, (byte)message);
        }

        /// <summary>
        /// Send a single byte order to a platform.
        /// </summary>
        internal static void SendMessageToPort(SerialPort serialPort, byte message)
        {
            // Nothing is written, and no error is raised, when the port is null or closed.
            byte[] msg = new byte[] { message };
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Write(msg, 0, 1);
            }
        }

        /// <summary>
        /// Get the current state of the StaticVRController
        /// </summary>
        public static State GetState()
        {
            // Disabled state may only check for internal StaticVR sensors
            if (!Singleton<StaticVR_Manager>.Instance)
            {
                // Without a live instance the state reads Searching.
                return State.Searching;
            }

            if (Singleton<StaticVR_Manager>.Instance.staticVRUsage == Usage.Disabled)
            {
                return State.Disabled;
            }

            if (!Singleton<StaticVR_Manager>.Instance._leftPlatform.IsPortOpen() && !Singleton<StaticVR_Manager>.Instance._rightPlatform.IsPortOpen())
            {
                // Both ports closed with no search under way is Disconnected; both closed during a
                // search falls to the next check and is Searching.
                if (Singleton<StaticVR_Manager>.Instance._portResearchStopWatch == null || !Singleton<StaticVR_Manager>.Instance._portResearchStopWatch.IsRunning)
                {
                    return State.Disconnected;
                }
            }

            if (Singleton<StaticVR_Manager>.Instance._portResearchStopWatch.IsRunning)
            {
                return State.Searching;
            }

            // Running needs both plates open and no search; one plate open after the search
            // stopped falls through to Disabled.
            if (Singleton<StaticVR_Manager>.Instance._leftPlatform.IsPortOpen() && Singleton<StaticVR_Manager>.Instance._rightPlatform.IsPortOpen())
            {
                return State.Running;
            }

            return State.Disabled;
        }

        /// <summary>
        /// Getting weight of available platform.
        /// </summary>
        public static float GetWeight(WeightFlag flag)
        {
            // Every weight is 0 unless GetState is Running.
            if (GetState() != State.Running)
            {
                return 0;
            }

            // Front and Rear add that part from both plates, Left and Right take one plate's
            // total, and Total or any other flag adds both totals.
            switch (flag)
            {
                case WeightFlag.Front:
                    return GetWeight_LeftPlatform(PlatformWeightFlag.Front) + GetWeight_RightPlatform(PlatformWeightFlag.Front);

                case WeightFlag.Right:
                    return GetWeight_RightPlatform(PlatformWeightFlag.Total);

                case WeightFlag.Rear:
                    return GetWeight_LeftPlatform(PlatformWeightFlag.Rear) + GetWeight_RightPlatform(PlatformWeightFlag.Rear);

                case WeightFlag.Left:
                    return GetWeight_LeftPlatform(PlatformWeightFlag.Total);

                case WeightFlag.Total:
                    return GetWeight_LeftPlatform(PlatformWeightFlag.Total) + GetWeight_RightPlatform(PlatformWeightFlag.Total);
            }

            return GetWeight_LeftPlatform(PlatformWeightFlag.Total) + GetWeight_RightPlatform(PlatformWeightFlag.Total);
        }

        /// <summary>
        /// Getting weight of left platform.
        /// </summary>
        public static float GetWeight_LeftPlatform(PlatformWeightFlag flag)
        {
            if (GetState() != State.Running)
            {
                return 0;
            }

            return Singleton<StaticVR_Manager>.Instance._leftPlatform.GetTickInformation(DateTime.Now).GetWeight(flag);
        }

        /// <summary>
        /// Getting weight of right platform.
        /// </summary>
        public static float GetWeight_RightPlatform(PlatformWeightFlag flag)
        {
            if (GetState() != State.Running)
            {
                return 0;
            }
            return Singleton<StaticVR_Manager>.Instance._rightPlatform.GetTickInformation(DateTime.Now).GetWeight(flag);
        }

        /// <summary>
        /// Getting CoG of both StaticVR platforms.
        /// </summary>
        public static Vector2 GetRealCoG()
        {
            // Unlike GetCoG, this calls the plates' GetCoG and GetTickInformation without a time.
            // The geometry comes from the model: StaticVR uses its own settings, and every other
            // model, None included, uses the MotionVR ones.
            if (StaticVR_Manager.GetWeight(WeightFlag.Total) < Singleton<StaticVR_Manager>.Instance.minimalWeight) { return Vector2.zero; }

            Vector2 leftCog = Singleton<StaticVR_Manager>.Instance._leftPlatform.GetCoG();
            Vector2 rightCog = Singleton<StaticVR_Manager>.Instance._rightPlatform.GetCoG();

            PlatformSetting setting = PlatformsConfiguration.Singleton.platformModel == PlatformModel.StaticVR ? Singleton<StaticVR_Manager>.Instance.StaticVRModelSettings : Singleton<StaticVR_Manager>.Instance.MotionVRModelSettings;

            return setting.GetCoG(
                leftCog, Singleton<StaticVR_Manager>.Instance._leftPlatform.GetTickInformation().GetWeight(PlatformWeightFlag.Total),
                rightCog, Singleton<StaticVR_Manager>.Instance._rightPlatform.GetTickInformation().GetWeight(PlatformWeightFlag.Total));
        }

        public static Vector2 GetRawLeftCoG()
        {
            return Singleton<StaticVR_Manager>.Instance._leftPlatform.GetCoG();
        }

        public static Vector2 GetClampedRawLeftCoG()
        {
            Vector2 rawLeft = GetRawLeftCoG();
            // Each axis is clamped to -1..1 separately, so (1.3, -0.2) becomes (1, -0.2).
            return new Vector2(Mathf.Clamp(rawLeft.x, -1, 1), Mathf.Clamp(rawLeft.y, -1, 1));
        }

        public static Vector2 GetRawRightCoG()
        {
            return Singleton<StaticVR_Manager>.Instance._rightPlatform.GetCoG();
        }

        public static Vector2 GetClampedRawRightCoG()
        {
            Vector2 rawRight = GetRawRightCoG();
            return new Vector2(Mathf.Clamp(rawRight.x, -1, 1), Mathf.Clamp(rawRight.y, -1, 1));
        }

        /// <summary>
        /// Getting CoG of both StaticVR platforms with both left/right adjusted by his own tare.
        /// </summary>
        public static Vector2 GetCoG()
        {
            // Below minimalWeight in total, or when not Running since weight is then 0, the CoG is
            // the origin.
            if (StaticVR_Manager.GetWeight(WeightFlag.Total) < Singleton<StaticVR_Manager>.Instance.minimalWeight) { return Vector2.zero; }

            Vector2 leftCog = Singleton<StaticVR_Manager>.Instance._leftPlatform.GetCoG(DateTime.Now);
            Vector2 rightCog = Singleton<StaticVR_Manager>.Instance._rightPlatform.GetCoG(DateTime.Now);

            PlatformSetting setting = PlatformsConfiguration.Singleton.platformModel == PlatformModel.StaticVR ? Singleton<StaticVR_Manager>.Instance.StaticVRModelSettings : Singleton<StaticVR_Manager>.Instance.MotionVRModelSettings;

            return setting.GetCoG(leftCog, GetWeight_LeftPlatform(PlatformWeightFlag.Total), rightCog, GetWeight_RightPlatform(PlatformWeightFlag.Total));
        }

        public static Vector2 GetClampedCoG()
        {
            Vector2 cog = GetCoG();
            return new Vector2(Mathf.Clamp(cog.x, -1, 1), Mathf.Clamp(cog.y, -1, 1));
        }

        public static Vector2 GetSmoothCoG()
        {
            if (StaticVR_Manager.GetWeight(WeightFlag.Total) < Singleton<StaticVR_Manager>.Instance.minimalWeight) { return Vector2.zero; }

            // The current CoG counts with weight 1 and each stored sample with its own
            // coefficient; the weighted sum is divided by the total weight.
            Vector2 smoothCog = GetCoG();
            float totalCoef = 1;

            for (int i = Singleton<StaticVR_Manager>.Instance.centerOfGravityList.Count - 1; i >= 0; i--)
            {
                // A sample's weight is 1 - age / smoothnessDuration. With 0.25 seconds, a sample
                // 0.1 s old counts 0.6, and samples at or past the window count nothing.
                float coefWeight = 1 - (float)(DateTime.Now - Singleton<StaticVR_Manager>.Instance.centerOfGravityList[i].Item1).TotalSeconds / Singleton<StaticVR_Manager>.Instance.smoothnessDuration;

                if (coefWeight > 0)
                {
                    totalCoef += coefWeight;
                    smoothCog += coefWeight * Singleton<StaticVR_Manager>.Instance.centerOfGravityList[i].Item2;
                }
            }

            if (totalCoef == 0)
            {
                return GetCoG();
            }
            else
            {
                return smoothCog / totalCoef;
            }
        }

        private void OnApplicationQuit()
        {
            // Probes are aborted and the stop flag set before the plates are disabled and the
            // research controller stopped.
            ClearAllSubThreads();
            _stopThread = true;

            _leftPlatform.Disable();
            _rightPlatform.Disable();

            _staticVRResearchThreadController?.StopThread();
        }

        // -1: no plate's name, 0: the start of one (read on), 1: the left plate, 2: the right one
        internal static int MatchPlatformName(string name)
        {
            // A reply longer than 50 characters is given up on, which bounds the read loop in
            // SearchForPlatform.
            if (name.Length > 50)
            {
                return -1;
            }
            else if (name.Contains("KFORCEPlateL"))
            {
                return 1;
            }
            else if (name.Contains("KFORCEPlateR"))
            {
                return 2;
            }
            else if ("KFORCEPlateL".Contains(name) || "KFORCEPlateR".Contains(name))
            {
                // Contains is a substring test, so text found anywhere inside either name, not
                // only at its start, keeps the read going.
                return 0;
            }
            else
            {
                return -1;
            }
        }
    }
}
