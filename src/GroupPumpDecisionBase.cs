/*
 * Pump group decision in which the primary pump leads and the other standard pumps, the battery
 * and its lag pumps form the secondary list. It writes a chromosome's schedule to a binary stream.
 * The constructor stores the group settings first, then builds the secondary list and the start
 * statistics.
 */
using System;
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Support.Optimization;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public abstract partial class GroupPumpDecisionBase : EveryTimeStepPumpDecisionBase
	{
		/// <summary>
		/// Creates a pump group decision led by primaryPumpID; the other standard pumps, the pump
		/// battery and its lag pumps become its secondary pumps.
		/// </summary>
		public GroupPumpDecisionBase(ScheduleDefinition schedule, int pumpStationID, int pumpDefinitionID, int primaryPumpID, HmIDCollection standardPumpIDs, bool hasPumpBattery, int pumpBatteryID, int lagPumpCount,
			string decisionLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, GeneticAlgorithmBase geneticAlgorithm)
			: base(schedule, primaryPumpID, decisionLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm)
		{
			m_pumpStationID = pumpStationID;
			m_pumpDefinitionID = pumpDefinitionID;
			m_standardPumpIDs = standardPumpIDs;
			m_hasPumpBattery = hasPumpBattery;
			m_pumpBatteryID = pumpBatteryID;
			m_lagPumpCount = lagPumpCount;

			// Must follow the field assignments above, because the secondary list is built from
			// StandardPumpIDs, HasPumpBattery, PumpBatteryID and LagPumpCount.
			InitializeSecondaryPumpIDs();
			InitializePumpStartsStatistics();
		}

        public override void Save(System.IO.BinaryWriter binaryWriter, Chromosome chromosome, Type type)
		{
			// Writes only when asked for this exact runtime type, not a base or derived type.
			if (this.GetType() == type)
			{
				int numberOfDecisions = GetNumberOfDecisions();
				if ((this.ScheduleType == SchedulerPumpDecisionScheduleType.FullSchedule) || 
					(this.ScheduleType == SchedulerPumpDecisionScheduleType.PartialScheduleIncludingEnd))
				{
					// The extra entry covers the end time StartTime + Duration. With a 3600 s
					// interval and 24 steps, 25 records are written.
					numberOfDecisions += 1;
				}

				binaryWriter.Write(m_pumpStationID);
				binaryWriter.Write(m_pumpDefinitionID);
				binaryWriter.Write(numberOfDecisions);
				binaryWriter.Write(DecisionLabel);
				for (int i = 0; i < numberOfDecisions; ++i)
				{
					int hydraulicTime = GetHydraulicTimeForDecisionIndex(i);
                    double pumpValue = GetValueToApplyForTime(hydraulicTime, chromosome);
                    binaryWriter.Write(hydraulicTime);
                    binaryWriter.Write(pumpValue);

					int pumpSetting = 0;  // Just a default that gets used for the initial off status
					if (this.SecondaryPumpIDs.Count > 0)
					{
						pumpSetting = GetSecondaryPumpValueToApplyForTime(hydraulicTime, chromosome);
					}

					// The written setting is 0 when the pump is off. Otherwise it is the secondary
					// choice plus one, so a choice of 0 is written as 1.
					if (pumpValue <= 0)
					{
						pumpSetting = 0;
					}
					else
					{
						pumpSetting += 1;
					}

					binaryWriter.Write(pumpSetting);
				}
			}
		}

		private void InitializeSecondaryPumpIDs()
		{
			// Starts at index 1 because the first standard pump is the one the decision is built
			// around. A list of three standard pumps adds two.
			for (int standardPumpIndex = 1; standardPumpIndex < this.StandardPumpIDs.Count; ++standardPumpIndex)
			{
				this.SecondaryPumpIDs.Add(StandardPumpIDs[standardPumpIndex]);
			}

			if (this.HasPumpBattery)
			{
				if (this.StandardPumpIDs.Count > 0)
				{
					// To be more accurate we would probably have to check all standard
					// pumps to make sure their lag percentages were zero.
					this.SecondaryPumpIDs.Add(this.PumpBatteryID);
				}
				for(int i = 0; i < this.LagPumpCount; ++i)
				{
					// PumpBatteryID 12 with i equal to 1 gives (12 + 6000000) * 50 + 1 =
					// 300000601. The result must fit in an int.
					int pumpID = (this.PumpBatteryID + 6000000) * 50 + i;
					this.SecondaryPumpIDs.Add(pumpID);
				}
			}
		}

		private int PumpStationID
		{
			get{return m_pumpStationID;}
		}

		private int PumpDefinitionID
		{
			get{return m_pumpDefinitionID;}
		}

		private HmIDCollection StandardPumpIDs
		{
			get{return m_standardPumpIDs;}
		}

		private bool HasPumpBattery
		{
			get{return m_hasPumpBattery;}
		}

		private int PumpBatteryID
		{
			get{return m_pumpBatteryID;}
		}

		private int LagPumpCount
		{
			get{return m_lagPumpCount;}
		}

		private int m_pumpStationID;
		private int m_pumpDefinitionID;
		private HmIDCollection m_standardPumpIDs;
		private bool m_hasPumpBattery;
		private int m_pumpBatteryID;
		private int m_lagPumpCount;
	}
}
