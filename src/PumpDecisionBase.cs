#region Imported Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Syrofen.Support.Support;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Calculations.Pressure;
#endregion

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    /// <summary>
    /// A base class for pump operational decisions.  Provides some
    /// common members and their implementations.
    /// </summary>
    public abstract class PumpDecisionBase : DecisionBase
    {
        #region Constructor

        /// <summary>
        /// Validation uses m_schedule and both engine references, so these fields are assigned
        /// before ValidateStartTimeAndDuration and InitializeScheduleType run.
        /// </summary>
        public PumpDecisionBase(ScheduleDefinition schedule
                              , int pumpID
                              , string pumpLabel
                              , int startTime
                              , int duration
                              , IPressureEngineLinks pressureEngineLinks
                              , GeneticAlgorithmBase geneticAlgorithm)
            : base(pumpID, pumpLabel) 
        {
            m_schedule = schedule;
            m_startTime = startTime;
            m_duration = duration;
            m_pressureEngineLinks = pressureEngineLinks;
            m_geneticAlgorithm = geneticAlgorithm;
            ValidateStartTimeAndDuration(startTime, duration);
            InitializeScheduleType();
            InitializePumpOperationWarnings();
        }

        #endregion
        
        #region Public methods
        
        /// <summary>
        /// Writes this decision's setting for one hydraulic time to the engine: status 1 if the
        /// value is positive, else 0, and the value itself as the setting. Pump starts are recorded
        /// before the engine is changed.
        /// </summary>
        public override void ApplyDecisionToModel(
                                  int hydraulicTime
                                , Chromosome chromosome)
        {
            double valueToApply = GetValueToApplyForTime(
                                  hydraulicTime
                                , chromosome);

            int pumpIndex;
            int secondaryPumpIndex;

            //-1 means no valid value was returned.
            if (valueToApply != -1)
            {
                RecordPumpStartsForHydraulicTime(hydraulicTime, valueToApply);

                double EPANetStatus = 0;

                if (valueToApply > 0)
                {
                    EPANetStatus = 1;
                }

                // Pumps are identified by their DecisionID, which is derived from
                // the pump's HmID.
                pumpIndex = m_pressureEngineLinks.GetLinkIndex(DecisionID.ToString(CultureInfo.InvariantCulture));
                
                m_pressureEngineLinks.Status(pumpIndex, EPANetStatus);
                m_pressureEngineLinks.Setting(pumpIndex, valueToApply);

                // The secondary value is a count: the first runningSecondaryPumpCount secondary
                // pumps take the primary's status and setting and the rest are switched off. A
                // count above SecondaryPumpIDs.Count would index past the collection.
                if (SecondaryPumpIDs.Count > 0)
                {
                    int runningSecondaryPumpCount = GetSecondaryPumpValueToApplyForTime(
                                              hydraulicTime
                                            , chromosome);

                    if (runningSecondaryPumpCount != -1)
                    {
                        int lagPumpIndex;

                        for (lagPumpIndex = 0; lagPumpIndex < runningSecondaryPumpCount; lagPumpIndex++)
                        {
                            secondaryPumpIndex = m_pressureEngineLinks.GetLinkIndex(m_secondaryPumpIDs[lagPumpIndex].ToString(CultureInfo.InvariantCulture));

                            m_pressureEngineLinks.Status(secondaryPumpIndex, EPANetStatus);
                            m_pressureEngineLinks.Setting(secondaryPumpIndex, valueToApply);
                            RecordSecondaryPumpStartsForHydraulicTime(hydraulicTime, valueToApply, lagPumpIndex);
                        }

                        // The rest of the pumps and their PumpHmIDs should be off
                        for (int i = runningSecondaryPumpCount; i < SecondaryPumpIDs.Count; i++)
                        {
                            secondaryPumpIndex = m_pressureEngineLinks.GetLinkIndex(m_secondaryPumpIDs[i].ToString(CultureInfo.InvariantCulture));

                            m_pressureEngineLinks.Status(secondaryPumpIndex, 0);
                            m_pressureEngineLinks.Setting(secondaryPumpIndex, 0);
                            RecordSecondaryPumpStartsForHydraulicTime(hydraulicTime, 0, i);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns the fraction of recorded times with a warning, scaled by the configured
        /// multiplier. Example: 3 warnings in 12 records with multiplier 10 gives 2.5. No records
        /// gives 0.
        /// </summary>
        public override double GetOperationPenalty()
        {
            int operationCounts = m_times.Count;
            if (operationCounts == 0)
                return 0;

            double totalWarnings = 0;
            for (int i = 0; i < operationCounts; i++)
            {
                if (m_pumpOperationWarnings[i] == true)
                {
                    //If the pump is operating badly, incur a 1.0 penalty
                    //The eventual penalty applied to the decision is scaled by a setting multiplier.
                    totalWarnings += 1;
                }
            }

            return SchedulerInternalSettings.Instance().PumpBadOperationPenaltyMultiplier * (totalWarnings / operationCounts);

        }

        /// <summary>
        /// Adds exactly one warning flag per recorded time, so m_times and m_pumpOperationWarnings
        /// stay the same length, which GetOperationPenalty relies on. A bad primary pump means the
        /// secondaries are not checked.
        /// </summary>
        public override void RecordOperationForHydraulicTime(int hydraulicTime)
        {
            m_times.Add(hydraulicTime);
            if (CheckPumpForBadOperation(DecisionID) == true)
            {
                //If the primary pump is operating badly, record it.
                m_pumpOperationWarnings.Add(true);
            }
            else
            {
                //If the pumps secondary lead pumps are operating badly, record it.
                for (int i = 0; i < SecondaryPumpIDs.Count; i++)
                {
                    if (CheckPumpForBadOperation(SecondaryPumpIDs[i]))
                    {
                        m_pumpOperationWarnings.Add(true);
                        return;
                    }
                }
                // Pump is NOT operating badly.  Record it.
                m_pumpOperationWarnings.Add(false);

            }
        }

        /// <summary>
        /// Start counters and last-running flags are reset along with the warnings, so the next
        /// evaluation does not count a start carried over from the previous run.
        /// </summary>
        public override void ClearOperationRecord()
        {
            m_pumpOperationWarnings.Clear();
            m_times.Clear();
            m_wasRunningLastCheck = false;
            m_currentPumpStarts = 0;

            // Loops over the dictionary's size, so the secondary dictionaries must be created by
            // InitializePumpStartsStatistics before this runs.
            for (int i = 0; i < m_secondaryPumpCurrentPumpStarts.Count; i++)
            {
                m_wasSecondaryPumpRunningLastCheck[i] = false;
                m_secondaryPumpCurrentPumpStarts[i] = 0;
            }

        }
        #endregion

        #region Properties

        public int CurrentPumpStarts
        {
            get
            {
                int secondaryCurPumpStarts = 0;
                for (int i = 0; i < m_secondaryPumpCurrentPumpStarts.Count; i++)
                    secondaryCurPumpStarts += m_secondaryPumpCurrentPumpStarts[i];
                return m_currentPumpStarts + secondaryCurPumpStarts;
            }
        }

        public HmIDCollection SecondaryPumpIDs
        {
            get
            {
                if (m_secondaryPumpIDs == null)
                    m_secondaryPumpIDs = new HmIDCollection();
                return m_secondaryPumpIDs;
            }
        }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Gets the actual value to be applied to the hydraulic model based
        /// on the specific chromosome.  Takes into account pump schedule
        /// and the chromosome to apply it to.
        /// </summary>
        /// <param name="hydraulicTime">The hydraulic time to evaluate, which may or may not be part of the pump's schedule.</param>
        /// <param name="chromosome">The Genetic Algorithm chromosome to apply, which will contain the pump's timestep operational settings..</param>
        /// <returns>The setting to be applied (power in kiloWatts or speed setting in RPM).
        /// Returns -1 if there is no decision for the hydraulicTime</returns>
        protected abstract double GetValueToApplyForTime(
                                  int hydraulicTime
                                , Chromosome chromosome);

        protected abstract int GetSecondaryPumpValueToApplyForTime(
                                  int hydraulicTime
                                , Chromosome chromosome);
        
        #endregion

        #region Initialization Methods

        /// <summary>
        /// Call after SecondaryPumpIDs is filled. The dictionaries are sized and keyed 0..n-1 from
        /// its current count, and the record methods index them by that position.
        /// </summary>
        protected void InitializePumpStartsStatistics()
        {
            m_wasRunningLastCheck = false;
            m_currentPumpStarts = 0;

            int numOfPumps = SecondaryPumpIDs.Count;
            m_secondaryPumpCurrentPumpStarts = new Dictionary<int, int>(numOfPumps);
            m_wasSecondaryPumpRunningLastCheck = new Dictionary<int, bool>(numOfPumps);

            for (int i = 0; i < numOfPumps; i++)
            {
                m_wasSecondaryPumpRunningLastCheck[i] = false;
                m_secondaryPumpCurrentPumpStarts[i] = 0;
            }
        }

        #endregion

        #region Methods

        void InitializeScheduleType()
        {
            int startTime = m_startTime;
            int duration = m_duration;

            ScheduleDefinition schedule = m_schedule;

            // Cases are tested in order, so a decision matching more than one is given the first
            // type that fits.
            if (duration - startTime == schedule.ScheduleDuration)
            {
                m_scheduleType = SchedulerPumpDecisionScheduleType.FullSchedule;
            }
            else if (startTime == 0 && duration < schedule.ScheduleDuration)
            {
                m_scheduleType = SchedulerPumpDecisionScheduleType.PartialScheduleIncludingStart;
            }
            else if (duration + startTime == schedule.ScheduleDuration)
            {
                m_scheduleType = SchedulerPumpDecisionScheduleType.PartialScheduleIncludingEnd;
            }
            else
            {
                m_scheduleType = SchedulerPumpDecisionScheduleType.PartialSchedule;
            }
        }

        void ValidateStartTimeAndDuration(int startTime, int duration)
        {
            //Check only necessary when serializing into engine.
            //The scheduler relies on the decisionsManager and its members to insure the start
            //time and duration represent an operable pump.
            if (m_pressureEngineLinks != null || m_geneticAlgorithm != null)
            {
                if (startTime < 0)
                {
                    throw new Exception("Invalid startTime and/or duration for schedule.");
                }

                int totalTime = duration + startTime;
                ScheduleDefinition schedule = m_schedule;

                if (totalTime > schedule.ScheduleDuration)
                {
                    throw new Exception("Invalid startTime and/or duration for schedule.");
                }

                //Check for total time modulo scheduleInterval = 0.
                int remainder;
                // The end time, start plus duration, must fall on a schedule interval. Example:
                // interval 3600 accepts 7200 but rejects 5400.
                System.Math.DivRem(totalTime, schedule.ScheduleInterval, out remainder);

                if (remainder != 0)
                {
                    throw new Exception("Invalid startTime and/or duration for schedule.");
                }
            }
        }

        void InitializePumpOperationWarnings()
        {
            m_pumpOperationWarnings = new List<bool>();
            m_times = new List<int>();        
        }

        /// <summary>
        /// A start is counted only on an off-to-on change after time zero, so a pump already
        /// running at time 0 is not counted as a start.
        /// </summary>
        void RecordPumpStartsForHydraulicTime(int hydraulicTime, double decisionValue)
        {
            if (decisionValue > 0)
            {
                if ((hydraulicTime > 0) && (m_wasRunningLastCheck == false))
                    m_currentPumpStarts++;
                m_wasRunningLastCheck = true;
            }
            else
                m_wasRunningLastCheck = false;
        }

        void RecordSecondaryPumpStartsForHydraulicTime(int hydraulicTime, double decisionValue, int lagPumpIndex)
        {
            if (decisionValue > 0)
            {
                if (hydraulicTime > 0 && 
                    m_wasSecondaryPumpRunningLastCheck[lagPumpIndex] == false)
                    m_secondaryPumpCurrentPumpStarts[lagPumpIndex]++;
                m_wasSecondaryPumpRunningLastCheck[lagPumpIndex] = true;
            }
            else
                m_wasSecondaryPumpRunningLastCheck[lagPumpIndex] = false;
        }

        bool CheckPumpForBadOperation(int pumpId)
        {
            string pumpName = pumpId.ToString(CultureInfo.InvariantCulture);

            int linkIdx = m_pressureEngineLinks.GetLinkIndex(pumpName);
            EngineCalculationFlags pumpCalcFlags = 
                                   m_pressureEngineLinks.GetCalculationFlagForLink(linkIdx);

            // The flag is read as a bit position in the calculation flags, through
            // GetFlagIdsFromCalculationFlag.
            if (GetFlagIdsFromCalculationFlag(pumpCalcFlags).Contains(10))
            {
                //10 is linkCalcFlagConvergeError in the hydraulic engine,
                //indicating the pump didn't converge at the operational setting it was given.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the positions of set bits in the 32-bit flag value, low bit first.
        /// </summary>
        List<int> GetFlagIdsFromCalculationFlag(EngineCalculationFlags flags)
        {
            //Using a BitArray, constructed from a byte array consisting of the
            //EngineCalculationFlags in the EngineLinks associated with the pump enum.
            //Any positive bit in the BitArray represents a true flag whose index 
            //corresponds to the 0 based index value of the calcfFlag enum.
            //BitArray ordering is right to left, so the 0th flag, NonConvergedFlag::NoError,
            //is considered on.

            BitArray bitArray = new BitArray(BitConverter.GetBytes((UInt32)flags));
            List<int> returnList = new List<int>();
            
            for (int i = 0; i < bitArray.Length; i++)
            {
                if (bitArray[i] == true)
                {
                    returnList.Add(i);
                }
            }
            return returnList;
        }
        #endregion

        #region Properties

        protected ScheduleDefinition Schedule
        {
            get
            { 
                return m_schedule;
            }
        }

        protected SchedulerPumpDecisionScheduleType ScheduleType
        {
            get 
            {
                return m_scheduleType;
            }
        }

        protected int StartTime
        {
            get 
            {
                return m_startTime;
            }
        }

        protected int Duration
        {
            get 
            {
                return m_duration;
            }
        }

        protected IPressureEngineLinks PressureEngineLinks
        {
            get 
            {
                return m_pressureEngineLinks;
            }
        }

        protected GeneticAlgorithmBase GeneticAlgorithm
        {
            get 
            {
                return m_geneticAlgorithm;
            }
        }

        List<bool> PumpOperationWarnings
        {
            get 
            {
                return m_pumpOperationWarnings;
            }
        }

        List<int> Times
        {
            get 
            {
                return m_times;
            }
        }

        bool WasRunningLastCheck
        {
            get 
            {
                return m_wasRunningLastCheck;
            }
        }

        Dictionary<int, int> SecondaryPumpCurrentPumpStarts
        {
            get 
            {
                return m_secondaryPumpCurrentPumpStarts;
            }
        }

        Dictionary<int, bool> WasSecondaryPumpRunningLastCheck
        {
            get 
            {
                return m_wasSecondaryPumpRunningLastCheck;
            }
        }

        #endregion

        #region Data

        ScheduleDefinition m_schedule;
        SchedulerPumpDecisionScheduleType m_scheduleType;

        int m_pumpID;
        HmIDCollection m_secondaryPumpIDs;
        int m_startTime;
        int m_duration;
        IPressureEngineLinks m_pressureEngineLinks;
        GeneticAlgorithmBase m_geneticAlgorithm;
        List<bool> m_pumpOperationWarnings;
        List<int> m_times;
        bool m_wasRunningLastCheck;
        int m_currentPumpStarts;
        Dictionary<int, int> m_secondaryPumpCurrentPumpStarts;
        Dictionary<int, bool> m_wasSecondaryPumpRunningLastCheck;

        #endregion
    }
}
