// Rules of the scheduler engine: fitness penalties, decision schedules, energy price patterns,
// speed value lists and objective order. Each test fails when the rule it names breaks.

#region Imported Namespaces

using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Domain;

using Xunit;

#endregion

namespace Syrofen.Water.Darwin.Scheduler.Engine.Tests
{
	/// <summary>
	/// Grouped rule tests of the scheduler engine.
	/// </summary>
	public class RuleTests
	{
		#region Member Variables

		/// <summary>The test scenario's schedule: 24 h in 1 h steps.</summary>
		private static readonly ScheduleDefinition Schedule = new ScheduleDefinition(86400, 3600);

		#endregion

		#region Fitness

		/// <summary>
		/// Fitness rules: a failed hydraulic step at time t adds (duration - t) * 10000, a pump running
		/// at time 0 is no start, and the fitness before violations grows by
		/// starts ^ RedundantPumpStartFitnessExponent * RedundantPumpStartFitnessMultiplier.
		/// </summary>
		[Fact]
		public void FitnessAddsFailedStepPenaltiesAndScalesWithPumpStarts()
		{
			// Only PMP-2 (feeding T-2, one speed gene per hour) is decided. T-1 starts 0.65 m above its
			// minimum and drains to it during hour 1, so every step from 7200 s on fails. Tiny penalty
			// factors keep the violations out of the figures.
			string path = TestHost.WriteModel(model =>
			{
				JsonNode run = TestHost.Run(model, 210);
				run["RunPumpDecisionsCollection"].AsArray().RemoveAt(0);
				run["RunPumpStationDecisionsCollection"].AsArray().Clear();
				foreach (string penalty in new string[] { "Pressure", "Velocity", "PumpStarts", "Tank", "TankLevel" })
				{
					run["SchedulerRun_" + penalty + "Penalty"] = 1e-6;
				}

				JsonNode tank = model["PhysicalElements"].AsArray().First(element => (int)element["ID"] == 10);
				tank["InitialSettings"]["InitialSettings_TankInitialLevel"] = 1.15;
			}, true);

			TestHost host = new TestHost();
			SchedulerProblemDefinitionBase problem = host.Load(path, 210).SchedulerProblemDefinition;

			// PMP-2 on all day, then off for 2 and for 4 single hours (2 and 4 starts).
			int[][] offHours = new int[][] { new int[0], new int[] { 5, 10 }, new int[] { 3, 6, 9, 12 } };
			double[] fitness = new double[offHours.Length];
			host.StoppingHook = () =>
			{
				for (int i = 0; i < offHours.Length; i++)
				{
					Population population = problem.GeneticAlgorithm.TopSolutions;
					Chromosome chromosome = population.Chromosomes[0];
					TestHost.SetAllGenes(chromosome, 1.0);
					foreach (int hour in offHours[i])
					{
						chromosome.Genes[hour].SetClosestGeneValueForRealValue(0.0);
					}

					problem.EvaluatePopulation(population);
					fitness[i] = chromosome.Fitness;
				}
			};
			problem.StartOptimization();

			double stepPenalty = 0.0;
			for (int t = 7200; t <= 86400; t += 3600)
			{
				stepPenalty += (86400 - t) * 10000.0;
			}

			// What is left is the objective (pumping cost) and the tiny violations: far below one
			// step's penalty (3.6e7), and no start scaling.
			Assert.InRange(fitness[0] - stepPenalty, 0.0, 1e4);

			SchedulerInternalSettings settings = SchedulerInternalSettings.Instance();
			double scale = fitness[0] * settings.RedundantPumpStartFitnessMultiplier;
			Assert.Equal(System.Math.Pow(2, settings.RedundantPumpStartFitnessExponent), (fitness[1] - fitness[0]) / scale, 1e-3);
			Assert.Equal(System.Math.Pow(4, settings.RedundantPumpStartFitnessExponent), (fitness[2] - fitness[0]) / scale, 1e-3);
		}

