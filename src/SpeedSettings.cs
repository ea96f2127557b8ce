using System;
using System.Collections.Generic;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	/// <summary>
	/// Class used to store data about a mechanical pump's speed settings: e.g., min and max speeds, speed increment size, etc.
	/// </summary>
	public class SpeedSettings
	{
		/// <summary>
		/// Built lazily on first read and then cached. This is valid because no setting can change
		/// after construction.
		/// </summary>
		double[] m_speedValueList = null;
		double m_maximumSpeed;
		double m_minimumSpeed;
		double m_speedIncrement;
		bool m_allowZeroSpeed;

		/// <summary>
		/// Initializes speed settings class with speed settings associated with single hydraulic time.
		/// </summary>
		/// <param name="maximumSpeed">Maximum speed setting allowed.</param>
		/// <param name="minimumSpeed">Minimum speed setting allowed.</param>
		/// <param name="speedIncrement">Maximum speed increment allowed.</param>
		/// <param name="allowZeroSpeed">True indicates that the pump can be turned off.</param>
		public SpeedSettings(double maximumSpeed, double minimumSpeed, double speedIncrement, bool allowZeroSpeed)
		{
			// Check that the minimum speed is never less than zero.
			double calculatedMinimumSpeed = (minimumSpeed >= 0) ? minimumSpeed : 0;

			// Set minimum speed
			m_minimumSpeed = (maximumSpeed < calculatedMinimumSpeed) ? maximumSpeed : calculatedMinimumSpeed;

			// Set maximum speed
			m_maximumSpeed = (maximumSpeed > calculatedMinimumSpeed) ? maximumSpeed : calculatedMinimumSpeed;

			// Set the speed increment.
			m_speedIncrement = System.Math.Abs(speedIncrement);

			m_allowZeroSpeed = allowZeroSpeed;

			// Clears the cache so the list is always built from the final settings.
			m_speedValueList = null;
		}

		public double[] SpeedValueList
		{
			get
			{
				if (m_speedValueList == null)
				{
					List<double> speedValueList = new List<double>();

					// Zero is added only when the minimum sits clearly above zero, so a minimum of
					// 0 does not produce a duplicate 0 entry.
					if (m_allowZeroSpeed && ((m_minimumSpeed - 0.001) > 0))
					{
						speedValueList.Add(0);
					}

					// When the minimum equals the maximum, the range is 0, the loop adds nothing,
					// and the list holds only the maximum speed.
					double calculatedRange = m_maximumSpeed - m_minimumSpeed;

					// If the range of values divided by the speed increment comes out to an exact value (within the floating point
					// rounding error), there will be an issue enumerating the range. This can be eliminated by decreasing the 
					// range by a tiny value to let the numbers oveflow during the floating point operations.
					double minimumRange = calculatedRange - 0.000000000001;

					// Test to see if the speed increment "overshoots" given the range of speed values provided. This means that
					// the maximum speed value is not a "multiple" of the speed increment.
					if ((System.Math.Ceiling(calculatedRange / m_speedIncrement) > System.Math.Ceiling(minimumRange / m_speedIncrement)))
					{
						calculatedRange = minimumRange;
					}

					// The step count is rounded up, so the actual step never exceeds the requested
					// increment. For min 0.5, max 1.0 and increment 0.2, the count is 3, the step
					// is about 0.1667, and the list is 0.5, 0.6667, 0.8333, 1.0. No step keeps within
					// a zero increment, so then only off (when allowed) and the maximum are listed.
					double stepCount = (m_speedIncrement > 0) ? System.Math.Ceiling(calculatedRange / m_speedIncrement) : 0;

					double calculatedSpeedIncrement = calculatedRange / stepCount;

					// Enumerate values from bottom of range to top of range (m_minimumSpeed to m_maximumSpeed).
					double speed = m_minimumSpeed;
					// The loop stops short of the maximum, which is appended exactly afterwards so
					// that rounding drift cannot replace it. For min 0.5, max 1.0 and increment
					// 0.25, the list is 0.5, 0.75, 1.0.
					for (int i = 0; i < stepCount; i++)
					{
						speedValueList.Add(speed);
						speed = speed + calculatedSpeedIncrement;
					}

					// Always include the maximum speed.
					speedValueList.Add(m_maximumSpeed);

					m_speedValueList = new double[speedValueList.Count];
					speedValueList.CopyTo(m_speedValueList);
				}

				return m_speedValueList;
			}
		}

		public double MaximumSpeed
		{
			get
			{
				return m_maximumSpeed;
			}
		}

		public double MinimumSpeed
		{
			get
			{
				return m_minimumSpeed;
			}
		}

		public double SpeedIncrement
		{
			get
			{
				return m_speedIncrement;
			}
		}

		public bool AllowZeroSpeed
		{
			get
			{
				return m_allowZeroSpeed;
			}
		}
	}
}
