/*
 * Holds five weights, one each for pressure, velocity, pump starts, final tank level and tank
 * level. The constructor sets them once and read-only properties expose them, so an instance
 * cannot change after it is built.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	/// <summary>
	/// Class used to store the penalty factors for the scheduler's penalty function.
	/// </summary>
	public class PenaltyFactors
	{
		double m_pressure;
		double m_velocity;
		double m_pumpStarts;
		double m_tankFinalLevel;
		double m_tankLevel;

		/// <summary>
		/// Arguments are stored exactly as given, with no range or sign check, so zero or negative
		/// factors pass through unchanged.
		/// </summary>
		public PenaltyFactors(double pressure, double velocity, double pumpStarts, double tankFinalLevel, double tankLevel)
		{
			m_pressure = pressure;
			m_velocity = velocity;
			m_pumpStarts = pumpStarts;
			m_tankFinalLevel = tankFinalLevel;
			m_tankLevel = tankLevel;
		}

		public double Pressure
		{
			get
			{
				return m_pressure;
			}
		}

		public double Velocity
		{
			get
			{
				return m_velocity;
			}
		}

		public double PumpStarts
		{
			get
			{
				return m_pumpStarts;
			}
		}

		public double TankFinalLevel
		{
			get
			{
				return m_tankFinalLevel;
			}
		}
		
		public double TankLevel
		{
			get
			{
				return m_tankLevel;
			}
		}
	}
}
