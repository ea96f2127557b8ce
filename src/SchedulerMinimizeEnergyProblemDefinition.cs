/*
 * Defines the single-objective problem of minimizing energy use. The constructor passes every
 * input unchanged to the base class. On request, it creates either a simple or a fast messy
 * single-objective genetic algorithm over itself. Callers add pump, pump-battery and tank
 * objective elements, which read the pressure engine's link or node interfaces. When a solution
 * header is written, it records the run type, the summed objective values of all elements, and NaN
 * for chemical units.
 */
using System.Collections.Generic;
using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;
using Syrofen.Calculations.GeneticAlgorithm;
using System.IO;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class SchedulerMinimizeEnergyProblemDefinition : SchedulerProblemDefinitionBase
	{
		#region Constructor

		public SchedulerMinimizeEnergyProblemDefinition(ScheduleDefinition schedule, IPressureEngine pressureEngine, Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> representativeScenarioPumpResults,
			IOptimizationFeedBack optimizationFeedBack, IMessyOptimizationFeedBack messyOptimizationFeedBack, IFitnessEvaluationFeedBack fitnessEvaluationFeedBack, 
			ISchedulerRunFeedBack schedulerRunFeedBack, ISchedulerUIResponsiveness schedulerUIResponsiveness, PenaltyFactors penaltyFactors, string resultsFileName)
			: base(schedule, pressureEngine, representativeScenarioPumpResults,
			optimizationFeedBack, messyOptimizationFeedBack, fitnessEvaluationFeedBack,
			schedulerRunFeedBack, schedulerUIResponsiveness, penaltyFactors, resultsFileName)
		{
		}
		#endregion

		#region Overrides

		public override GeneticAlgorithmBase InitializeSimpleGeneticAlgorithm()
		{
			// This object fills all three constructor roles. The result is stored in the base
			// field and returned through the GeneticAlgorithm property.
			m_geneticAlgorithm = new SingleObjectiveSimpleGeneticAlgorithm(this, this, this);

			return GeneticAlgorithm;
		}

		public override GeneticAlgorithmBase InitializeFastMessyGeneticAlgorithm()
		{
			// The primordial population is capped by the internal settings singleton.
			m_geneticAlgorithm = new SingleObjectiveFastMessyGeneticAlgorithm(this, MessyOptimizationFeedBack, this, this, SchedulerInternalSettings.Instance().MaximumPrimordialPopulationSize);

			return GeneticAlgorithm;
		}
		#endregion

		public void AddPumpObjectiveElement(int elementID, string elementLabel,
			IEfficiencyCurveCalculator efficiencyCurveCalculator, 
			int pumpDefinitionID, double maximumFlow,
			MotorEfficiencyCurve motorEfficiencyCurve)
		{
			// The link interface is fetched when the element is added, so the pressure engine must
			// be ready by then.
			IPressureEngineLinks pressureEngineLinks = PressureEngineInterfaces.PressureEngineLinks;
			
			ObjectiveElements.Add(new PumpObjectiveElement(elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow, motorEfficiencyCurve, pressureEngineLinks));
		}

		public void AddPumpBatteryObjectiveElement(int elementID, string elementLabel,
			IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow,
			MotorEfficiencyCurve motorEfficiencyCurve, int numberOfLagPumps)
		{
			IPressureEngineLinks pressureEngineLinks = PressureEngineInterfaces.PressureEngineLinks;
			
			// Same as a single pump element, with the number of lag pumps added.
			ObjectiveElements.Add(new PumpBatteryObjectiveElement(elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow, motorEfficiencyCurve, pressureEngineLinks, numberOfLagPumps));
		}

		public void AddTankObjectiveElement(int elementID, string elementLabel)
		{
			IPressureEngineNodes pressureEngineNodes = PressureEngineInterfaces.PressureEngineNodes;

			// Tanks read node results rather than link results.
			ObjectiveElements.Add(new TankObjectiveElement(elementID, elementLabel, pressureEngineNodes, false));
		}

		/// <summary>
		/// Readers rely on this field order: an int run type, then a total-energy double, then a
		/// chemical-units double, which is NaN for this problem type.
		/// </summary>
		protected override void WriteProblemTypeSpecificSolutionHeaderInformation(BinaryWriter binaryWriter)
		{
			binaryWriter.Write((int)SchedulerRunType.MinimizeEnergyUse);

			// Sums the objective values of all elements. For example, elements with values 10, 20
			// and 5 give 35.
			double totalEnergy = 0;
			for (int i = 0; i < ObjectiveElements.Count; i++)
			{
				// The cast requires every element to derive from EnergyObjectiveElementBase. Any
				// element that does not makes the header write throw.
				totalEnergy += ((EnergyObjectiveElementBase)ObjectiveElements[i]).GetObjectiveValue();
			}

			// Write Total Energy
			binaryWriter.Write(totalEnergy);

			// Write Total Chemical Units
			binaryWriter.Write(double.NaN);
		}

	}
}
