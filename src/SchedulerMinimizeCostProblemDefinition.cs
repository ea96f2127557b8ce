/*
 * Cost-minimizing scheduler problem definition. It passes every construction argument to the base
 * and creates single-objective simple or fast messy genetic algorithms that use this instance as
 * the problem to optimize. Its objective is built from pump, pump battery and tank elements, each
 * given an interface from the base's pressure engine interfaces. When a solution header is
 * written, it tags the run as MinimizeEnergyCost and adds the summed objective value of every
 * element.
 */
using Syrofen.Support;
using Syrofen.Calculations.Pressure.NumericalEngine;
using System.Collections.Generic;
using Syrofen.Support.Support;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public class SchedulerMinimizeCostProblemDefinition : SchedulerProblemDefinitionBase
   {
      #region Construction

      public SchedulerMinimizeCostProblemDefinition( ScheduleDefinition schedule, IPressureEngine pressureEngine, 
                     System.Collections.Generic.Dictionary<int,System.Collections.Generic.Dictionary<int,PumpSpeedStatusPair>> representativeScenarioPumpResults, IOptimizationFeedBack optimizationFeedBack, 
                     IMessyOptimizationFeedBack messyOptimizationFeedBack, IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
                     ISchedulerRunFeedBack schedulerRunFeedBack, ISchedulerUIResponsiveness schedulerUIResponsiveness, 
                     PenaltyFactors penaltyFactors, string resultsFileName ) : 
                     base( schedule, pressureEngine, representativeScenarioPumpResults, optimizationFeedBack, messyOptimizationFeedBack, 
                           fitnessEvaluationFeedBack, schedulerRunFeedBack, schedulerUIResponsiveness, penaltyFactors, resultsFileName )
      {
      }

      #endregion

      #region Public Methods

      public override GeneticAlgorithmBase InitializeSimpleGeneticAlgorithm()
      {
         // The same instance fills all three constructor roles; the algorithm is stored in
         // m_geneticAlgorithm, so a later initialize call replaces the earlier one.
         m_geneticAlgorithm = new SingleObjectiveSimpleGeneticAlgorithm(this, this, this);
         return GeneticAlgorithm;
      }

      public override GeneticAlgorithmBase InitializeFastMessyGeneticAlgorithm()
      {
         // The messy variant also receives the messy feedback and caps its primordial population
         // at the internal settings' maximum, which is read when this call runs.
         m_geneticAlgorithm = new SingleObjectiveFastMessyGeneticAlgorithm(this, MessyOptimizationFeedBack, this, this, SchedulerInternalSettings.Instance().MaximumPrimordialPopulationSize  );         
         return GeneticAlgorithm;
      }

      public void AddPumpObjectiveElement( int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow,
                                           MotorEfficiencyCurve motorEfficiencyCurve, EnergyPricePattern pricePattern )
      {
         // Links are fetched from the pressure engine interfaces on each call, so each element
         // receives the interface exposed at the time it is added.
         IPressureEngineLinks pressureEngineLinks = PressureEngineInterfaces.PressureEngineLinks;

         ObjectiveElements.Add( new PumpObjectiveElement( elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow,
                                                          motorEfficiencyCurve, pricePattern, pressureEngineLinks ) );
      }

      public void AddPumpBatteryObjectiveElement( int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow,
                                                  MotorEfficiencyCurve motorEfficiencyCurve, EnergyPricePattern pricePattern, int numberOfLagPumps )
      {
         IPressureEngineLinks pressureEngineLinks = PressureEngineInterfaces.PressureEngineLinks;

         ObjectiveElements.Add( new PumpBatteryObjectiveElement( elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow,
                                                                 motorEfficiencyCurve, pricePattern, pressureEngineLinks, numberOfLagPumps ) );
      }

      public void AddTankObjectiveElement( int elementID, string elementLabel )
      {
         IPressureEngineNodes pressureEngineNodes = PressureEngineInterfaces.PressureEngineNodes;

         // Tanks read node results, so they receive the engine's node interface rather than its
         // links.
         ObjectiveElements.Add( new TankObjectiveElement( elementID, elementLabel, pressureEngineNodes, true ) );
      }

      #endregion

      #region Protected Methods

      protected override void WriteProblemTypeSpecificSolutionHeaderInformation( System.IO.BinaryWriter binaryWriter )
      {
         // Header layout: the run type as an int, then NaN as a double, then the summed objective
         // value as a double, which is 4 + 8 + 8 bytes with BinaryWriter.
         binaryWriter.Write( (int)SchedulerRunType.MinimizeEnergyCost );

         double totalObjectiveValue = 0.0;
         for (int elementIndex = 0; elementIndex < ObjectiveElements.Count; elementIndex++)
         {
            // Each element is cast to EnergyObjectiveElementBase before summing; two pumps costing
            // 12.5 and 7.5 give a written total of 20.0.
            totalObjectiveValue += ((EnergyObjectiveElementBase)ObjectiveElements[elementIndex]).GetObjectiveValue();
         }

         binaryWriter.Write( double.NaN );
         binaryWriter.Write( totalObjectiveValue );
      }

      #endregion
   }
}