		/// <summary>
		/// Constraint penalties: a range constraint records signed distances outside its band and
		/// costs their average absolute value times its factor (0 with nothing recorded); the final
		/// level constraint costs only its last shortfall.
		/// </summary>
		[Fact]
		public void ConstraintPenaltiesAverageAbsoluteViolations()
		{
			Nodes nodes = new Nodes();
			PressureConstraint pressure = new PressureConstraint(40, "J-1", 10.0, nodes, 30.0, 45.0);
			foreach (double value in new double[] { 50.0, 24.0, 40.0 })
			{
				nodes.Value = value;
				pressure.RecordViolationForHydraulicTime(0);
			}

			Assert.Equal((5.0 + 6.0 + 0.0) / 3.0 * 10.0, pressure.GetViolationPenalty(), 9);
			pressure.ClearViolationRecord();
			Assert.Equal(0.0, pressure.GetViolationPenalty());

			TankFinalLevelConstraint finalLevel = new TankFinalLevelConstraint(10, "T-1", 10.0, nodes, 2.5);
			foreach (double level in new double[] { 1.0, 3.0, 2.0 })
			{
				nodes.Value = level;
				finalLevel.RecordViolationForHydraulicTime(0);
			}

			Assert.Equal(5.0, finalLevel.GetViolationPenalty(), 9);
		}

		#endregion

		#region Decisions

		/// <summary>
		/// Every-time-step decisions: one gene per interval of their window (plus the window's end
		/// when it stops before the schedule's end), doubled with secondary pumps; at the schedule's
		/// end Full and Partial schedules repeat the value at time 0 while IncludingStart and
		/// IncludingEnd give 0; an aligned time without a gene gives 0; an off-grid time applies
		/// nothing; a time past the schedule throws.
		/// </summary>
		[Fact]
		public void EveryTimeStepDecisionsFollowTheirScheduleType()
		{
			IPressureEngineLinks links = (WaterNumericalEngine)ModelFile.Load(TestHost.ModelPath).DomainDataSet.NumericalEngine("EpaNetEngine");
			int genes;

			// Full: only the time 0 gene on, so the end shows time 0's value, not the last gene's.
			FixedSpeedPumpDecision full = NewDecision(0, 86400, 0, links, out genes);
			Chromosome chromosome = NewChromosome(genes, 0.0);
			chromosome.Genes[0].SetClosestGeneValueForRealValue(1.0);
			Assert.Equal(new int[] { 24, 24 }, new int[] { genes, full.GetNumberOfGADecisions() });
			Assert.Equal(new double[] { 1.0, 0.0, 1.0, -5.0 }, new int[] { 0, 3600, 86400, 1800 }.Select(t => Applied(full, links, t, chromosome)));
			Assert.ThrowsAny<Exception>(() => full.ApplyDecisionToModel(90000, chromosome));

			FixedSpeedPumpDecision withLagPumps = NewDecision(0, 86400, 2, links, out genes);
			Assert.Equal(new int[] { 48, 48 }, new int[] { genes, withLagPumps.GetNumberOfGADecisions() });

			// Partial windows, every gene on.
			FixedSpeedPumpDecision includingStart = NewDecision(0, 43200, 0, links, out genes);
			chromosome = NewChromosome(genes, 1.0);
			Assert.Equal(new int[] { 13, 13 }, new int[] { genes, includingStart.GetNumberOfGADecisions() });
			Assert.Equal(new double[] { 1.0, 1.0, 0.0, 0.0 }, new int[] { 0, 43200, 46800, 86400 }.Select(t => Applied(includingStart, links, t, chromosome)));

			FixedSpeedPumpDecision includingEnd = NewDecision(43200, 43200, 0, links, out genes);
			chromosome = NewChromosome(genes, 1.0);
			Assert.Equal(new int[] { 12, 12 }, new int[] { genes, includingEnd.GetNumberOfGADecisions() });
			Assert.Equal(new double[] { 0.0, 1.0, 1.0, 0.0 }, new int[] { 39600, 43200, 82800, 86400 }.Select(t => Applied(includingEnd, links, t, chromosome)));

			FixedSpeedPumpDecision partial = NewDecision(3600, 43200, 0, links, out genes);
			chromosome = NewChromosome(genes, 1.0);
			Assert.Equal(new int[] { 13, 13 }, new int[] { genes, partial.GetNumberOfGADecisions() });
			Assert.Equal(new double[] { 0.0, 1.0, 1.0, 0.0, 0.0 }, new int[] { 0, 3600, 46800, 50400, 86400 }.Select(t => Applied(partial, links, t, chromosome)));
		}

