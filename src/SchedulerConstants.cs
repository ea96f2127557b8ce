namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	/// <summary>
	/// Time constants, in seconds, shared by the scheduler decisions.
	/// </summary>
	public static class SchedulerConstants
	{
		#region Constants

		/// <summary>
		/// Number of seconds in one day.
		/// </summary>
		public const int SecondsPerDay = 86400;

		/// <summary>
		/// Number of seconds in one hour.
		/// </summary>
		public const int SecondsPerHour = 3600;

		#endregion
	}
}
