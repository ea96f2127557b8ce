/*
 * Maps each schedule time step of a pump decision to genetic-algorithm genes and reads gene values
 * back out by hydraulic time. Two dictionaries are keyed by hydraulic time. One holds the primary
 * on/off genes and the other the secondary pump choices, and subclasses fill both while they
 * register decisions. GetGene and the private GetValueToApplyForTime look times up in these maps.
 * GetNumberOfDecisions sets how many steps exist and GetHydraulicTimeForDecisionIndex turns a step
 * index into its time, so both must agree with how the maps were filled.
 */
using System;
using System.Collections.Generic;
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Support.Optimization;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public abstract class EveryTimeStepPumpDecisionBase : PumpDecisionBase
	{
		public EveryTimeStepPumpDecisionBase(ScheduleDefinition schedule, int pumpID, string pumpLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
			: base(schedule, pumpID, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
		{
		}

		/// <summary>
		/// Returns null when the snapped time has no entry. Throws when pumpID is neither this
		/// decision's ID nor one of its secondary pumps. All secondary pumps share one map.
		/// </summary>
		public virtual GeneBase GetGene(int pumpID, int hydraulicTime, Chromosome chromosome)
		{
			Dictionary<int, int> decisionIndexMap;
			if (pumpID == this.DecisionID)
			{
				decisionIndexMap = HydraulicTimeToDecisionIndexMap;
			}
			else if( SecondaryPumpIDs.Contains(pumpID))
			{
				decisionIndexMap = HydraulicTimeToSecondaryPumpDecisionIndexMap;
			}
			else
			{
				throw (new Exception("Unknown decisionID for this decision."));
			}

			// Snap to the schedule interval when the time is within a third of an interval past it.
			int hydraulicTimeMod;
			System.Math.DivRem(hydraulicTime, Schedule.ScheduleInterval, out hydraulicTimeMod);
			// This is integer division. With an interval of 3600, a time of 4000 has remainder
			// 400, below 1200, and snaps to 3600. A time of 5000 has remainder 1400, is left as is
			// and usually finds no gene.
			if (hydraulicTimeMod < Schedule.ScheduleInterval / 3)
			{
				hydraulicTime -= hydraulicTimeMod;
			}

			if (decisionIndexMap.ContainsKey(hydraulicTime))
			{
				int decisionIndex = decisionIndexMap[hydraulicTime];
				return chromosome.Genes[decisionIndex];
			}

			return null;
		}

		/// <summary>
		/// With secondary pumps each time step holds two genes, a primary on/off and a secondary
		/// pump choice, so 24 steps give 48 decisions.
		/// </summary>
		public override int GetNumberOfGADecisions()
		{
			if (SecondaryPumpIDs.Count == 0)
			{
				return GetNumberOfDecisions();
			}
			else
			{
				// Primary boolean + sceondary pump list for each decision.
				return GetNumberOfDecisions() * 2;
			}
		}

		/// <summary>
		/// Times outside 0..ScheduleDuration throw. A time off the interval grid returns -1.0, and
		/// a grid time with no gene returns 0.0.
		/// </summary>
		private double GetValueToApplyForTime(int hydraulicTime, Chromosome chromosome, Dictionary<int, int> decisionIndexMap)
		{
			if ((hydraulicTime >= 0) && (hydraulicTime <= Schedule.ScheduleDuration))
			{
				int hydraulicTimeMod;
				System.Math.DivRem(hydraulicTime, Schedule.ScheduleInterval, out hydraulicTimeMod);

				// For now, we just bail out if there isn't a clean mapping from this hydraulic time
				// to a schedule interval.  This should only happen for parameterized decisions when
				// the hydraulic time step is not aligned with the stride.
				if (hydraulicTimeMod != 0)
				{
					return -1.0;
				}

				// At the end of the schedule, full and partial schedules wrap to time 0, so the
				// final entry repeats the first step's gene. The two "including" types return off
				// (0.0) instead.
				if (hydraulicTime == Schedule.ScheduleDuration)
				{
					switch (this.ScheduleType)
					{
						case SchedulerPumpDecisionScheduleType.FullSchedule:
						case SchedulerPumpDecisionScheduleType.PartialSchedule:
							return GetValueToApplyForTime(0, chromosome, decisionIndexMap);
						case SchedulerPumpDecisionScheduleType.PartialScheduleIncludingStart:
						case SchedulerPumpDecisionScheduleType.PartialScheduleIncludingEnd:
							return 0.0;
					}
					throw (new Exception("Unknown ScheduleType in PumpDecisionBase::GetValueToApplyForTime()"));
				}

				// find the index
				if (decisionIndexMap.ContainsKey(hydraulicTime))
				{
					int decisionIndex = decisionIndexMap[hydraulicTime];
					return chromosome.Genes[decisionIndex].Value;
				}
				else
				{
					return 0.0;
				}
			}
			else
			{
				throw (new Exception("Got unexpected hydraulicTime in PumpDecisionBase::GetValueToApplyForTime"));
			}
		}

		protected override double GetValueToApplyForTime(int hydraulicTime, Chromosome chromosome)
		{
            return GetValueToApplyForTime(hydraulicTime, chromosome, HydraulicTimeToDecisionIndexMap);
		}

		/// <summary>
		/// Convert.ToInt32 rounds the gene value to the nearest integer, with ties to even, and an
		/// off-grid time yields -1.
		/// </summary>
		protected override int GetSecondaryPumpValueToApplyForTime(int hydraulicTime, Chromosome chromosome)
		{
            return Convert.ToInt32(GetValueToApplyForTime(hydraulicTime, chromosome, HydraulicTimeToSecondaryPumpDecisionIndexMap));
		}

		/// <summary>
		/// Example with an interval of 3600 and a duration of 86400: FullSchedule and
		/// PartialScheduleIncludingEnd give 24 steps. The other two types give 25, counting both
		/// ends.
		/// </summary>
		protected int GetNumberOfDecisions()
		{
			switch (this.ScheduleType)
			{
				case SchedulerPumpDecisionScheduleType.FullSchedule:
				case SchedulerPumpDecisionScheduleType.PartialScheduleIncludingEnd:
					// This must be an integer because Duration and ScheduleInterval are both in integer seconds.
					return Duration / Schedule.ScheduleInterval;
				case SchedulerPumpDecisionScheduleType.PartialScheduleIncludingStart:
				case SchedulerPumpDecisionScheduleType.PartialSchedule:
					// This must be an integer because Duration and ScheduleInterval are both in integer seconds.
					return Duration / Schedule.ScheduleInterval + 1;
				default:
					throw (new Exception("Unknown ScheduleType in EveryTimeStepPumpDecisionBase::GetNumberOfDecisions()"));
			}
		}

		/// <summary>
		/// Index 2 with an interval of 3600 and a start of 7200 gives 14400.
		/// </summary>
		protected int GetHydraulicTimeForDecisionIndex(int index)
		{
			return Schedule.ScheduleInterval * index + StartTime;
		}

		/// <summary>
		/// Created on first access. Dictionary.Add throws on a repeated time, so each time step can
		/// be registered only once.
		/// </summary>
		protected Dictionary<int, int> HydraulicTimeToDecisionIndexMap
		{
			get
			{
				if (m_hydraulicTimeToDecisionIndexMap == null)
				{
					m_hydraulicTimeToDecisionIndexMap = new Dictionary<int, int>();
				}
				return m_hydraulicTimeToDecisionIndexMap;
			}
		}

		protected Dictionary<int, int> HydraulicTimeToSecondaryPumpDecisionIndexMap
		{
			get
			{
				if (m_hydraulicTimeToSecondaryPumpDecisionIndexMap == null)
				{
					m_hydraulicTimeToSecondaryPumpDecisionIndexMap = new Dictionary<int, int>();
				}
				return m_hydraulicTimeToSecondaryPumpDecisionIndexMap;
			}
		}

		private Dictionary<int, int> m_hydraulicTimeToDecisionIndexMap;
		private Dictionary<int, int> m_hydraulicTimeToSecondaryPumpDecisionIndexMap;
	}
}