		/// <summary>
		/// Parameterized pump status: a full day from time 0 is always on; no run time or no starts
		/// is always off; each start's share (weights (i + 1) ^ split) is rounded to whole intervals
		/// (halves up); start i + 1 follows start i after twice its run plus (separation - 1) even
		/// shares, each rounded the same way; run periods are half-open.
		/// </summary>
		[Fact]
		public void ParameterizedDecisionSpreadsRunTimeOverStarts()
		{
			ParameterizedFixedSpeedPumpDecision decision = new ParameterizedFixedSpeedPumpDecision(4, Schedule, 20, "PMP-1", 0, 86400, null, null);
			Func<int, int, int, int, double, string> onHours = (starts, duration, startTime, separation, split) =>
				string.Join(",", Enumerable.Range(0, 24).Where(hour => decision.GetPumpStatus(hour * 3600, starts, duration, startTime, separation, split) == 1.0));

			Assert.Equal(string.Join(",", Enumerable.Range(0, 24)), onHours(3, 86400, 0, 1, 0.0));
			Assert.Equal("", onHours(2, 0, 0, 1, 0.0));
			Assert.Equal("", onHours(0, 7200, 0, 1, 0.0));
			Assert.Equal("1,2", onHours(1, 7200, 3600, 1, 0.0));
			Assert.Equal("0,1", onHours(1, 5400, 0, 1, 0.0));
			Assert.Equal("0", onHours(1, 5399, 0, 1, 0.0));
			Assert.Equal("0,1,4,5", onHours(2, 14400, 0, 1, 0.0));
			Assert.Equal("0,1,8,9", onHours(2, 10800, 0, 3, 0.0));
			Assert.Equal("0,2,3", onHours(2, 10800, 0, 1, 1.0));
			Assert.Equal("0,1,4", onHours(2, 10800, 0, 1, -1.0));
		}

		#endregion

		#region Energy Price Pattern

		/// <summary>
		/// Energy price pattern: the average price is time-weighted over the breakpoints inside the
		/// interval, also across repeats of the pattern (which repeats every last time - first time);
		/// a zero-length interval gives the spot price and an empty pattern prices at 1.
		/// </summary>
		[Fact]
		public void EnergyPriceAverageIsTimeWeightedAcrossRepeats()
		{
			EnergyPricePattern tariff = NewPattern(0, 0.08, 25200, 0.2, 82800, 0.08, 86400, 0.08);

			Assert.Equal(0.16, tariff.GetAverageEnergyPriceBetweenTimes(0, 86400), 9);
			Assert.Equal(0.14, tariff.GetAverageEnergyPriceBetweenTimes(21600, 28800), 9);
			Assert.Equal(0.16, tariff.GetAverageEnergyPriceBetweenTimes(108000, 118800), 9);
			Assert.Equal(0.104, tariff.GetAverageEnergyPriceBetweenTimes(82800, 118800), 9);
			Assert.Equal(0.2, tariff.GetAverageEnergyPriceBetweenTimes(30000, 30000), 9);
			// A pattern from 3600 to 10800 repeats every 7200 s, so 0 to 3600 is priced by its previous repeat.
			Assert.Equal(1.5, NewPattern(3600, 1.0, 7200, 2.0, 10800, 1.0).GetAverageEnergyPriceBetweenTimes(0, 7200), 9);
			Assert.Equal(1.0, new EnergyPricePattern().GetAverageEnergyPriceBetweenTimes(0, 3600), 9);
		}

