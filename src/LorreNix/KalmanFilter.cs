using System;

namespace LorreNix.PlatformPackage
{
	// State: position, velocity, acceleration, jerk; time in seconds; measured: position.
	public class KalmanFilter
	{
		public enum KalmanModel { CONSTANT_JERK }

		public struct Estimate
		{
			public float x;
		}

		private const int N = 4;
		private double[] _x = new double[N];
		private double[,] _p = new double[N, N];
		private float _processNoise;
		private float _confidenceMeasure;
		private DateTime _date;

		// Starts at the value, at rest, with the measure's variance on it.
		public KalmanFilter(float value, KalmanModel model, float processNoise, float confidenceMeasure, DateTime date)
		{
			_x[0] = value;
			_p[0, 0] = confidenceMeasure;
			_processNoise = processNoise;
			_confidenceMeasure = confidenceMeasure;
			_date = date;
		}

		public float GetProcessNoise() { return _processNoise; }
		public void SetProcessNoise(float value) { lock (this) _processNoise = value; }
		public float GetConfidenceMesure() { return _confidenceMeasure; }
		public void SetConfidenceMesure(float value) { lock (this) _confidenceMeasure = value; }

		public void Apply(float value, DateTime date)
		{
			lock (this)
			{
				double dt = Seconds(date);
				_x = Predict(dt);
				// P = F P Ft + Q, with Q = processNoise * dt on each state
				var fp = new double[N, N];
				for (int i = 0; i < N; i++)
					for (int j = 0; j < N; j++)
						for (int k = i; k < N; k++)
							fp[i, j] += Transition(i, k, dt) * _p[k, j];
				for (int i = 0; i < N; i++)
					for (int j = 0; j < N; j++)
					{
						double sum = i == j ? _processNoise * dt : 0;
						for (int k = j; k < N; k++)
							sum += fp[i, k] * Transition(j, k, dt);
						_p[i, j] = sum;
					}
				_date = date > _date ? date : _date;

				// Correct with the measure of the position.
				double s = _p[0, 0] + _confidenceMeasure;
				double error = value - _x[0];
				var row = new double[N];
				for (int j = 0; j < N; j++)
					row[j] = _p[0, j];
				for (int i = 0; i < N; i++)
				{
					double gain = row[i] / s;
					_x[i] += gain * error;
					for (int j = 0; j < N; j++)
						_p[i, j] -= gain * row[j];
				}
			}
		}

		public Estimate PredictWithoutChange(DateTime date)
		{
			lock (this)
				return new Estimate { x = (float)Predict(Seconds(date))[0] };
		}

		// Called during a pause: the filter's time moves on, its state does not.
		public void Wait()
		{
			lock (this)
				_date = DateTime.Now;
		}

		private double Seconds(DateTime date)
		{
			return Math.Max(0, (date - _date).TotalSeconds);
		}

		// F[i, k] = dt^(k - i) / (k - i)!
		private static double Transition(int i, int k, double dt)
		{
			double f = 1;
			for (int n = 1; n <= k - i; n++)
				f *= dt / n;
			return f;
		}

		private double[] Predict(double dt)
		{
			var x = new double[N];
			for (int i = 0; i < N; i++)
				for (int k = i; k < N; k++)
					x[i] += Transition(i, k, dt) * _x[k];
			return x;
		}
	}
}
