/*
 * Single pump decision whose optional lag pumps become its secondary pumps, and which writes a
 * chromosome's schedule to a binary stream. The two constructors differ only in whether lag pump
 * IDs are derived before the start statistics are set up. Without lag pumps there are no secondary
 * genes.
 */
using System;
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public abstract partial class SinglePumpDecisionBase : EveryTimeStepPumpDecisionBase
	{
		/// <summary>
		/// Creates a single pump decision whose lag pumps become its secondary pumps.
		/// </summary>
		public SinglePumpDecisionBase(ScheduleDefinition schedule, int pumpID, int lagPumpCount, string pumpLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
			: base(schedule, pumpID, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
		{
			// The secondary IDs are added before the start statistics are set up, the same order
			// the group decision uses.
			InitializeSecondaryPumpIDs(lagPumpCount);
			InitializePumpStartsStatistics();
		}

		/// <summary>
		/// Creates a single pump decision without secondary pumps.
		/// </summary>
		public SinglePumpDecisionBase(ScheduleDefinition schedule, int pumpID, string pumpLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
			: base(schedule, pumpID, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
		{
			InitializePumpStartsStatistics();
		}

        public override void Save(System.IO.BinaryWriter binaryWriter, Chromosome chromosome, Type type)
		{
			// Writes only when asked for this exact runtime type.
			if (this.GetType() == type)
			{
				int numberOfDecisions = GetNumberOfDecisions();
				if ((this.ScheduleType == SchedulerPumpDecisionScheduleType.FullSchedule) || 
					(this.ScheduleType == SchedulerPumpDecisionScheduleType.PartialScheduleIncludingEnd))
				{
					// Adds the end-time record, so 24 steps are written as 25 records.
					numberOfDecisions += 1;
				}

				binaryWriter.Write(DecisionID);
				binaryWriter.Write(numberOfDecisions);
				binaryWriter.Write(DecisionLabel);

				for (int i = 0; i < numberOfDecisions; ++i)
				{
					int hydraulicTime = GetHydraulicTimeForDecisionIndex(i);
					double pumpStatus = GetValueToApplyForTime(hydraulicTime, chromosome);
                    binaryWriter.Write( hydraulicTime );
                    binaryWriter.Write( pumpStatus );

					int pumpSetting = 0;  // Just a default that gets used for the initial off status
					// Unlike the group decision, the setting is the raw secondary gene value and
					// is written even when the pump is off. It stays 0 when there are no lag
					// pumps.
					if (this.SecondaryPumpIDs.Count > 0)
					{
						pumpSetting = GetSecondaryPumpValueToApplyForTime(hydraulicTime, chromosome);
					}

                    binaryWriter.Write(pumpSetting);
				}
			}
		}

		private void InitializeSecondaryPumpIDs(int numberOfLagPumps)
		{
			// Zero lag pumps leave the secondary list empty, so GetNumberOfGADecisions counts one
			// gene per step.
			for(int lagPumpIndex = 0; lagPumpIndex < numberOfLagPumps; ++lagPumpIndex)
			{
				// Derived ID example: DecisionID 12 with lagPumpIndex 1 gives (12 + 6000000) * 50 +
				// 1 = 300000601. The result must fit in an int.
				int pumpID = (this.DecisionID + 6000000) * 50 + lagPumpIndex;
				this.SecondaryPumpIDs.Add(pumpID);
			}
		}
	}
}
