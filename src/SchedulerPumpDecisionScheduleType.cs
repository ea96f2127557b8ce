/*
 * Whether a pump decision schedule covers the full period or a part, with or without its start or
 * end.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public enum SchedulerPumpDecisionScheduleType
   {
      FullSchedule = 0,
      PartialScheduleIncludingStart = 1,
      PartialScheduleIncludingEnd = 2,
      PartialSchedule = 3
   }
}