		/// <summary>
		/// Energy price pattern validation: each failure is reported (the first found wins), and the
		/// last price may differ from the first by less than 0.001.
		/// </summary>
		[Fact]
		public void EnergyPricePatternValidationReportsEachFailure()
		{
			Assert.Equal(PatternValidationFailureType.NotEnoughPoints, NewPattern().GetIsValid());
			Assert.Equal(PatternValidationFailureType.FirstTimeIsZero, NewPattern(0, 1.0, 0, 1.0).GetIsValid());
			Assert.Equal(PatternValidationFailureType.DuplicateTimes, NewPattern(0, 1.0, 3600, 2.0, 3600, 1.0).GetIsValid());
			Assert.Equal(PatternValidationFailureType.LastMultiplierMustMatchStartMultiplier, NewPattern(0, 1.0, 3600, 2.0, 7200, 1.002).GetIsValid());
			Assert.Equal(PatternValidationFailureType.PatternPointsOutOfOrder, NewPattern(0, 1.0, 7200, 2.0, 3600, 1.0).GetIsValid());
			Assert.Equal(PatternValidationFailureType.NoError, NewPattern(0, 1.0, 3600, 2.0, 7200, 1.0005).GetIsValid());
		}

		#endregion

		#region Speed Settings

		/// <summary>
		/// Speed value list: off (when allowed and the minimum is above 0), then the minimum up to the
		/// maximum in equal steps no larger than the increment, the maximum always last; a negative
		/// minimum counts as 0, swapped limits are put in order, the increment's sign is dropped and
		/// equal limits give the single speed.
		/// </summary>
		[Fact]
		public void SpeedValueListSpansMinimumToMaximum()
		{
			AssertSpeeds(new double[] { 0.0, 0.7, 0.75, 0.8, 0.85, 0.9, 0.95, 1.0 }, new SpeedSettings(1.0, 0.7, 0.05, true));
			AssertSpeeds(new double[] { 0.5, 0.75, 1.0 }, new SpeedSettings(1.0, 0.5, 0.25, false));
			AssertSpeeds(new double[] { 0.5, 0.5 + 0.5 / 3.0, 0.5 + 1.0 / 3.0, 1.0 }, new SpeedSettings(1.0, 0.5, 0.2, false));
			AssertSpeeds(new double[] { 0.0, 0.5, 1.0 }, new SpeedSettings(1.0, -0.3, 0.5, true));
			AssertSpeeds(new double[] { 0.6, 0.8, 1.0 }, new SpeedSettings(0.6, 1.0, -0.2, false));
			AssertSpeeds(new double[] { 0.0, 0.9 }, new SpeedSettings(0.9, 0.9, 0.1, true));
		}

		#endregion

		#region Objectives

		/// <summary>
		/// Pump objective: with a price pattern it is the energy cost, each step's energy at the step's
		/// average price; without one it is the energy use.
		/// </summary>
		[Fact]
		public void PumpObjectiveIsItsEnergyCostWhenPriced()
		{
			WaterNumericalEngine engine = (WaterNumericalEngine)ModelFile.Load(TestHost.ModelPath).DomainDataSet.NumericalEngine("EpaNetEngine");
			PumpObjectiveElement priced = new PumpObjectiveElement(20, "PMP-1", null, 300, 0.1, null, NewPattern(0, 0.08, 3600, 0.2, 7200, 0.08), engine);
			PumpObjectiveElement unpriced = new PumpObjectiveElement(20, "PMP-1", null, 300, 0.1, null, engine);
			engine.OpenHydraulicEngine();
			int pump = engine.GetLinkIndex("20");
			engine.Status(pump, 1.0);
			double[] energies = new double[3];
			for (int hour = 0; hour < 3; hour++)
			{
				engine.RunSingleHydraulicTimeStepEx();
				energies[hour] = engine.PumpEnergy(pump);
				priced.RecordObjectiveValueForHydraulicTime(hour * 3600);
				unpriced.RecordObjectiveValueForHydraulicTime(hour * 3600);
				engine.GetNextHydraulicTimeStep();
			}

			// No efficiency curves: a step's energy is the power at its start over its hour.
			Assert.Equal(energies[0] + energies[1], unpriced.GetObjectiveValue(), 9);
			Assert.Equal(0.08 * energies[0] + 0.2 * energies[1], priced.GetObjectiveValue(), 9);
		}

