namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	/// <summary>
	/// Status is held as a double even though only 1 (on) and 0 (off) are described.
	/// </summary>
	public class PumpSpeedStatusPair
	{
		double m_speed;
		double m_status;

		/// <summary>
		/// Initializes pump speed/status value pair.
		/// </summary>
		/// <param name="pumpSpeed">Percent of rated speed entered as a number between 0 - 1.</param>
		/// <param name="pumpStatus">1 = on, 0 = off.</param>
		public PumpSpeedStatusPair(double pumpSpeed, double pumpStatus)
		{
			m_speed = pumpSpeed;
			m_status = pumpStatus;
		}

		public double Speed
		{
			get
			{
				return m_speed;
			}
		}

		public double Status
		{
			get
			{
				return m_status;
			}
		}
	}
}
