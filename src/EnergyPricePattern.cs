/*
 * Holds a price curve as paired lists of times and prices, and repeats it endlessly with a period
 * of the last time minus the first. A private cursor made of m_currentIndex and m_repeatCount
 * walks the repeated points. Reset moves the cursor to a point at or before time zero, and Next
 * steps it forward and wraps into the next repeat. Both price lookups move this shared cursor, and
 * the average continues from where GetEnergyPriceForTime leaves it.
 */
#region Imported Namespaces

using System;
using System.Collections.Generic;

using Syrofen.Support.Library;

using Syrofen.Calculations.Pressure.CommonLanguageRuntimeLibrary.Utilities;
#endregion

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public class EnergyPricePattern
    {
        #region Constructors

        /// <summary>
        /// billingPeriod is read only by GetPeakDemandChargePerDay, which divides it by
        /// SchedulerConstants.SecondsPerDay.
        /// </summary>
        public EnergyPricePattern(bool includePeakDemandCharge, double peakDemandCharge, int billingPeriod)
        {
            m_includePeakDemandCharge = includePeakDemandCharge;
            m_peakDemandCharge = peakDemandCharge;
            m_billingPeriod = billingPeriod;
        }

        /// <summary>
        /// The billing period stays 0, so GetPeakDemandChargePerDay divides by zero days and the
        /// double arithmetic gives infinity or NaN rather than throwing.
        /// </summary>
        public EnergyPricePattern()
        {
            m_includePeakDemandCharge = false;
            m_peakDemandCharge = 0;
            m_billingPeriod = 0;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the time-weighted mean of a step function, where each sample's price holds until
        /// the next sample. With points 0:10, 3600:20, 7200:10 and a range of 1800 to 5400, the
        /// samples are (1800,10), (3600,20) and (5400,...), so the result is (10*1800 +
        /// 20*1800)/3600 = 15.
        /// </summary>
        public double GetAverageEnergyPriceBetweenTimes(int timeInSecondsStart, int timeInSecondsEnd)
        {
            if (m_times == null)
                m_times = new List<int>();
            // With fewer than two points, or a zero-length range, the price is constant, and
            // returning here also avoids dividing by zero at the end.
            if (m_times.Count == 0)
                return GetEnergyPriceForTime(timeInSecondsStart);
            if (m_times.Count == 1)
                return GetEnergyPriceForTime(timeInSecondsStart);
            if (timeInSecondsStart == timeInSecondsEnd)
                return GetEnergyPriceForTime(timeInSecondsStart);

            List<int> integrationTimes = new List<int>();
            List<double> integrationPrices = new List<double>();
            
            integrationTimes.Add(timeInSecondsStart);
            // GetEnergyPriceForTime resets the cursor and leaves it on the first point after the
            // start, so the loops below continue from there.
            integrationPrices.Add(GetEnergyPriceForTime(timeInSecondsStart));

            if (timeInSecondsStart >= this.CurrentTime)
            {
                do
                {
                    Next();
                }

                while (timeInSecondsStart >= this.CurrentTime);

            }

            // Adds every point, across repeats, after the start and up to and including the end.
            if (timeInSecondsEnd >= this.CurrentTime)
            {
                do
                {
                    integrationTimes.Add(this.CurrentTime);
                    integrationPrices.Add(this.CurrentEnergyPrice);
                    Next();
                }
                while (timeInSecondsEnd >= this.CurrentTime);
            }

            // The closing sample only supplies the end time, because the sum uses the left price
            // of each interval.
            integrationTimes.Add(timeInSecondsEnd);
            integrationPrices.Add(this.CurrentEnergyPrice);

            double under_the_curve = 0;
            for (int i = 0; i < integrationTimes.Count - 1; i++)
            {
                int delta_t = integrationTimes[i + 1] - integrationTimes[i];
                under_the_curve = integrationPrices[i] * delta_t + under_the_curve;
            }

            return under_the_curve / (timeInSecondsEnd - timeInSecondsStart);
        }

        /// <summary>
        /// Returns the price of the last point at or before timeInSeconds. No points gives 1.0, and
        /// a single point gives its price at any time. With points 0:10, 3600:20, 7200:10, a time
        /// of 5000 passes 0 and 3600 and returns 20. A time before the reset position returns 0.
        /// </summary>
        public double GetEnergyPriceForTime(int timeInSeconds)
        {
            if (m_times == null)
                m_times = new List<int>();
            if (m_times.Count == 0)
                return 1.0;

            if (m_times.Count == 1)
            {
                if (m_energyPrices == null)
                    m_energyPrices = new List<double>();
                return m_energyPrices[0];
            }

            Reset();

            double result = 0;

            if (timeInSeconds >= this.CurrentTime)
            {
                do
                {
                    result = this.m_energyPrices[this.m_currentIndex];
                    Next();
                }
                while (timeInSeconds >= this.CurrentTime);
            }

            return result;
        }

        public double GetPeakDemandCharge(double peakDemand)
        {
            return m_peakDemandCharge * peakDemand;
        }

        /// <summary>
        /// With m_billingPeriod at 30 times SecondsPerDay, the result is a thirtieth of
        /// GetPeakDemandCharge(peakDemand).
        /// </summary>
        public double GetPeakDemandChargePerDay(double peakDemand)
        {
            double billingPeriodInDays = Convert.ToDouble(m_billingPeriod) / SchedulerConstants.SecondsPerDay;
            return m_peakDemandCharge * peakDemand / billingPeriodInDays;
        }

        /// <summary>
        /// Appends to both lists together so their indexes stay paired, and does no sorting or
        /// checking.
        /// </summary>
        public void AddPoint(int timeInSeconds, double energyPrice)
        {
            if (m_times == null)
                m_times = new List<int>();
            m_times.Add(timeInSeconds);
            if (m_energyPrices == null)
                m_energyPrices = new List<double>();
            m_energyPrices.Add(energyPrice);
        }

        /// <summary>
        /// Returns the first failure found, so duplicates are reported ahead of ordering errors.
        /// FirstTimeIsZero is returned when the second stored time is zero. The first and last
        /// prices must agree within 0.001 because Next wraps from the last point onto the first
        /// point of the next repeat, which falls at the same instant.
        /// </summary>
        public PatternValidationFailureType GetIsValid()
        {
            if (m_times == null)
                m_times = new List<int>();
            if ( m_times.Count < 1)
                return PatternValidationFailureType.NotEnoughPoints;

            if (m_times.Count > 1)
            {
                if (m_times[1] == 0)
                    return PatternValidationFailureType.FirstTimeIsZero;
            }

            if (CheckForDuplicateTimes())
            {
                return PatternValidationFailureType.DuplicateTimes;
            }

            if (m_energyPrices == null)
                m_energyPrices = new List<double>();
            if (!MathLibrary.EqualsWithinAbsoluteTolerance(m_energyPrices[0], m_energyPrices[m_energyPrices.Count - 1], 1E-03))
            {
                return PatternValidationFailureType.LastMultiplierMustMatchStartMultiplier;
            }

            if (CheckForOutOfOrderTimes())
            {
                return PatternValidationFailureType.PatternPointsOutOfOrder;
            }

            return PatternValidationFailureType.NoError;

        }

        public int Count
        {
            get 
            {
                if (m_times == null)
                    m_times = new List<int>();

                return m_times.Count;
            }
        }


        #endregion

        #region Internal Methods

        /// <summary>
        /// Steps back by whole pattern lengths until CurrentTime is at most zero. For example, with
        /// times 600, 3600 and 87000 the length is 86400, so one step gives repeat -1 and a
        /// CurrentTime of 600 - 86400 = -85800.
        /// </summary>
        private void Reset()
        {
            if (m_times == null)
                m_times = new List<int>();
            if (m_times.Count == 0)
                return;

            m_currentIndex = 0;
            m_repeatCount = 0;

            while (this.CurrentTime > 0)
            {
                if (--m_currentIndex < 0)
                {
                    --m_repeatCount;
                    m_currentIndex = 0;
                }
            }
        }

        /// <summary>
        /// Going below index zero lowers the repeat count and returns to index 0, not to the last
        /// point.
        /// </summary>
        private void Previous()
        {
            if (--m_currentIndex < 0)
            {
                // Went below zero, wrap around to front 
                --m_repeatCount;
                m_currentIndex = 0;
            }
        }

        /// <summary>
        /// Index 0 of the next repeat falls at the same time as the last point, since the length is
        /// the last time minus the first.
        /// </summary>
        private void Next()
        {
            if (++m_currentIndex > this.m_times.Count-1)
            {
                // Went past end, wrap around to start
                ++this.m_repeatCount;
                this.m_currentIndex = 0;
            }
        }

        /// <summary>
        /// Returns true on the first time that appears twice. Only the dictionary keys matter.
        /// </summary>
        private bool CheckForDuplicateTimes()
        {
            if (m_times == null)
                m_times = new List<int>();
            if (m_times.Count < 2)
                return false;

            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            
            foreach (int time in m_times)
            {
                if (dictionary.ContainsKey(time))
                {
                    return true;
                }
                dictionary[time] = 0;
            }

            return false;
        }

        private bool CheckForOutOfOrderTimes()
        {
            if (m_times == null)
                m_times = new List<int>();
            if (m_times.Count < 2)
                return false;

            for (int i = 1; i < m_times.Count; i++)
            {
                // Equal neighbours also count, so times must strictly increase.
                if (m_times[i] <= m_times[i - 1])
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Properties

        private int CurrentIndex
        {
            get
            { 
                return m_currentIndex;
            }
        }

        private int RepeatCount
        {
            get 
            {
                return m_repeatCount;
            }
        }

        private double CurrentEnergyPrice
        {
            get 
            {
                return m_energyPrices[m_currentIndex];
            }
        }
        
        private int CurrentTime
        {
            get
            {
                if (m_times == null)
                    m_times = new List<int>();

                // For example, with times 0, 3600 and 86400, index 1 in repeat 2 is 3600 + 2*86400
                // = 176400.
                return m_times[m_currentIndex] + PatternLengthInSeconds * (m_repeatCount);
            }
        }

        private int PatternLengthInSeconds
        {
            get
            {
                if (m_times == null)
                    m_times = new List<int>();
                if (m_times.Count < 2)
                    return 0;

                return m_times[m_times.Count - 1] - m_times[0];
            }
        }

        private List<int> Times
        {
            get
            {
                if (m_times == null)
                    m_times = new List<int>();
                return m_times;
            }
        }

        private List<double> EnergyPrices
        {
            get
            {
                if (m_energyPrices == null)
                    m_energyPrices = new List<double>();
                return m_energyPrices;
            }
        }

        private bool IncludePeakDemandCharge
        {
            get 
            {
                return m_includePeakDemandCharge;
            }
        }

        private double PeakDemandCharge
        {
            get 
            {
                return m_peakDemandCharge;
            }
        }

        private int BillingPeriod
        {
            get 
            {
                return m_billingPeriod;
            }
        }
        #endregion

        #region Data

        List<int> m_times;
        List<double> m_energyPrices;
        /// <summary>
        /// Shared cursor state, which every lookup changes.
        /// </summary>
        int m_currentIndex;
        int m_repeatCount;
        bool m_includePeakDemandCharge;
        double m_peakDemandCharge;
        int m_billingPeriod;

        #endregion
    }
}
