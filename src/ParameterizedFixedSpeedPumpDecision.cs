/*
 * Encodes the on/off schedule of one fixed-speed pump, plus optional lag pumps, as five
 * genetic-algorithm genes per pump rather than one value per time step: starts per day, daily run
 * duration, first start time, separation factor and split exponent. InitializeDecisions registers
 * the value range of each gene and keeps group indices. AfterDecisionsFinalized must run next to
 * turn those indices into chromosome loci and declare relationships between genes. Only after that
 * can a status be read from a chromosome. GetPumpStatus rebuilds the run periods from the five
 * values and tests a time against them, and the chromosome-based overrides feed it the decoded
 * genes of the lead pump and of each lag pump. Save walks every schedule step and writes the lead
 * status and the count of running lag pumps.
 */
using System;
using System.Collections.Generic;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    /// <summary>
    /// State is the group indices and chromosome loci of the lead and lag genes; the per-lag lists
    /// are index-aligned, so entry i in each list belongs to lag pump i.
    /// </summary>
    public class ParameterizedFixedSpeedPumpDecision : PumpDecisionBase
    {
        #region Constructor

        /// <summary>
        /// Creates the lag pump IDs before the starts statistics are initialized; maximumPumpStarts
        /// becomes the upper bound of every starts-per-day gene, lead and lag alike.
        /// </summary>
        public ParameterizedFixedSpeedPumpDecision(int maximumPumpStarts, ScheduleDefinition schedule, int pumpID, int lagPumpCount, string pumpLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
            : base(schedule, pumpID, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
        {
            m_maximumPumpStarts = maximumPumpStarts;

            InitializeSecondaryPumpIDs(lagPumpCount);
            InitializePumpStartsStatistics();
        }

        /// <summary>
        /// Same as the other constructor but adds no lag pump IDs of its own.
        /// </summary>
        public ParameterizedFixedSpeedPumpDecision(int maximumPumpStarts, ScheduleDefinition schedule, int pumpID, string pumpLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
            : base(schedule, pumpID, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
        {
            m_maximumPumpStarts = maximumPumpStarts;
            InitializePumpStartsStatistics();
        }

        #endregion

        #region PumpDecisionBase Overrides

        /// <summary>
        /// Must run before AfterDecisionsFinalized: it registers five range decisions for the lead
        /// pump and five for each lag pump, with every lag reusing the lead's bounds, and stores
        /// only group indices because loci are fetched later.
        /// </summary>
        public override void InitializeDecisions(DecisionGrouper decisionGrouper)
        {
            // Run time can exceed neither the configured Duration nor the time left in the
            // schedule after StartTime.
            double maxDuration = System.Math.Min(Duration, Schedule.ScheduleDuration - StartTime);
            double maxDurationPerStart = System.Math.Min(maxDuration, SchedulerConstants.SecondsPerDay);
            double minDurationPerStart = System.Math.Min(maxDuration, SchedulerConstants.SecondsPerHour);
            // Step size for the duration and start-time genes: SecondsPerHour, or the schedule
            // interval if that is longer.
            double minInterval = System.Math.Max(Convert.ToDouble(Schedule.ScheduleInterval), SchedulerConstants.SecondsPerHour);

            // When maxDuration is below both caps, both bounds equal maxDuration and the duration
            // range would hold a single value; dropping the lower bound to 0 lets the gene pick
            // anything from 0 up to maxDuration.
            if (maxDurationPerStart == minDurationPerStart)
            {
                minDurationPerStart = 0.0;
            }

            m_startsPerDayDecisionGroupIndex = InitializeStartsPerDayDecision(decisionGrouper);
            m_durationDecisionGroupIndex = InitializeDurationPerDayDecision(decisionGrouper, maxDurationPerStart, minDurationPerStart, minInterval);
            m_startTimeDecisionGroupIndex = InitializeStartTimeDecision(decisionGrouper, maxDurationPerStart, minDurationPerStart, minInterval);
            m_separationFactorDecisionGroupIndex = InitializeSeparationFactorDecision(decisionGrouper);
            m_splitExponentDecisionGroupIndex = InitializeSplitExponentDecision(decisionGrouper);

            // Lag pump i takes the i-th entry of each Secondary...Indices list, which keeps the
            // five lists aligned with SecondaryPumpIDs.
            for (int i = 0; i < SecondaryPumpIDs.Count; ++i)
            {
                SecondaryPumpStartsPerDayDecisionIndices.Add(InitializeStartsPerDayDecision(decisionGrouper));
                SecondaryPumpDurationDecisionIndices.Add(InitializeDurationPerDayDecision(decisionGrouper, maxDurationPerStart, minDurationPerStart, minInterval));
                SecondaryPumpStartTimeDecisionIndices.Add(InitializeStartTimeDecision(decisionGrouper, maxDurationPerStart, minDurationPerStart, minInterval));
                SecondaryPumpSeparationFactorDecisionIndices.Add(InitializeSeparationFactorDecision(decisionGrouper));
                SecondaryPumpSplitExponentDecisionIndices.Add(InitializeSplitExponentDecision(decisionGrouper));
            }
        }

        /// <summary>
        /// Resolves the stored group indices into chromosome loci, which every gene read in this
        /// class uses, then declares non-functional relationships with value 0.0 between genes; the
        /// loci must be set first because the relationship calls read them through the properties.
        /// </summary>
        public override void AfterDecisionsFinalized(DecisionGrouper decisionGrouper)
        {
            m_startsPerDayDecisionLocus = decisionGrouper.GetDecisionLocus(StartsGroupName, m_startsPerDayDecisionGroupIndex);
            m_durationDecisionLocus = decisionGrouper.GetDecisionLocus(DurationGroupName, m_durationDecisionGroupIndex);
            m_startTimeDecisionLocus = decisionGrouper.GetDecisionLocus(StartTimeGroupName, m_startTimeDecisionGroupIndex);
            m_separationFactorDecisionLocus = decisionGrouper.GetDecisionLocus(SeparationFactorGroupName, m_separationFactorDecisionGroupIndex);
            m_splitExponentDecisionLocus = decisionGrouper.GetDecisionLocus(SplitExponentGroupName, m_splitExponentDecisionGroupIndex);

            // Each other lead gene is tied to the starts gene and then to the duration gene, so
            // starts and duration are also tied to each other in both directions.
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(DurationDecisionLocus, StartsPerDayDecisionLocus, 0.0);
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(StartTimeDecisionLocus, StartsPerDayDecisionLocus, 0.0);
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SeparationFactorDecisionLocus, StartsPerDayDecisionLocus, 0.0);
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SplitExponentDecisionLocus, StartsPerDayDecisionLocus, 0.0);

            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(StartsPerDayDecisionLocus, DurationDecisionLocus, 0.0);
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(StartTimeDecisionLocus, DurationDecisionLocus, 0.0);
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SeparationFactorDecisionLocus, DurationDecisionLocus, 0.0);
            GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SplitExponentDecisionLocus, DurationDecisionLocus, 0.0);

            // Each lag pump gets the same pattern among its own five genes, and all five of its
            // genes are also tied to the lead pump's starts and duration genes.
            for (int i = 0; i < SecondaryPumpIDs.Count; ++i)
            {
                SecondaryPumpStartsPerDayDecisionLocii.Add(decisionGrouper.GetDecisionLocus(StartsGroupName, SecondaryPumpStartsPerDayDecisionIndices[i]));
                SecondaryPumpDurationDecisionLocii.Add(decisionGrouper.GetDecisionLocus(DurationGroupName, SecondaryPumpDurationDecisionIndices[i]));
                SecondaryPumpStartTimeDecisionLocii.Add(decisionGrouper.GetDecisionLocus(StartTimeGroupName, SecondaryPumpStartTimeDecisionIndices[i]));
                SecondaryPumpSeparationFactorDecisionLocii.Add(decisionGrouper.GetDecisionLocus(SeparationFactorGroupName, SecondaryPumpSeparationFactorDecisionIndices[i]));
                SecondaryPumpSplitExponentDecisionLocii.Add(decisionGrouper.GetDecisionLocus(SplitExponentGroupName, SecondaryPumpSplitExponentDecisionIndices[i]));

                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpDurationDecisionLocii[i], SecondaryPumpStartsPerDayDecisionLocii[i], 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartTimeDecisionLocii[i], SecondaryPumpStartsPerDayDecisionLocii[i], 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSeparationFactorDecisionLocii[i], SecondaryPumpStartsPerDayDecisionLocii[i], 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSplitExponentDecisionLocii[i], SecondaryPumpStartsPerDayDecisionLocii[i], 0.0);

                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartsPerDayDecisionLocii[i], SecondaryPumpDurationDecisionLocii[i], 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartTimeDecisionLocii[i], SecondaryPumpDurationDecisionLocii[i], 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSeparationFactorDecisionLocii[i], SecondaryPumpDurationDecisionLocii[i], 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSplitExponentDecisionLocii[i], SecondaryPumpDurationDecisionLocii[i], 0.0);

                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartsPerDayDecisionLocii[i], StartsPerDayDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpDurationDecisionLocii[i], StartsPerDayDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartTimeDecisionLocii[i], StartsPerDayDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSeparationFactorDecisionLocii[i], StartsPerDayDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSplitExponentDecisionLocii[i], StartsPerDayDecisionLocus, 0.0);

                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartsPerDayDecisionLocii[i], DurationDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpDurationDecisionLocii[i], DurationDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpStartTimeDecisionLocii[i], DurationDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSeparationFactorDecisionLocii[i], DurationDecisionLocus, 0.0);
                GeneticAlgorithm.AddNonFunctionalDecisionRelationship(SecondaryPumpSplitExponentDecisionLocii[i], DurationDecisionLocus, 0.0);
            }
        }

        /// <summary>
        /// Writes only when the runtime type equals type exactly, so an instance of a derived type
        /// is skipped under this type. The format is DecisionID, step count and label, then for
        /// each step the time, the lead status as a double and the running lag pump count as an
        /// int.
        /// </summary>
        public override void Save(System.IO.BinaryWriter binaryWriter, Chromosome chromosome, Type type)
        {
            if (GetType().Equals(type))
            {
                ScheduleDefinition schedule = Schedule;

                // The +1 includes the end time: a duration of 86400 with an interval of 3600 gives
                // 24 + 1 = 25 steps, at times 0 through 86400.
                int totalSteps = schedule.ScheduleDuration / schedule.ScheduleInterval + 1;

                binaryWriter.Write(DecisionID);
                binaryWriter.Write(totalSteps);
                binaryWriter.Write(DecisionLabel);

                int time = 0;

                for (int i = 0; i < totalSteps; ++i)
                {
                    // At the final step the value depends on ScheduleType; see the private
                    // overload.
                    double scheduleValue = GetValueToApplyForTime(time, chromosome);

                    binaryWriter.Write(time);
                    binaryWriter.Write(scheduleValue);
                    
                    int runningLagPumpCount = 0;

                    // Without lag pumps 0 is written at every step, so each record has the same
                    // layout.
                    if (SecondaryPumpIDs.Count > 0)
                    {
                        runningLagPumpCount = GetSecondaryPumpValueToApplyForTime(time, chromosome);
                    }
                        
                    binaryWriter.Write(runningLagPumpCount);

                    time += Schedule.ScheduleInterval;
                }
            }
        }

        public override int GetNumberOfGADecisions()
        {
            // Five genes per pump, lead and each lag, as InitializeDecisions registers them.
            return (SecondaryPumpIDs.Count + 1) * 5;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the lead's five genes and then each lag pump's five, in the order
        /// InitializeDecisions registered them; any pumpID other than DecisionID, including a lag
        /// pump ID, yields an empty list.
        /// </summary>
        public List<GeneBase> GetParameterizedGenes(int pumpID, Chromosome chromosome)
        {
            List<GeneBase> genes = new List<GeneBase>();

            if (pumpID == DecisionID)
            {
                genes.Add(chromosome.Genes[m_startsPerDayDecisionLocus]);
                genes.Add(chromosome.Genes[m_durationDecisionLocus]);
                genes.Add(chromosome.Genes[m_startTimeDecisionLocus]);
                genes.Add(chromosome.Genes[m_separationFactorDecisionLocus]);
                genes.Add(chromosome.Genes[m_splitExponentDecisionLocus]);

                for (int i = 0; i < SecondaryPumpIDs.Count; ++i)
                {
                    genes.Add(chromosome.Genes[SecondaryPumpStartsPerDayDecisionLocii[i]]);
                    genes.Add(chromosome.Genes[SecondaryPumpDurationDecisionLocii[i]]);
                    genes.Add(chromosome.Genes[SecondaryPumpStartTimeDecisionLocii[i]]);
                    genes.Add(chromosome.Genes[SecondaryPumpSeparationFactorDecisionLocii[i]]);
                    genes.Add(chromosome.Genes[SecondaryPumpSplitExponentDecisionLocii[i]]);
                }
            }

            return genes;
        }

        /// <summary>
        /// Pure calculation: rebuilds the day's run periods from the five decoded values and
        /// returns 1.0 if hydraulicTime lies in one of them, else 0.0.
        /// </summary>
        public double GetPumpStatus(int hydraulicTime, int startsPerDay, int durationInSecondsPerDay, int startTime, int separationFactor, double splitExponent)
        {
            // A full-day duration that starts at 0 means always on. This check comes before the
            // startsPerDay test, so it returns 1.0 even when startsPerDay is 0.
            if ((durationInSecondsPerDay == SchedulerConstants.SecondsPerDay) && startTime == 0)
            {
                return 1.0;
            }
            else if (durationInSecondsPerDay == 0)
            {
                return 0.0;
            }

            // Guards the division below and the sizing of the arrays.
            if (startsPerDay == 0)
            {
                return 0.0;
            }

            int remainder = 0;

            // Average run per start, rounded to the nearest multiple of the interval with halves
            // rounding up: 7200 seconds over 2 starts with an interval of 900 gives 3600, exactly
            // 4 steps. It feeds only the extra separation below, not the run lengths.
            int durationPerStartFromProportion = System.Math.DivRem(durationInSecondsPerDay / startsPerDay, Schedule.ScheduleInterval, out remainder) * Schedule.ScheduleInterval;

            if (remainder >= Schedule.ScheduleInterval / 2)
            {
                durationPerStartFromProportion += Schedule.ScheduleInterval;
            }

            double startPowerSum = 0.0;
            double[] startPowers = new double[startsPerDay];

            // Start i gets the weight (i+1)^splitExponent: a positive exponent gives later starts
            // longer runs, a negative one favours earlier starts, and 0 gives an even split.
            for (int i = 0; i < startsPerDay; ++i)
            {
                startPowers[i] = System.Math.Pow((i + 1), splitExponent);
                startPowerSum += startPowers[i];
            }

            double[] startProportions = new double[startsPerDay];

            for (int i = 0; i < startsPerDay; ++i)
            {
                startProportions[i] = startPowers[i] / startPowerSum;
            }

            int[] unroundedDurations = new int[startsPerDay];

            for (int i = 0; i < startsPerDay; ++i)
            {
                // Convert.ToInt32 rounds to the nearest integer, with ties to even. With 7200
                // seconds, 2 starts and an exponent of 1, the shares are 1/3 and 2/3, giving 2400
                // and 4800.
                unroundedDurations[i] = Convert.ToInt32(startProportions[i] * durationInSecondsPerDay);
            }

            int[] durations = new int[startsPerDay];

            for (int i = 0; i < startsPerDay; ++i)
            {
                int extraTime = 0;
                // Snaps each run to the interval grid with halves rounding up: with an interval of
                // 900, 2400 is 2 steps plus 600 and becomes 2700, and 4800 is 5 steps plus 300 and
                // becomes 4500. The total of the rounded runs can therefore differ from
                // durationInSecondsPerDay.
                durations[i] = (System.Math.DivRem(unroundedDurations[i], Schedule.ScheduleInterval, out extraTime)) * Schedule.ScheduleInterval;

                // Integer division makes the threshold floor(interval / 2), so with an odd
                // interval of 5 a remainder of 2 already rounds up.
                if (extraTime >= Schedule.ScheduleInterval / 2)
                {
                    durations[i] += Schedule.ScheduleInterval;
                }
            }

            int[] startTimes = new int[startsPerDay];
            startTimes[0] = startTime;

            for (int i = 1; i < startsPerDay; ++i)
            {
                // Each later start follows the previous start after twice the previous run plus
                // (separationFactor - 1) average runs. Continuing the example with startTime 0,
                // the second start is 0 + 2*2700 + 0 = 5400 for a factor of 1, or 5400 + 3600 =
                // 9000 for a factor of 2.
                int extraSeparationDuration = (separationFactor - 1) * durationPerStartFromProportion;
                startTimes[i] = durations[i - 1] * 2 + startTimes[i - 1] + extraSeparationDuration;
            }

            // Now find out if the current hydraulicTime falls in any of the periods.

            for (int i = 0; i < startsPerDay; ++i)
            {
                int currentStart = startTimes[i];
                int finishTime = durations[i] + currentStart;

                // Periods are half-open, so the finish time itself counts as off.
                if (hydraulicTime >= currentStart && hydraulicTime < finishTime)
                {
                    return 1.0;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Validates hydraulicTime and handles the last schedule step before delegating to
        /// GetPumpStatus; both the lead and the lag paths use it.
        /// </summary>
        private double GetValueToApplyForTime(int hydraulicTime, int startsPerDayDecisionValue, int durationDecisionValue, int startTimeDecisionValue, int separationFactorDecisionValue, double splitExponentDecisionValue)
        {
            if (hydraulicTime >= 0 && hydraulicTime <= Schedule.ScheduleDuration)
            {
                int remainder = 0;
                // Only the remainder is used, to test whether the time lies on the interval grid.
                System.Math.DivRem(hydraulicTime, Schedule.ScheduleInterval, out remainder);

                if (remainder != 0)
                {
                    // -1.0 marks a time off the interval grid; GetSecondaryPumpValueToApplyForTime
                    // passes it on as -1.
                    return -1.0;
                }

                if (hydraulicTime == Schedule.ScheduleDuration)
                {
                    // At the end time, Full and Partial schedules repeat the value at time 0,
                    // while the two Including types force the pump off; any other type throws.
                    switch (ScheduleType)
                    {
                        case SchedulerPumpDecisionScheduleType.FullSchedule:
                        case SchedulerPumpDecisionScheduleType.PartialSchedule:
                            return GetValueToApplyForTime(0, startsPerDayDecisionValue, durationDecisionValue, startTimeDecisionValue, separationFactorDecisionValue, splitExponentDecisionValue);
                        case SchedulerPumpDecisionScheduleType.PartialScheduleIncludingStart:
                        case SchedulerPumpDecisionScheduleType.PartialScheduleIncludingEnd:
                            return 0.0;    // Last Time step.
                    }

                    throw new Exception("Unknown ScheduleType in ParameterizedFixedSpeedPumpDecision::GetValueToApplyForTime()");
                }

                return GetPumpStatus(hydraulicTime, startsPerDayDecisionValue, durationDecisionValue, startTimeDecisionValue, separationFactorDecisionValue, splitExponentDecisionValue);
            }

            // Times below 0 or beyond ScheduleDuration are rejected.
            throw new Exception("Got unexpected hydraulicTime in ParameterizedFixedSpeedPumpDecision::GetValueToApplyForTime");
        }

        /// <summary>
        /// Decodes the lead pump's genes. The integer genes go through Convert.ToInt32, which
        /// rounds, while the split exponent keeps its fractional value.
        /// </summary>
        protected override double GetValueToApplyForTime(int hydraulicTime, Chromosome chromosome)
        {
            int startsPerDayDecisionValue = Convert.ToInt32(chromosome.Genes[m_startsPerDayDecisionLocus].Value);
            int durationDecisionValue = Convert.ToInt32(chromosome.Genes[m_durationDecisionLocus].Value);
            int startTimeDecisionValue = Convert.ToInt32(chromosome.Genes[m_startTimeDecisionLocus].Value);
            int separationFactorDecisionValue = Convert.ToInt32(chromosome.Genes[m_separationFactorDecisionLocus].Value);
            double splitExponentDecisionValue = chromosome.Genes[m_splitExponentDecisionLocus].Value;

            return GetValueToApplyForTime(hydraulicTime, startsPerDayDecisionValue, durationDecisionValue, startTimeDecisionValue, separationFactorDecisionValue, splitExponentDecisionValue);
        }

        /// <summary>
        /// Counts the lag pumps running at hydraulicTime, each decoded from its own genes the same
        /// way as the lead. Lag pumps count only while the lead is on: a lead value of 0.0 returns
        /// 0 at once.
        /// </summary>
        protected override int GetSecondaryPumpValueToApplyForTime(int hydraulicTime, Chromosome chromosome)
        {
            if (GetValueToApplyForTime(hydraulicTime, chromosome) == 0.0)
            {
                return 0;
            }

            int onCount = 0;

            for (int i = 0; i < SecondaryPumpIDs.Count; ++i)
            {
                int startsPerDayDecisionValue = Convert.ToInt32(chromosome.Genes[SecondaryPumpStartsPerDayDecisionLocii[i]].Value);
                int durationDecisionValue = Convert.ToInt32(chromosome.Genes[SecondaryPumpDurationDecisionLocii[i]].Value);
                int startTimeDecisionValue = Convert.ToInt32(chromosome.Genes[SecondaryPumpStartTimeDecisionLocii[i]].Value);
                int separationFactorDecisionValue = Convert.ToInt32(chromosome.Genes[SecondaryPumpSeparationFactorDecisionLocii[i]].Value);
                double splitExponentDecisionValue = chromosome.Genes[SecondaryPumpSplitExponentDecisionLocii[i]].Value;

                double value = GetValueToApplyForTime(hydraulicTime, startsPerDayDecisionValue, durationDecisionValue,
                    startTimeDecisionValue, separationFactorDecisionValue, splitExponentDecisionValue);

                // An off-grid time gives -1.0 for every pump, so the lead check passes and the
                // first lag returns -1; with no lag pumps the result stays 0.
                if (value == 1.0)
                {
                    ++onCount;
                }
                else if (value == -1.0)
                {
                    return -1;
                }
            }

            return onCount;
        }
        
        /// <summary>
        /// Appends one derived ID per lag pump, in order, so the IDs follow from DecisionID and the
        /// lag position alone; for example, DecisionID 1 and i 0 give 6000001 * 50 = 300000050.
        /// </summary>
        void InitializeSecondaryPumpIDs(int numberOfLagPumps)
        {
            for (int i = 0; i < numberOfLagPumps; ++i)
            {
                int secondaryPumpID = (DecisionID + 6000000) * 50 + i;
                SecondaryPumpIDs.Add(secondaryPumpID);
            }
        }

        /// <summary>
        /// Every call, for the lead and for each lag, uses the same group name, so all starts genes
        /// share one group; the returned index is later paired with that name in GetDecisionLocus.
        /// The range runs from 0 to m_maximumPumpStarts in steps of 1.
        /// </summary>
        int InitializeStartsPerDayDecision(DecisionGrouper decisionGrouper)
        {
            decisionGrouper.CreateGroup(StartsGroupName);
            return decisionGrouper.AddValueRangeDecision(StartsGroupName, 0.0, m_maximumPumpStarts, 1.0);
        }
        
        /// <summary>
        /// Bounds and step come from InitializeDecisions: minimumDuration to maximumDuration in
        /// steps of minimumInterval.
        /// </summary>
        int InitializeDurationPerDayDecision(DecisionGrouper decisionGrouper, double maximumDuration, double minimumDuration, double minimumInterval)
        {
            decisionGrouper.CreateGroup(DurationGroupName);
            return decisionGrouper.AddValueRangeDecision(DurationGroupName, minimumDuration, maximumDuration, minimumInterval);
        }

        /// <summary>
        /// Start times run from 0 to maximumDuration minus one step, on the same step grid as
        /// durations; minimumDuration is not used here.
        /// </summary>
        int InitializeStartTimeDecision(DecisionGrouper decisionGrouper, double maximumDuration, double minimumDuration, double minimumInterval)
        {
            decisionGrouper.CreateGroup(StartTimeGroupName);
            return decisionGrouper.AddValueRangeDecision(StartTimeGroupName, 0.0, maximumDuration - minimumInterval, minimumInterval); //0.0 as don't want these to have any valueOffset from 0
        }

        /// <summary>
        /// In GetPumpStatus a factor of 1 adds no gap beyond twice the previous run, and each unit
        /// above 1 adds one average run per start.
        /// </summary>
        int InitializeSeparationFactorDecision(DecisionGrouper decisionGrouper)
        {
            decisionGrouper.CreateGroup(SeparationFactorGroupName);
            return decisionGrouper.AddValueRangeDecision(SeparationFactorGroupName, 1.0, 22.0, 1.0);
        }

        /// <summary>
        /// Exponent between -2 and 2 in steps of 0.5, used as the power when GetPumpStatus splits
        /// the daily duration between starts.
        /// </summary>
        int InitializeSplitExponentDecision(DecisionGrouper decisionGrouper)
        {
            decisionGrouper.CreateGroup(SplitExponentGroupName);
            return decisionGrouper.AddValueRangeDecision(SplitExponentGroupName, -2.0, 2.0, 0.5);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Chromosome loci of the lead genes, valid only after AfterDecisionsFinalized.
        /// </summary>
        int StartsPerDayDecisionLocus
        {
            get { return m_startsPerDayDecisionLocus; }
            set { m_startsPerDayDecisionLocus = value; }
        }

        int DurationDecisionLocus
        {
            get { return m_durationDecisionLocus; }
            set { m_durationDecisionLocus = value; }
        }

        int StartTimeDecisionLocus
        {
            get { return m_startTimeDecisionLocus; }
            set { m_startTimeDecisionLocus = value; }
        }

        int SeparationFactorDecisionLocus
        {
            get { return m_separationFactorDecisionLocus; }
            set { m_separationFactorDecisionLocus = value; }
        }

        int SplitExponentDecisionLocus
        {
            get { return m_splitExponentDecisionLocus; }
            set { m_splitExponentDecisionLocus = value; }
        }

        /// <summary>
        /// Lazily created list, filled once per lag pump in AfterDecisionsFinalized; entry i
        /// belongs to SecondaryPumpIDs[i].
        /// </summary>
        List<int> SecondaryPumpStartsPerDayDecisionLocii
        {
            get
            {
                if (m_secondaryPumpStartsPerDayDecisionLocii == null)
                {
                    m_secondaryPumpStartsPerDayDecisionLocii = new List<int>();
                }

                return m_secondaryPumpStartsPerDayDecisionLocii;
            }
        }

        List<int> SecondaryPumpDurationDecisionLocii
        {
            get
            {
                if (m_secondaryPumpDurationDecisionLocii == null)
                {
                    m_secondaryPumpDurationDecisionLocii = new List<int>();
                }

                return m_secondaryPumpDurationDecisionLocii;
            }
        }

        List<int> SecondaryPumpStartTimeDecisionLocii
        {
            get
            {
                if (m_secondaryPumpStartTimeDecisionLocii == null)
                {
                    m_secondaryPumpStartTimeDecisionLocii = new List<int>();
                }

                return m_secondaryPumpStartTimeDecisionLocii;
            }
        }

        List<int> SecondaryPumpSeparationFactorDecisionLocii
        {
            get
            {
                if (m_secondaryPumpSeparationFactorDecisionLocii == null)
                {
                    m_secondaryPumpSeparationFactorDecisionLocii = new List<int>();
                }

                return m_secondaryPumpSeparationFactorDecisionLocii;
            }
        }

        List<int> SecondaryPumpSplitExponentDecisionLocii
        {
            get
            {
                if (m_secondaryPumpSplitExponentDecisionLocii == null)
                {
                    m_secondaryPumpSplitExponentDecisionLocii = new List<int>();
                }

                return m_secondaryPumpSplitExponentDecisionLocii;
            }
        }

        /// <summary>
        /// Positions inside each named group, set by InitializeDecisions and turned into loci
        /// later.
        /// </summary>
        int StartsPerDayDecisionGroupIndex
        {
            get { return m_startsPerDayDecisionGroupIndex; }
            set { m_startsPerDayDecisionGroupIndex = value; }
        }

        int DurationDecisionGroupIndex
        {
            get { return m_durationDecisionGroupIndex; }
            set { m_durationDecisionGroupIndex = value; }
        }

        int StartTimeDecisionGroupIndex
        {
            get { return m_startTimeDecisionGroupIndex; }
            set { m_startTimeDecisionGroupIndex = value; }
        }

        int SeparationFactorDecisionGroupIndex
        {
            get { return m_separationFactorDecisionGroupIndex; }
            set { m_separationFactorDecisionGroupIndex = value; }
        }

        int SplitExponentDecisionGroupIndex
        {
            get { return m_splitExponentDecisionGroupIndex; }
            set { m_splitExponentDecisionGroupIndex = value; }
        }

        /// <summary>
        /// Lazily created list, filled in InitializeDecisions with one entry per lag pump.
        /// </summary>
        List<int> SecondaryPumpStartsPerDayDecisionIndices
        {
            get
            {
                if (m_secondaryPumpStartsPerDayDecisionIndices == null)
                {
                    m_secondaryPumpStartsPerDayDecisionIndices = new List<int>();
                }

                return m_secondaryPumpStartsPerDayDecisionIndices;
            }
        }

        List<int> SecondaryPumpDurationDecisionIndices
        {
            get
            {
                if (m_secondaryPumpDurationDecisionIndices == null)
                {
                    m_secondaryPumpDurationDecisionIndices = new List<int>();
                }

                return m_secondaryPumpDurationDecisionIndices;
            }
        }

        List<int> SecondaryPumpStartTimeDecisionIndices
        {
            get
            {
                if (m_secondaryPumpStartTimeDecisionIndices == null)
                {
                    m_secondaryPumpStartTimeDecisionIndices = new List<int>();
                }

                return m_secondaryPumpStartTimeDecisionIndices;
            }
        }

        List<int> SecondaryPumpSeparationFactorDecisionIndices
        {
            get
            {
                if (m_secondaryPumpSeparationFactorDecisionIndices == null)
                {
                    m_secondaryPumpSeparationFactorDecisionIndices = new List<int>();
                }

                return m_secondaryPumpSeparationFactorDecisionIndices;
            }
        }

        List<int> SecondaryPumpSplitExponentDecisionIndices
        {
            get
            {
                if (m_secondaryPumpSplitExponentDecisionIndices == null)
                {
                    m_secondaryPumpSplitExponentDecisionIndices = new List<int>();
                }

                return m_secondaryPumpSplitExponentDecisionIndices;
            }
        }

        /// <summary>
        /// Exposes the cap; InitializeStartsPerDayDecision reads the field directly.
        /// </summary>
        int MaximumPumpStarts
        {
            get
            {
                return m_maximumPumpStarts;
            }
        }

        /// <summary>
        /// Group names passed to the decision grouper; registration and locus lookup must use the
        /// same name for each gene kind.
        /// </summary>
        string StartsGroupName
        {
            get
            {
                return "PumpStarts";
            }
        }

        string DurationGroupName
        {
            get
            {
                return "Duration";
            }
        }

        string StartTimeGroupName
        {
            get
            {
                return "StartTime";
            }
        }

        string SeparationFactorGroupName
        {
            get
            {
                return "SeparationFactor";
            }
        }

        string SplitExponentGroupName
        {
            get
            {
                return "SplitExponent";
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Positions of the lead pump's genes in the chromosome.
        /// </summary>
        int m_durationDecisionLocus;
        int m_startTimeDecisionLocus;
        int m_startsPerDayDecisionLocus;
        int m_separationFactorDecisionLocus;
        int m_splitExponentDecisionLocus;

        List<int> m_secondaryPumpDurationDecisionLocii;
        List<int> m_secondaryPumpStartTimeDecisionLocii;
        List<int> m_secondaryPumpStartsPerDayDecisionLocii;
        List<int> m_secondaryPumpSeparationFactorDecisionLocii;
        List<int> m_secondaryPumpSplitExponentDecisionLocii;

        /// <summary>
        /// Positions inside each named group, as returned by AddValueRangeDecision.
        /// </summary>
        int m_durationDecisionGroupIndex;
        int m_startTimeDecisionGroupIndex;
        int m_startsPerDayDecisionGroupIndex;
        int m_separationFactorDecisionGroupIndex;
        int m_splitExponentDecisionGroupIndex;

        List<int> m_secondaryPumpDurationDecisionIndices;
        List<int> m_secondaryPumpStartTimeDecisionIndices;
        List<int> m_secondaryPumpStartsPerDayDecisionIndices;
        List<int> m_secondaryPumpSeparationFactorDecisionIndices;
        List<int> m_secondaryPumpSplitExponentDecisionIndices;

        /// <summary>
        /// Upper bound of every starts-per-day gene.
        /// </summary>
        int m_maximumPumpStarts;

        #endregion
    }
}
