using UnityEngine;

namespace LorreNix
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T _instance;

		// Also read from the SDK threads: while the registered one is alive, nothing else is touched.
		public static T Instance
		{
			get
			{
				if (_instance)
					return _instance;
				_instance = FindObjectOfType<T>();
				if (!_instance)
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				return _instance;
			}
		}

		protected virtual void Awake()
		{
			_instance = this as T;
		}
	}
}
