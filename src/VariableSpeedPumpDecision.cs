/*
 * Variable-speed pump decision for the genetic algorithm. For each decision time step of its
 * schedule, it adds a decision that picks a speed from the configured speed list and maps it by
 * hydraulic time. When the pump has secondary pumps, it adds a second decision ranging from 0 to
 * the secondary pump count, also mapped by hydraulic time and tied to that step's speed decision.
 * Nothing further happens once the decisions are finalized.
 */
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public class VariableSpeedPumpDecision : SinglePumpDecisionBase
   {
      #region Construction

      public VariableSpeedPumpDecision( ScheduleDefinition schedule, int pumpID, int lagPumpCount, string pumpLabel, int startTime, int duration,
                                        IPressureEngineLinks pressureEngineLinks, 
                                        GeneticAlgorithmBase geneticAlgorithm, SpeedSettings speedSettings)
                                           : base( schedule, pumpID, lagPumpCount, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm )
      {
         m_speedSettings = speedSettings;
      }

      /// <summary>
      /// Overload without a lag pump count; it calls the base constructor that has the same
      /// arguments.
      /// </summary>
      public VariableSpeedPumpDecision( ScheduleDefinition schedule, int pumpID, string pumpLabel, int startTime, int duration, IPressureEngineLinks pressureEngineLinks, 
                                        GeneticAlgorithmBase geneticAlgorithm, SpeedSettings speedSettings)
                                           : base( schedule, pumpID, pumpLabel, startTime, duration, pressureEngineLinks, geneticAlgorithm )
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

            // The returned index is the algorithm's position for this decision, and mapping it by
            // hydraulic time lets later code find each step's value; 3 decision steps add 3 speed
            // decisions, or 6 when secondary pumps exist.
            int speedDecisionIndex = GeneticAlgorithm.AddValueListDecision(m_speedSettings.SpeedValueList);
            HydraulicTimeToDecisionIndexMap.Add( hydraulicTime, speedDecisionIndex );

            if (SecondaryPumpIDs.Count > 0)
            {
               int activatedSecondaryPumpDecisionIndex = GeneticAlgorithm.AddValueRangeDecision( 0, SecondaryPumpIDs.Count );
               HydraulicTimeToSecondaryPumpDecisionIndexMap.Add( hydraulicTime, activatedSecondaryPumpDecisionIndex );
               // Relates the secondary-pump decision to the speed decision of the same step,
               // passing 0 as the third argument.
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
