/*
 * Holds a schedule's total length and the spacing between its control times, both in one time
 * unit.
 */
#region Imported Namespaces

#endregion

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public class ScheduleDefinition
    {
        public ScheduleDefinition(int scheduleDuration, int scheduleInterval)
        {
            m_scheduleDuration = scheduleDuration;
            m_scheduleInterval = scheduleInterval;
        }

        public int GetNumberOfControlTimes()
        {
            // Integer division counts both endpoints, so a duration of 86400 and an interval of
            // 3600 give 25. A zero interval throws DivideByZeroException.
            return m_scheduleDuration / m_scheduleInterval + 1;
        }

        public int ScheduleDuration
        {
            get
            {
                return m_scheduleDuration;
            }
        }

        public int ScheduleInterval
        {
            get
            {
                return m_scheduleInterval;
            }
        }

        private int m_scheduleDuration;
        private int m_scheduleInterval;
    }
}