		/// <summary>
		/// Objective order: once a tank objective is in the list, adding any other objective throws
		/// and leaves the list unchanged; FirstTankObjectiveIndex marks the first tank objective.
		/// </summary>
		[Fact]
		public void NonTankObjectiveAfterTankObjectiveThrows()
		{
			ObjectiveElementList list = new ObjectiveElementList();
			list.Add(new PumpObjectiveElement(20, "PMP-1", null, 300, 0.1, null, null));
			Assert.Equal(1, list.FirstTankObjectiveIndex);

			list.Add(new TankObjectiveElement(10, "T-1", null, true));
			list.Add(new TankObjectiveElement(11, "T-2", null, true));
			Assert.Throws<Exception>(() => list.Add(new PumpObjectiveElement(21, "PMP-2", null, 301, 0.1, null, null)));
			Assert.Equal(3, list.Count);
			Assert.Equal(1, list.FirstTankObjectiveIndex);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// A fixed speed decision of PMP-1 over [startTime, startTime + duration] with its genes
		/// registered on a GA of its own; genes is the number of genes registered.
		/// </summary>
		private static FixedSpeedPumpDecision NewDecision(int startTime, int duration, int lagPumps, IPressureEngineLinks links, out int genes)
		{
			GeneticAlgorithmBase geneticAlgorithm = new SingleObjectiveSimpleGeneticAlgorithm(new NoEvaluation(), null, null);
			FixedSpeedPumpDecision decision = new FixedSpeedPumpDecision(Schedule, 20, lagPumps, "PMP-1", startTime, duration, links, geneticAlgorithm);
			decision.InitializeDecisions(new DecisionGrouper(geneticAlgorithm));
			// The next decision's index is the count of genes added so far.
			genes = geneticAlgorithm.AddBooleanDecision();
			return decision;
		}

		/// <summary>A chromosome of count on/off genes, all set to value.</summary>
		private static Chromosome NewChromosome(int count, double value)
		{
			Chromosome chromosome = new Chromosome(null, null);
			for (int i = 0; i < count; i++)
			{
				chromosome.AddGene(new ValueListGene(new double[] { 0.0, 1.0 }, null, null));
			}

			TestHost.SetAllGenes(chromosome, value);
			return chromosome;
		}

		/// <summary>The setting the decision gives PMP-1 at the time; -5 when it applies nothing.</summary>
		private static double Applied(PumpDecisionBase decision, IPressureEngineLinks links, int time, Chromosome chromosome)
		{
			int link = links.GetLinkIndex("20");
			links.Setting(link, -5.0);
			decision.ApplyDecisionToModel(time, chromosome);
			return links.Setting(link);
		}

		/// <summary>A price pattern of (time, price) pairs.</summary>
		private static EnergyPricePattern NewPattern(params double[] timesAndPrices)
		{
			EnergyPricePattern pattern = new EnergyPricePattern();
			for (int i = 0; i < timesAndPrices.Length; i += 2)
			{
				pattern.AddPoint((int)timesAndPrices[i], timesAndPrices[i + 1]);
			}

			return pattern;
		}

		/// <summary>Asserts the settings' speed value list equals expected (to 1e-9).</summary>
		private static void AssertSpeeds(double[] expected, SpeedSettings settings)
		{
			double[] actual = settings.SpeedValueList;
			Assert.Equal(expected.Length, actual.Length);
			for (int i = 0; i < expected.Length; i++)
			{
				Assert.Equal(expected[i], actual[i], 1e-9);
			}
		}

		/// <summary>A fitness callback for GAs that only register decisions.</summary>
		private sealed class NoEvaluation : IFitnessEvaluationCallBack
		{
			public void EvaluatePopulation(Population population)
			{
			}
		}

		/// <summary>Nodes that all read the one value a test sets.</summary>
		private sealed class Nodes : IPressureEngineNodes
		{
			public double Value;

			public int GetNodeIndex(string nodeId)
			{
				return 1;
			}

			public double Pressure(int nodeIndex)
			{
				return Value;
			}

			public double TankLevel(int nodeIndex)
			{
				return Value;
			}

			public double TankHGL(int nodeIndex)
			{
				return Value;
			}

			public double TankVolume(int nodeIndex)
			{
				return Value;
			}
		}

		#endregion
	}
}
