/*
 * Variable-speed decision for a group of pumps at a pump station, which may have a pump battery
 * with lag pumps; all identifiers go to the group base. Decisions are built per time step: a speed
 * picked from the speed list for each hydraulic time, plus a count of activated secondary pumps
 * tied to that speed decision when secondary pumps exist. AfterDecisionsFinalized adds nothing.
 */
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Support.Support;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public class VariableSpeedPumpGroupDecision : GroupPumpDecisionBase
   {
      #region Construction

      public VariableSpeedPumpGroupDecision( ScheduleDefinition schedule, int pumpStationID, int pumpDefinitionID, int primaryPumpID, HmIDCollection standardPumpIDs,
                                             bool hasPumpBattery, int pumpBatteryID, int lagPumpCount,
                                             string decisionLabel, int startTime, int duration,
                                             IPressureEngineLinks pressureEngineLinks, 
                                             GeneticAlgorithmBase geneticAlgorithm, SpeedSettings speedSettings ) 
                                                : base( schedule, pumpStationID, pumpDefinitionID, primaryPumpID, standardPumpIDs, hasPumpBattery, pumpBatteryID, 
                                                        lagPumpCount, decisionLabel, startTime, duration, pressureEngineLinks,
                                                        geneticAlgorithm )
      {
         m_speedSettings = speedSettings;
      }

      #endregion

      #region Public Methods

      public override void InitializeDecisions( DecisionGrouper decisionGrouper )
      {
         int numberOfDecisions = GetNumberOfDecisions();
         for (int decisionIndex = 0; decisionIndex < numberOfDecisions; decisionIndex++)
         {
            int hydraulicTime = GetHydraulicTimeForDecisionIndex( decisionIndex );

            // Adds one speed decision per time step; 24 steps add 24 speed decisions and, with
            // secondary pumps, 24 range decisions as well.
            int speedDecisionIndex = GeneticAlgorithm.AddValueListDecision(m_speedSettings.SpeedValueList);
            HydraulicTimeToDecisionIndexMap.Add( hydraulicTime, speedDecisionIndex );

            if (SecondaryPumpIDs.Count > 0)
            {
               // The range starts at 0, so a step may activate no secondary pump; the upper bound
               // argument is the number of secondary pumps.
               int activatedSecondaryPumpDecisionIndex = GeneticAlgorithm.AddValueRangeDecision( 0, SecondaryPumpIDs.Count );
               HydraulicTimeToSecondaryPumpDecisionIndexMap.Add( hydraulicTime, activatedSecondaryPumpDecisionIndex );
					// Links the two decisions for the same hydraulic time, passing 0 as the third
					// argument.
					GeneticAlgorithm.AddNonFunctionalDecisionRelationship( activatedSecondaryPumpDecisionIndex, speedDecisionIndex, 0 );
				}
         }
      }

      public override void AfterDecisionsFinalized( DecisionGrouper decisionGrouper )
      {
      }

      #endregion

      #region Public Properties

      public SpeedSettings SpeedSettings { get { return m_speedSettings; } }

      #endregion

      #region Private Fields

      private SpeedSettings m_speedSettings;

      #endregion 
   }
}
