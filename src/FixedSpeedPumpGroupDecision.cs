using System;
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	/// <summary>
	/// Pump group decision: one boolean gene per step, plus a gene choosing among secondary pumps
	/// when the group has any.
	/// </summary>
	public class FixedSpeedPumpGroupDecision : GroupPumpDecisionBase
	{
		public FixedSpeedPumpGroupDecision(ScheduleDefinition schedule, int pumpStationID, int pumpDefinitionID, int primaryPumpID, HmIDCollection standardPumpIDs, bool hasPumpBattery, int pumpBatteryID, int lagPumpCount,
			string decisionLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
				: base(schedule, pumpStationID, pumpDefinitionID, primaryPumpID, standardPumpIDs, hasPumpBattery, pumpBatteryID, lagPumpCount, decisionLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
		{
		}

		public override void InitializeDecisions(DecisionGrouper decisionGrouper)
		{
			int numberOfDecisions = GetNumberOfDecisions();
			for (int decisionIndex = 0; decisionIndex < numberOfDecisions; ++decisionIndex)
			{
				int hydraulicTime = GetHydraulicTimeForDecisionIndex( decisionIndex );

				// Pump is On/Off
				int primaryDecisionIndex = this.GeneticAlgorithm.AddBooleanDecision();
				// Duplicate hydraulic times would make Dictionary.Add throw.
				this.HydraulicTimeToDecisionIndexMap.Add( hydraulicTime, primaryDecisionIndex );

				if (this.SecondaryPumpIDs.Count > 0)
				{
					// This pump has multiple pumps in the battery.
					int secondaryDecisionIndex = this.GeneticAlgorithm.AddValueRangeDecision(0, this.SecondaryPumpIDs.Count);
					HydraulicTimeToSecondaryPumpDecisionIndexMap.Add( hydraulicTime, secondaryDecisionIndex );

					// Create the link for the secondary decision so that it will only "evaluate" if
					// the primary decision indicates an on condition of the pump so that
					// the secondary pump decision does not get switched on because of crossover.
					this.GeneticAlgorithm.AddNonFunctionalDecisionRelationship( secondaryDecisionIndex, primaryDecisionIndex, 0 );
				}
			}
		}

		public override void AfterDecisionsFinalized(DecisionGrouper decisionGrouper)
		{
		}
	}
}
