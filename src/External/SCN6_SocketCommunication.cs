using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;
using System.IO;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    public class SCN6_SocketCommunication
    {
        private Socket _socket;
        
        private enum Status
        {
            Sending,
            WaitingOK,
            WaitingResult,
            ResultDone,
            ResultFailed
        }
        private const int _messageSize = 128;
        /// <summary>
        /// Relative path, so it resolves against the process working directory; it is passed to the
        /// server as its second argument, and ResetLogs deletes it.
        /// </summary>
        private static string _outputFilePath = "scn6_server.log";
        public bool verbose;
        public enum MessageType
        {
            InitSCN6,
            OpenSCN6,
            CloseSCN6,
            MoveSCN6,
            MoveBlockingSCN6,
            StopMoveSCN6,
            HomingMoveSCN6,
            SetSpeedSCN6,
            SetAccelSCN6,
            CloseServer
        }
        /// <summary>
        /// Set by any failed command or receive timeout and cleared only by Initialize, so it
        /// reports whether anything failed since the last initialization.
        /// </summary>
        private bool _failureHappened = false;
        /// <summary>
        /// Set by Close so that non-forced sends waiting on the semaphore give up and return false
        /// once they get it; Initialize clears it again.
        /// </summary>
        private bool _cancelAllPendingTasks = false;
        /// <summary>
        /// With preventRepeat, a command of the same type as the last one returns this cached
        /// result without sending anything; forced sends also update it.
        /// </summary>
        private MessageType? _lastOrder;
        private bool _lastDataReturn;
        public State State => _state;
        public bool FailureHappened => _failureHappened;
        /// <summary>
        /// Milliseconds; both timeouts are copied onto the socket only in ConnectServer, so later
        /// changes affect only the next connection.
        /// </summary>
        public uint ReceiveTimeout { get; set; } = 10000;
        public uint SendTimeout { get; set; } = 1000;
        
        private ushort _startPort = 20000; // The base port to search for an availiable app
        private State _state = State.Disconnected;
        private bool _useStreamingAssets = true;
        private string _scn6ServerPath = "SCN6\\bin\\SCN6_server.exe";
        private Queue<string> _pendingReceivedMessages = new Queue<string>();
        public SCN6_SocketCommunication()
        {
            // The semaphore starts at count 0 with a maximum of 1; this release opens it so the
            // first non-forced send can enter.
            _sendSemaphore.Release();
        }
        /// <summary>
        /// Returns "" on success or an error text. An existing socket is reused, so a second call
        /// skips launching the server. The init command uses preventRepeat, so it is resent only if
        /// another command went out since the last one; after Close the last order is CloseServer,
        /// so init is sent again.
        /// </summary>
        public async Task<string> Initialize(ushort comPort)
        {
            _cancelAllPendingTasks = false;
            _state = State.Disconnected;
            _failureHappened = false;
            if (_socket == null)
            {
                string connectionStatus = await ConnectServer();
                if (connectionStatus != "") return connectionStatus;
               
            }

            _state = State.Initializing;

            // For comPort 3 the server receives "INIT_SCN6 COM3.".
            if (!await SendData(MessageType.InitSCN6, $"COM{comPort}", preventRepeat: true))
            {
                // The socket is kept open here, so a later Initialize retries only the init
                // command.
                _state = State.Searching;
                return "Can't initialize server, see more in \"" + _outputFilePath + " \" file.";
            }

            _state = State.Running;
            return "";
        }
        public async Task<string> Close(bool emergency = false)
        {
            string returnString = "";
            _cancelAllPendingTasks = true;
            await Task.Delay(10);
            if (emergency)
            {
                // Forced sends bypass the semaphore and the cancel flag, so these shutdown
                // commands go out even though pending sends are being cancelled.
                if (!await SendData(MessageType.StopMoveSCN6, force: true))
                {
                    returnString += "Can't stop move.";
                }
            }
            else
            {
                if (!await SendData(MessageType.HomingMoveSCN6, force: true))
                {
                    returnString += "Can't perform homing move.";
                }
            }
            if (!await SendData(MessageType.CloseServer, force: true))
            {
                // If both commands fail, the result is "Can't perform homing move.\nCan't close
                // server."
                returnString += (returnString.Length > 0 ? "\n" : "") + "Can't close server.";
            }

            await Task.Run(() => _socket?.Close()); // The send could be closed during the task wait
            _socket = null; // A new initialization connects again
            return returnString;
        }
        private SemaphoreSlim _sendSemaphore = new SemaphoreSlim(0, 1);
        public async Task<bool> SendData(MessageType messageType, string additional = "", bool force = false, bool preventRepeat = false)
        {
            if (!force)
            {
                // This check runs before waiting on the semaphore, so a repeated command returns
                // at once even while another send is in progress.
                if (preventRepeat && _lastOrder == messageType) return _lastDataReturn;
                await _sendSemaphore.WaitAsync();
                if (_cancelAllPendingTasks) // Release and ask for quit
                {
                    _sendSemaphore.Release();
                    return false;
                }
            }
            _lastOrder = messageType;

            string message = null;
            switch (messageType)
            {
                case MessageType.InitSCN6:
                    message = "INIT_SCN6 " + additional;
                    break;
                case MessageType.OpenSCN6:
                    message = "OPEN_SCN6";
                    break;
                case MessageType.CloseSCN6:
                    message = "CLOSE_SCN6";
                    break;
                case MessageType.MoveSCN6:
                    message = "MOVE_SCN6 " + additional;
                    break;
                case MessageType.MoveBlockingSCN6:
                    message = "MOVE_BLOCKING_SCN6 " + additional;
                    break;
                case MessageType.StopMoveSCN6:
                    message = "STOP_MOVE_SCN6";
                    break;
                case MessageType.HomingMoveSCN6:
                    message = "HOMING_MOVE_SCN6";
                    break;
                case MessageType.SetSpeedSCN6:
                    message = "SET_SPEED_SCN6 " + additional;
                    break;
                case MessageType.SetAccelSCN6:
                    message = "SET_ACCEL_SCN6 " + additional;
                    break;
                case MessageType.CloseServer:
                    message = "CLOSE_SERVER";
                    break;
                default:
                    // Reached only for values outside the declared enum members.
                    throw new System.Collections.Generic.KeyNotFoundException();
            }
            bool returnValue = await SendDataAndVerify(message);
            if (!returnValue)
            {
                if (verbose) Debug.Log(string.Format("Failure for sending data {0}.", messageType));
                _failureHappened = true;
            }
            // Only non-forced calls acquired the semaphore, so only they release it.
            if (!force)
            {
                _sendSemaphore.Release();
            }

            _lastDataReturn = returnValue;
            return returnValue;
        }
        public static int SpeedToSCN6Speed(float speed)
        {
            // Scales by 37500, rounds, and clamps to 0..7500: 0.1 gives 3750, 0.5 gives 18750
            // clamped to 7500, and a negative speed gives 0.
            return Mathf.Clamp(Mathf.RoundToInt(speed * 37500f), 0, 7500); // 7500 max speed
        }
        public static void ResetLogs()
        {
            if (File.Exists(_outputFilePath)) File.Delete(_outputFilePath);
        }
        /// <summary>
        /// Tries each resolved address in turn and returns the first connected socket, or null if
        /// none connects; connection errors are swallowed and each failed socket is closed.
        /// </summary>
        private static Socket ConnectSocket(string server, int port)
        {
            Socket s = null;
            IPAddress[] hostEntry = Dns.GetHostAddresses(server);

            foreach (IPAddress address in hostEntry)
            {
                IPEndPoint ipe = new IPEndPoint(address, port);
                Socket tempSocket =
                    new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    tempSocket.Connect(ipe);
                }
                catch (Exception){ }

                if (tempSocket.Connected)
                {
                    s = tempSocket;
                    break;
                }
                tempSocket.Close();
            }
            return s;
        }
        /// <summary>
        /// Returns the first port at or above startPort that PortIsAvailable accepts.
        /// </summary>
        private static int GetAvailablePort(int startPort)
        {
            
            int port = startPort;
            for (; !PortIsAvailable(port); port++)
            {
                // Incrementing port
            }

            return port;
        }
        /// <summary>
        /// A port counts as taken if a TCP listener uses it or any active TCP connection has it as
        /// its local port.
        /// </summary>
        private static bool PortIsAvailable(int port)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            if (ipGlobalProperties.GetActiveTcpListeners().Any(endPoint => endPoint.Port == port)) return false;

            foreach (TcpConnectionInformation info in tcpConnInfoArray)
            {
                if (info.LocalEndPoint.Port == port)
                {
                    return false;
                }
            }
            return true;
        }
        private Process LaunchSCN6Server(int port, string options = "")
        {
            // Ends any running process with the server executable's name and waits for that to
            // finish before starting a new one.
            Process killProcess = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd.exe",
                Arguments = "/C taskkill /F /im "  + _scn6ServerPath.Split('\\').Last(),
                UseShellExecute = true
            };

            killProcess.StartInfo = startInfo;
            killProcess.Start();
            killProcess.WaitForExit();

            Process process = null;
            ProcessStartInfo startInfo2 = new ProcessStartInfo
            {
                FileName = (_useStreamingAssets ? Application.streamingAssetsPath + @"\" : "") +  _scn6ServerPath,
                Arguments = string.Format("{0} {1}", port, _outputFilePath),

                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                // Start the process with the info we specified.
                process = Process.Start(startInfo2);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                if (verbose) Debug.LogError(string.Format("Error while trying to open the specified file for launching the process. Details: {0}", e));
            }
            catch (System.ObjectDisposedException e)
            {
                if (verbose) Debug.LogError(string.Format("Process object has already been deleted. Details: {0}", e));
            }
            catch (System.PlatformNotSupportedException e)
            {
                if (verbose) Debug.LogError(string.Format("Process cannot be launched on this platform. Details: {0}", e));
            }
            catch (System.InvalidOperationException e)
            {
                if (verbose) Debug.LogError(string.Format("Filename not specified for launching scn6 server. Details: {0}", e));
            }
            // Null when one of the caught start errors occurred, which ConnectServer reports as a
            // launch failure.
            return process;
        }
        private async Task<string> ConnectServer()
        {
            // On failure the state goes back to Disconnected; on success it stays Searching until
            // Initialize sets Initializing.
            _state = State.Searching;

            int newPort = GetAvailablePort(_startPort);

            Process process = await Task.Run(() => LaunchSCN6Server(newPort));
            if (process == null)
            {
                _state = State.Disconnected;
                return "Cannot launch server process";
            }

            _socket = await Task.Run(() => ConnectSocket("127.0.0.1", newPort));
            if (_socket == null)
            {
                _state = State.Disconnected;
                return "Can't connect to server socket.";
            }
            _socket.ReceiveTimeout = (int)ReceiveTimeout;
            _socket.SendTimeout = (int)SendTimeout;
            return "";
        }
        private void SendData(string msg)
        {
            // A socket error drops the socket and marks the state Disconnected, so the following
            // WaitMessage returns "" and the command counts as failed.
            try
            {
                _socket?.Send(Encoding.ASCII.GetBytes(msg + "."));
            }
            catch (System.ObjectDisposedException)
            {
                _socket = null;
                _state = State.Disconnected;
            }
            catch (System.Net.Sockets.SocketException)
            {
                _socket = null;
                _state = State.Disconnected;
            }
        }
        private async Task<string> WaitMessage()
        {
            // Replies split off an earlier receive are returned first, in arrival order, before
            // the socket is read again.
            if(_pendingReceivedMessages.Count > 0) return _pendingReceivedMessages.Dequeue();
            try
            {
                byte[] buffer = new byte[_messageSize];
                Socket socket = _socket; // null once a send failed: no reply comes
                if (socket == null) return "";
                int bytesRead = await Task.Run(() => socket.Receive(buffer));
                // Zero bytes means the peer closed the connection; "" then fails the
                // expected-reply check.
                if (bytesRead <= 0) return "";
                string returnString = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                // One receive can hold several replies. "OK.DONE." returns "OK" and queues "DONE";
                // a single reply such as "OK." is returned with its dot, which the overload below
                // strips.
                if(returnString.Count(c => c == '.') > 1) {
                    string[] splitResult = returnString.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string message in splitResult.Skip(1))
                    {
                        _pendingReceivedMessages.Enqueue(message);
                    }

                    return splitResult.First();
                }
                return returnString;
            }
            catch(System.Net.Sockets.SocketException e)
            {
                // A receive that exceeds ReceiveTimeout throws; it is logged, flagged as a failure
                // and yields "".
                if (verbose) Debug.LogWarning(string.Format("Socket receiving timeout, details: {0}", e));
                _failureHappened = true;
            }
            return "";
        }
        private async Task<bool> WaitMessage(string expectedMsg)
        {
            // Compares only the text before the first dot, so "OK." and "OK" both match "OK".
            return (await WaitMessage()).Split('.').First() == expectedMsg;
        }
        private async Task<bool> SendDataAndVerify(string data)
        {
            // Waits for "OK" first and then "DONE"; if "OK" does not arrive, "DONE" is never
            // awaited.
            SendData(data);
            bool returnValue = await WaitMessage("OK");
            if (returnValue) returnValue = await WaitMessage("DONE");
            
            return returnValue;
        }
    }
}
