using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
	/// <summary>
	/// A foot platform with 4 K-FORCES plates.
	/// Available methods to control and get platform information.
	/// For more information, please check the user manual.
	/// </summary>
	[System.Serializable]
	public class KFORCEPlate
	{
		#region Fields

		/// <summary>
		/// Subtracted from every reading returned by GetTickInformation; replaced by Tare.
		/// </summary>
		internal TickInformation	tareBaseLine					= new TickInformation();
		/// <summary>
		/// -1 means no time baseline yet. It is shared across frames by reference and reset by
		/// Initialisation.
		/// </summary>
		private int					_timeBaseLine					= -1;
		private TickInformation		_lastTickInformations			= new TickInformation();

		public bool					verbose							= false;
		private SerialPort			_serialPort;
		private ThreadController	_threadController;
		/// <summary>
		/// _stopThread, _serialPort and _isPlatformInitialized are written by the caller and read
		/// by the reader thread.
		/// </summary>
		private bool				_stopThread;
		private bool				_isPlatformInitialized;
		private string				_lastPortName;

		private string				_platformName;
		
		//Linear dataflow from platform
		private System.DateTime		_timeBaseLine_DateTime;
		private KalmanFilter		_kalmanFilter_frontLeft;
		private KalmanFilter		_kalmanFilter_frontRight;
		private KalmanFilter		_kalmanFilter_rearLeft;
		private KalmanFilter		_kalmanFilter_rearRight;
		#endregion // Fields
		
		#region Methods

		/// <summary>
		/// Init thread and platform object
		/// </summary>
		/// <param name="name"></param>
		public void Activate(Transform threadParent, string name, string platformName)
		{
			_platformName			= platformName;
			_stopThread				= false;
			_isPlatformInitialized	= false;

			//Init thread and object if not already created
			if (_threadController == null || !_threadController.IsRunning())
			{
				_threadController = ThreadController.Instantiate(threadParent, name);
				_threadController.StartThread(StaticVR_Thread, Disable);
			}
		}

		/// <summary>
		/// Disable platform, close serial port
		/// </summary>
		public void Disable()
		{
			if (_serialPort != null && _serialPort.IsOpen)
			{
				if(verbose)
					Debug.Log("Disable platfrom " + _platformName);
				// The stop command goes out before closing, and ReadExisting drains the bytes
				// still buffered.
				StaticVR_Manager.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW);
				
				_serialPort.ReadExisting();
				_serialPort.Close();
			}
			
			_serialPort = null;
			// The reader loop exits at the start of its next iteration.
			_stopThread = true;
			_isPlatformInitialized = false;
		}

		/// <summary>
		/// Thread use to read data of serial port
		/// </summary>
		private void StaticVR_Thread()
		{
			System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
			stopwatch.Start();
		
			List<string> list = new List<string>();
			
			while (!_stopThread)
			{
				//Wait if application is not running
				if (StaticVR_Manager.GetState() != State.Running)
				{
					if (_kalmanFilter_frontLeft != null)
						_kalmanFilter_frontLeft.Wait();
					if (_kalmanFilter_frontRight != null)
						_kalmanFilter_frontRight.Wait();
					if (_kalmanFilter_rearLeft != null)
						_kalmanFilter_rearLeft.Wait();
					if (_kalmanFilter_rearRight != null)
						_kalmanFilter_rearRight.Wait();
				}
				
				if (_serialPort != null && _serialPort.IsOpen)
				{
					// Runs once per port: a 100 ms pause before each command, in the order
					// frequency, protocol, then start dataflow.
					if (!_isPlatformInitialized)
					{
						//Init platform
						Thread.Sleep(100);
						StaticVR_Manager.SendMessageToPort(_serialPort, StaticVRByteCode.SET_FREQUENCY_75HZ);
						if(verbose)
							Debug.Log("<b>" + _platformName + "</b> Send " + StaticVRByteCode.SET_FREQUENCY_75HZ.ToString());

						Thread.Sleep(100);
						StaticVR_Manager.SendMessageToPort(_serialPort, StaticVRByteCode.START_SOLVIRA_PROTOCOL);
						if(verbose)
							Debug.Log("<b>" + _platformName + "</b> Send " + StaticVRByteCode.START_SOLVIRA_PROTOCOL.ToString());

						Thread.Sleep(100);
						StaticVR_Manager.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
						if(verbose)
							Debug.Log("<b>" + _platformName + "</b> Send " + StaticVRByteCode.START_DATAFLOW.ToString());
						
						_isPlatformInitialized = true;
						// Starts the 30 s period after which START_DATAFLOW is sent again.
						stopwatch.Restart();
					}
					
					//Wait dataflow and extract tick informations
					try
					{
						// Each byte is stored as a two-digit upper-case hex string. Any read
						// exception drops the port.
						list.Add(_serialPort.ReadByte().ToString("X2"));
						// A frame is complete when its last three entries are FF FF FE, the marker
						// that also begins the next frame.
						if (ListContentMatch(list))
						{
							var content = ExtractContent(list);
							AddTickInformation(content);
						}
					}
					catch
					{
						if(verbose)
							Debug.LogError("Can't receive StaticVR data!");
						// The port is forgotten; the loop then waits until Initialisation supplies
						// a new one.
						Disconnected();
					}

					// START_DATAFLOW is sent again every 30 s while connected.
					if(stopwatch.Elapsed.TotalSeconds > 30)
					{
						stopwatch.Restart();
						try
						{
							StaticVR_Manager.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
						}
						catch (Exception e)
						{
							if(verbose)
								Debug.LogError("Can't write on StaticVR : " + e.Message);
							Disconnected();
						}
					}
				}
				else
				{
					// Forces the full init sequence when the next port is supplied.
					_isPlatformInitialized = false;
				}
			}
		}

		private void Disconnected()
		{
			if (_serialPort != null)
			{
				Debug.LogWarning("Platform " + _serialPort.PortName + " disconnected");
			}
			_serialPort = null;
		}

		#region Extract Content

		/// <summary>
		/// Check if content match linear starting sequence
		/// </summary>
		/// <param name="list">Content bytes list</param>
		/// <returns></returns>
		private bool ListContentMatch(List<string> list)
		{
			// More than four entries are needed, so a lone leading marker is not taken as a frame.
			return list.Count > 4 && list[list.Count - 3] == "FF" && list[list.Count - 2] == "FF" && list[list.Count - 1] == "FE";
		}

		/// <summary>
		/// Same but take the content and return it.
		/// Remove content from list
		/// </summary>
		/// <param name="list">Content bytes list</param>
		/// <returns></returns>
		private TickInformation ExtractContent(List<string> list)
		{
			if (list == null)
			{
				return null;
			}

			//Extract informations
			var range = list.GetRange(0, list.Count - 3);

			// Remove it from the full queue
			list.RemoveRange(0, list.Count - 3);

			//Return null if null or not matching
			if (range == null || range.Count < 3 || range[0] != "FF" || range[1] != "FF" || range[2] != "FE")
			{
				return null;
			}

			//Return content if full
			if (range.Count == 17)
			{
				return new TickInformation(range, ref _timeBaseLine, ref _timeBaseLine_DateTime);
			}

			return null;
		}

		#endregion // Extract Content

		#region Tick Information

		/// <summary>
		/// Update current tick informations
		/// </summary>
		/// <param name="tickInformation"></param>
		private void AddTickInformation(TickInformation tickInformation)
		{
			// Dropped frames leave the previous reading in place.
			if (tickInformation != null)
			{
				//Apply on raw platform value
				_lastTickInformations = tickInformation;
				
				//Apply on filtered platform value
				AddValueToKalman(ref _kalmanFilter_frontLeft, tickInformation.frontLeft, tickInformation.realTime);
				// Each corner has its own filter, created from its first value.
				AddValueToKalman(ref _kalmanFilter_frontRight, tickInformation.frontRight, tickInformation.realTime);
				AddValueToKalman(ref _kalmanFilter_rearLeft, tickInformation.rearLeft, tickInformation.realTime);
				AddValueToKalman(ref _kalmanFilter_rearRight, tickInformation.rearRight, tickInformation.realTime);
			}
		}

		#endregion // Tick Information
		
		#region Setter

		/// <summary>
		/// Init platform
		/// </summary>
		/// <param name="serialPort">Platform serial port</param>
		/// <param name="portName">COMX</param>
		public void Initialisation(SerialPort serialPort, string portName)
		{
			//Reset
			_timeBaseLine				= -1;
			// The filters are dropped so that a new port seeds them from its own first values.
			_kalmanFilter_frontLeft		= null;
			_kalmanFilter_frontRight	= null;
			_kalmanFilter_rearLeft		= null;
			_kalmanFilter_rearRight		= null;
			_isPlatformInitialized		= false;
			
			//Init
			_lastPortName			= portName;
			_serialPort				= serialPort;
			if(verbose)
				Debug.Log("[StaticVR] Init platform at " + portName + " (" + (serialPort != null && serialPort.IsOpen) + ", " + serialPort?.PortName + ")");
		}

		#endregion // Setter

		#region Public getter

		/// <summary>
		/// Return true if serial port is open
		/// </summary>
		/// <returns></returns>
		public bool IsPortOpen()
		{
			if (_serialPort == null || !_serialPort.IsOpen)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		/// <summary>
		/// Return platform name
		/// </summary>
		/// <returns></returns>
		public string GetPlatformName()
		{
			return _platformName;
		}

		/// <summary>
		/// Return platform port name
		/// </summary>
		/// <returns></returns>
		public string GetPortName()
		{
			return _lastPortName;
		}
		
		/// <summary>
		/// Take a tare to the current platform value
		/// </summary>
		public void Tare()
		{
			// Snapshots the untared reading. A second Tare replaces the baseline rather than
			// adding to it.
			tareBaseLine = GetRawTickInformation();
		}

		/// <summary>
		/// Return tick information without tare
		/// </summary>
		/// <returns></returns>
		public TickInformation GetTickInformation()
		{
			return GetRawTickInformation() - tareBaseLine;
		}
		
		public TickInformation GetTickInformation(DateTime date)
		{
			// Uses the filter estimate at the given date instead of the last raw frame.
			return GetTickInformationFromKalman(date) - tareBaseLine;
		}

		/// <summary>
		/// Return tick information with tarre informations
		/// </summary>
		/// <returns></returns>
		public TickInformation GetRawTickInformation()
		{
			// Never returns null, so the subtraction in GetTickInformation always has an operand.
			return (_lastTickInformations != null) ? _lastTickInformations : new TickInformation();
		}

		/// <summary>
		/// Calculate and return the Center of Gravity with tick informations
		/// </summary>
		/// <returns></returns>
		public Vector2 GetCoG()
		{
			// Each corner is weighted at (±1, ±1), with front at +y and right at +x. Example:
			// corners 10, 30, 10, 30 give (-10+30-10+30)/80 = 0.5 on x and 0 on y.
			var tickInformations = GetTickInformation();
			
			//If no weight found, return directly
			if (tickInformations.GetTotalWeight() < Singleton<StaticVR_Manager>.Instance.minimalWeight / 2)
			{
				return Vector2.zero;
			}
			
			return (new Vector2(-1.0f, 1.0f) * tickInformations.frontLeft
				+ new Vector2(1.0f, 1.0f) * tickInformations.frontRight
				+ new Vector2(-1.0f, -1.0f) * tickInformations.rearLeft
				+ new Vector2(1.0f, -1.0f) * tickInformations.rearRight) / (tickInformations.frontLeft + tickInformations.frontRight + tickInformations.rearLeft + tickInformations.rearRight);
		}
		
		public Vector2 GetCoG(DateTime date)
		{
			// Same formula as above, using the filter estimate at the given date.
			var tickInformations = GetTickInformation(date);
			
			//If no weight found, return directly
			if (tickInformations.GetTotalWeight() < Singleton<StaticVR_Manager>.Instance.minimalWeight / 2)
			{
				return Vector2.zero;
			}
			
			return (new Vector2(-1.0f, 1.0f) * tickInformations.frontLeft
			       + new Vector2(1.0f, 1.0f) * tickInformations.frontRight
			       + new Vector2(-1.0f, -1.0f) * tickInformations.rearLeft
			       + new Vector2(1.0f, -1.0f) * tickInformations.rearRight) / (tickInformations.frontLeft + tickInformations.frontRight + tickInformations.rearLeft + tickInformations.rearRight);
		}

		#endregion  // Public getter
		
		#region Kalman

		private void AddValueToKalman(ref KalmanFilter kalmanFilter, float value, DateTime date)
		{
			//Creation du kalmanFiltre
			if (kalmanFilter == null)
			{
				// The first value only seeds the filter; Apply is used from the second value
				// onward.
				kalmanFilter = new KalmanFilter(value,
					Singleton<StaticVR_Manager>.Instance.kalmanSettings.model,
					Singleton<StaticVR_Manager>.Instance.kalmanSettings.processNoise,
					Singleton<StaticVR_Manager>.Instance.kalmanSettings.confidenceMeasure,
					date);
			}
			else
			{
				//Reajustement des paramètres si besoin
				if (kalmanFilter.GetProcessNoise() != Singleton<StaticVR_Manager>.Instance.kalmanSettings.processNoise)
				{
					kalmanFilter.SetProcessNoise(Singleton<StaticVR_Manager>.Instance.kalmanSettings.processNoise);
				}

				if (kalmanFilter.GetConfidenceMesure() != Singleton<StaticVR_Manager>.Instance.kalmanSettings.confidenceMeasure)
				{
					kalmanFilter.SetConfidenceMesure(Singleton<StaticVR_Manager>.Instance.kalmanSettings.confidenceMeasure);
				}

				//Application de la donnee
				kalmanFilter.Apply(value, date);
			}
		}

		private float GetValueFromKalman(KalmanFilter kalmanFilter, DateTime date)
		{
			//If not enough data, return
			if (kalmanFilter == null)
			{
				// Corners that have not received a value yet read as 0.
				return 0;
			}

			return kalmanFilter.PredictWithoutChange(date).x;
		}

		private TickInformation GetTickInformationFromKalman(DateTime date)
		{
			//use default constructor
			var output = new TickInformation(date, 0, 0f,0f,0f,0f);

			//convert list item to one
			output.frontLeft = GetValueFromKalman(_kalmanFilter_frontLeft, date);
			output.frontRight = GetValueFromKalman(_kalmanFilter_frontRight, date);
			output.rearLeft = GetValueFromKalman(_kalmanFilter_rearLeft, date);
			output.rearRight = GetValueFromKalman(_kalmanFilter_rearRight, date);
			
			return output;
		}

		#endregion Kalman
		
		#endregion // Methods
	}
}
