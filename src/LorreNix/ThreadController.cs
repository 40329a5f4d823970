/*
 * Runs a loop on one background thread owned by a GameObject, and stops it when the object is
 * destroyed or the application quits. StartThread stores the optional stop callback, then starts
 * the loop; any exception from the loop is logged unless it is an abort. StopThread calls the
 * callback, waits up to 200 ms for the loop to end, then aborts the thread.
 */
using System;
using System.Threading;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
	public class ThreadController : MonoBehaviour
	{
		private Thread _thread;
		private Action _onStop;

		public static ThreadController Instantiate(Transform parent, string name)
		{
			var gameObject = new GameObject(name);
			gameObject.transform.SetParent(parent);
			return gameObject.AddComponent<ThreadController>();
		}

		public void StartThread(Action loop)
		{
			StartThread(loop, null);
		}

		public void StartThread(Action loop, Action onStop)
		{
			_onStop = onStop;
			_thread = new Thread(() =>
			{
				try { loop(); }
				catch (Exception e) { if (!(e is ThreadAbortException)) Debug.LogException(e); }
			}) { IsBackground = true };
			_thread.Start();
		}

		public bool IsRunning()
		{
			return _thread != null && _thread.IsAlive;
		}

		// onStop makes the loop end; what is still running after a short wait is aborted.
		public void StopThread()
		{
			if (_thread == null)
				return;
			try { _onStop?.Invoke(); }
			finally
			{
				if (!_thread.Join(200))
					_thread.Abort();
			}
		}

		private void OnDestroy()
		{
			StopThread();
		}

		private void OnApplicationQuit()
		{
			StopThread();
		}
	}
}
