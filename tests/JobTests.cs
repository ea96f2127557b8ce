// One test per job of the scheduler engine, each through the adapter or the loaded
// problem definition as the host program joins them, on the test model or a variant of it.

#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Water.Darwin.Scheduler.Engine;

using Xunit;

#endregion

namespace Syrofen.Water.Darwin.Scheduler.Engine.Tests
{
	/// <summary>
	/// One test per job of the scheduler engine.
	/// </summary>
	public class JobTests
	{
		#region Constants

		private const int MagicNumber = 47234787;
		private const int CostRunId = 210;
		private const int EnergyRunId = 211;

		#endregion

		#region Helpers

		/// <summary>
		/// Reads the results file's header (its fifteen leading numbers) and checks its magic
		/// number at both ends.
		/// </summary>
		private static int[] ReadResultsHeader(string resultsFileName)
		{
			byte[] bytes = File.ReadAllBytes(resultsFileName);
			int[] header = new int[15];
			for (int i = 0; i < header.Length; i++)
			{
				header[i] = BitConverter.ToInt32(bytes, i * 4);
			}

			Assert.Equal(MagicNumber, header[0]);
			Assert.Equal(MagicNumber, BitConverter.ToInt32(bytes, bytes.Length - 4));
			Assert.Equal(4, header[1]);
			return header;
		}

		/// <summary>
		/// Runs a loaded run to its end, scoring an all-on schedule while the
		/// engine is open, and checks the results file and the feedback against them.
		/// </summary>
		private static void RunAndCheckAgainstAllOn(string modelPath, int schedulerRunId, int problemTypeInFile)
		{
			TestHost host = new TestHost();
			SchedulerEngineAdapter adapter = host.Load(modelPath, schedulerRunId);
			SchedulerProblemDefinitionBase problem = adapter.SchedulerProblemDefinition;
			Population allOn = null;
			Population allOff = null;
			host.StoppingHook = delegate
			{
				allOn = problem.GeneticAlgorithm.TopSolutions;
				TestHost.SetAllGenes(allOn.Chromosomes[0], 1.0);
				problem.EvaluatePopulation(allOn);
				allOff = problem.GeneticAlgorithm.TopSolutions;
				TestHost.SetAllGenes(allOff.Chromosomes[0], 0.0);
				problem.EvaluatePopulation(allOff);
			};

			adapter.StartOptimization();

			Assert.Equal(OptimizationCompletedReason.MaximumGenerationsReached, host.StopReason);
			Assert.Equal(10, host.Generations);
			Assert.True(host.Trials >= 50);
			Assert.Equal(0.0, host.BestViolations.Last());
			Assert.True(host.BestFitness < allOn.Chromosomes[0].Fitness);
			// No pump runs and nothing is pumped: the tanks' change is still a number.
			Assert.False(double.IsNaN(allOff.Chromosomes[0].Fitness));

			string resultsFileName = TestHost.ResultsFileName(modelPath);
			int[] header = ReadResultsHeader(resultsFileName);
			Assert.Equal(problem.GeneticAlgorithm.TopSolutions.Chromosomes.Count, header[2]);
			Assert.Equal(25, header[5]);

			// The first solution block: index, fitness (the run's best), violation, problem type.
			byte[] bytes = File.ReadAllBytes(resultsFileName);
			Assert.Equal(0, BitConverter.ToInt32(bytes, 60));
			Assert.Equal(host.BestFitness, BitConverter.ToDouble(bytes, 64), 6);
			Assert.Equal(problemTypeInFile, BitConverter.ToInt32(bytes, 80));
		}

		#endregion

		#region Tests

		/// <summary>A minimum cost run finds a schedule cheaper than all pumps on that meets the constraints, and writes its top solutions.</summary>
		[Fact]
		public void CostRunBeatsAllOnAndWritesItsTopSolutions()
		{
			string modelPath = TestHost.WriteModel(model => { }, true);

			RunAndCheckAgainstAllOn(modelPath, CostRunId, 1);
		}

		/// <summary>A minimum energy run does the same, scored by energy use.</summary>
		[Fact]
		public void EnergyRunBeatsAllOnAndWritesItsTopSolutions()
		{
			string modelPath = TestHost.WriteModel(model =>
				model["SupportElements"]["SchedulerStudy"][0]["SchedulerObjectiveType"] = 0, true);

			RunAndCheckAgainstAllOn(modelPath, CostRunId, 0);
		}

		/// <summary>A fast messy GA run ends by its era limit with a results file.</summary>
		[Fact]
		public void FastMessyRunEndsByItsEraLimit()
		{
			string modelPath = TestHost.WriteModel(model => { }, true);
			TestHost host = new TestHost();
			SchedulerEngineAdapter adapter = host.Load(modelPath, EnergyRunId);

			adapter.StartOptimization();

			Assert.Equal(OptimizationCompletedReason.MaximumErasReached, host.StopReason);
			Assert.Equal(2, host.Eras);
			Assert.Equal(adapter.SchedulerProblemDefinition.GeneticAlgorithm.TopSolutions.Chromosomes.Count,
				ReadResultsHeader(TestHost.ResultsFileName(modelPath))[2]);
		}

		/// <summary>A run with three different mistakes does not load and names each; pump start constraints alone load.</summary>
		[Fact]
		public void RunWithMistakesThrowsEachNotification()
		{
			string modelPath = TestHost.WriteModel(model =>
			{
				JsonNode pumpDecisions = TestHost.Run(model, CostRunId)["RunPumpDecisionsCollection"];
				pumpDecisions[0]["RunPumpDecisionsCollection_Duration"] = 5000;
				pumpDecisions[1]["RunPumpDecisionsCollection_SpeedIncrement"] = JsonNode.Parse("0.0");
				model["SupportElements"]["SchedulerTankConstraint"][0]["SchedulerTankConstraint_MinimumLevelAllowed"] = 6.5;
			}, true);

			EngineFatalErrorException exception = Assert.Throws<EngineFatalErrorException>(
				() => new TestHost().Load(modelPath, CostRunId));

			List<MessageKeys> keys = exception.UserNotifications.Select(notification => notification.MessageKey).ToList();
			Assert.Contains(MessageKeys.SchedulerInvalidPumpDecisionDuration, keys);
			Assert.Contains(MessageKeys.SchedulerInvalidMinToMaxTankLevels, keys);
			Assert.Contains(MessageKeys.SchedulerInvalidSpeedValueList, keys);

			// Pump start constraints alone are constraints enough.
			modelPath = TestHost.WriteModel(model =>
			{
				foreach (string constraint in new string[] { "Pressure", "Velocity", "Tank" })
				{
					model["SupportElements"]["Scheduler" + constraint + "Constraint"].AsArray().Clear();
				}
			}, true);
			Assert.NotNull(new TestHost().Load(modelPath, CostRunId).SchedulerProblemDefinition);
		}

		/// <summary>Declining the oversized-problem question, or going on without representative results, cancels the load.</summary>
		[Fact]
		public void DecliningAUserWarningCancelsTheLoad()
		{
			string modelPath = TestHost.WriteModel(model =>
				model["Scenarios"][0]["EngineTimes"]["EpsType_HydraulicTimeStep"] = 600, false);
			TestHost host = new TestHost();
			host.AcceptOversizedProblem = false;

			EngineFatalErrorException exception = Assert.Throws<EngineFatalErrorException>(
				() => host.Load(modelPath, CostRunId));

			Assert.Equal(1, host.OversizedProblemQuestions);
			Assert.Equal(MessageKeys.SchedulerCancelledDueToOversizedProblem, exception.UserNotifications.Single().MessageKey);

			host.AcceptOversizedProblem = true;
			host.AcceptUncalculatedScenario = false;
			exception = Assert.Throws<EngineFatalErrorException>(() => host.Load(modelPath, CostRunId));

			Assert.Equal(MessageKeys.SchedulerCancelledDueToOversizedProblem, exception.UserNotifications.Single().MessageKey);
		}

		/// <summary>The seed takes the representative scenario's schedule of each pump and the running lag pumps of each station.</summary>
		[Fact]
		public void SeedTakesTheRepresentativeSchedule()
		{
			// VSPB-1 comes before PMP-3 in PS-1's pump list.
			string modelPath = TestHost.WriteModel(model =>
			{
				JsonArray elements = model["PhysicalElements"].AsArray();
				JsonNode battery = elements.First(element => (int)element["ID"] == 23);
				elements.Remove(battery);
				elements.Insert(0, battery);
			}, true);
			TestHost host = new TestHost();
			SchedulerEngineAdapter adapter = host.Load(modelPath, CostRunId);
			SchedulerProblemDefinitionBase problem = adapter.SchedulerProblemDefinition;
			host.SeedWhenStopping(problem, 0.0);

			adapter.StartOptimization();

			// PMP-1 runs all day; PMP-2 runs at 0.95 except at 3-5 h, 7-8 h and 15-17 h. PS-1 from 12 h, a
			// speed and a running secondary pump count each hour: PMP-3 runs except at 16 h and 23 h;
			// VSPB-1 and its first lag pump run at 12 h, VSPB-1 alone at 13 h.
			double[] expected = new double[72];
			for (int hour = 0; hour < 24; hour++)
			{
				expected[hour] = 1.0;
				bool off = (hour >= 3 && hour <= 5) || hour == 7 || hour == 8 || (hour >= 15 && hour <= 17);
				expected[24 + hour] = off ? 0.0 : 0.95;
			}

			for (int hour = 12; hour < 24; hour++)
			{
				expected[48 + (hour - 12) * 2] = hour == 16 || hour == 23 ? 0.0 : 1.0;
			}

			expected[49] = 2.0;
			expected[51] = 1.0;
			Assert.Equal(expected, host.Seed.Genes.Select(gene => System.Math.Round(gene.Value, 6)).ToArray());
		}

		/// <summary>More GA decisions than the threshold turn single fixed-speed decisions parameterized, seeded from the representative scenario's starts and the separation and split that match it.</summary>
		[Fact]
		public void ManySingleFixedSpeedDecisionsLoadParameterizedAndRun()
		{
			string modelPath = TestHost.WriteModel(model =>
			{
				model["Scenarios"][0]["EngineTimes"]["EpsType_HydraulicTimeStep"] = 900;
				JsonNode run = TestHost.Run(model, CostRunId);
				run["RunPumpDecisionsCollection"].AsArray().RemoveAt(1);
				run["RunPumpStationDecisionsCollection"].AsArray().Clear();
			}, false);
			// PMP-1 runs from 6 h to 8 h and from 16 h to 20 h in the representative scenario.
			IEnumerable<int> times = Enumerable.Range(0, 97).Select(step => step * 900);
			File.WriteAllLines(modelPath + ".1.results", new string[]
			{
				"OLDMODELIDS no",
				"TIMESTEPS " + string.Join(" ", times),
				"PUMP 20 " + string.Join(" ", times.Select(time =>
					(time >= 21600 && time < 28800) || (time >= 57600 && time < 72000) ? "1/3" : "0/2"))
			});
			TestHost host = new TestHost();
			SchedulerEngineAdapter adapter = host.Load(modelPath, CostRunId);
			SchedulerProblemDefinitionBase problem = adapter.SchedulerProblemDefinition;

			Assert.False(problem.GetHasSingleFixedSpeedPumpDecisions());
			Assert.Equal(5, problem.GetTotalGADecisionCount());
			host.SeedWhenStopping(problem, 0.0);

			adapter.StartOptimization();

			Assert.Equal(OptimizationCompletedReason.MaximumGenerationsReached, host.StopReason);
			int[] header = ReadResultsHeader(TestHost.ResultsFileName(modelPath));
			Assert.Equal(1, header[3]);
			Assert.Equal(97, header[5]);
			// Two starts, six hours in all, the first at 6 h; one third of the time goes to the first
			// start (split exponent 1) and the second comes 2 h + 2 x 3 h (separation factor 3) after it.
			Assert.Equal(new double[] { 2.0, 21600.0, 21600.0, 3.0, 1.0 }, host.Seed.Genes.Select(gene => gene.Value).ToArray());
		}

		/// <summary>A fixed- and a variable-speed pump station decision load and run, and the battery's lag pumps pump.</summary>
		[Fact]
		public void PumpStationDecisionsLoadRunAndAreWritten()
		{
			string modelPath = TestHost.WriteModel(model =>
			{
				JsonArray elements = model["PhysicalElements"].AsArray();
				elements.First(element => (int)element["ID"] == 22)["Physical"]["Physical_PumpStation"] = 31;
				elements.Add(JsonNode.Parse("{\"ID\": 31, \"TypeID\": 74, \"Label\": \"PS-2\"}"));
				model["SupportElements"]["SchedulerPumpStationDecision"].AsArray().Add(JsonNode.Parse(
					"{\"ID\": 227, \"Label\": \"PS-2\", \"SchedulerPumpStationDecision_SchedulerStudyID\": 200, " +
					"\"SchedulerPumpStationDecision_PumpStationID\": 31}"));
				TestHost.Run(model, CostRunId)["RunPumpStationDecisionsCollection"].AsArray().Add(JsonNode.Parse(
					"{\"RunPumpStationDecisionsCollection_IncludeInOptimization\": true, " +
					"\"RunPumpStationDecisionsCollection_PumpStationDecisionID\": 227, " +
					"\"RunPumpStationDecisionsCollection_TimeFromStart\": 0, " +
					"\"RunPumpStationDecisionsCollection_Duration\": 86400, \"PumpDecisionType\": 0}"));
			}, true);
			TestHost host = new TestHost();
			SchedulerEngineAdapter adapter = host.Load(modelPath, CostRunId);
			IPressureEngineLinks links = (IPressureEngineLinks)host.Model.DomainDataSet.NumericalEngine("EpaNetEngine");
			int firstLagPump = links.GetLinkIndex("300001150");
			bool lagPumpRan = false;
			host.TimeStepHook = delegate
			{
				lagPumpRan |= links.Flow(firstLagPump) > 0.0;
			};

			adapter.StartOptimization();

			Assert.Equal(OptimizationCompletedReason.MaximumGenerationsReached, host.StopReason);
			int[] header = ReadResultsHeader(TestHost.ResultsFileName(modelPath));
			Assert.Equal(1, header[13]);
			Assert.Equal(1, header[14]);
			Assert.True(lagPumpRan);
		}

		/// <summary>A run stopped from a generation callback can resume to a later generation, evaluating on the reopened engine.</summary>
		[Fact]
		public void StoppedRunResumes()
		{
			string modelPath = TestHost.WriteModel(model => { }, true);
			TestHost host = new TestHost();
			SchedulerEngineAdapter adapter = host.Load(modelPath, CostRunId);
			host.GenerationHook = delegate(int generation)
			{
				if (generation == 2)
				{
					adapter.StopOptimization();
				}
			};

			adapter.StartOptimization();

			Assert.Equal(OptimizationCompletedReason.StoppedByUser, host.StopReason);
			Assert.Equal(2, host.Generations);
			Assert.True(adapter.CanResume);

			host.GenerationHook = null;
			adapter.ResumeOptimization();

			Assert.Equal(OptimizationCompletedReason.MaximumGenerationsReached, host.StopReason);
			Assert.Equal(10, host.Generations);
			// The results file's best solution, evaluated again on the reopened engine.
			Assert.Equal(host.BestFitness, BitConverter.ToDouble(File.ReadAllBytes(TestHost.ResultsFileName(modelPath)), 64), 6);
		}

		/// <summary>Updating a loaded problem applies the run's new GA options.</summary>
		[Fact]
		public void UpdateAppliesNewGeneticAlgorithmOptions()
		{
			string modelPath = TestHost.WriteModel(model => { }, true);
			SchedulerEngineAdapter adapter = new TestHost().Load(modelPath, CostRunId);
			string updatedModelPath = TestHost.WriteModel(model =>
			{
				JsonNode run = TestHost.Run(model, CostRunId);
				run["SchedulerRun_RandomSeed"] = 777;
				run["SchedulerRun_SolutionsToKeep"] = 2;
			}, true);
			SchedulerProblemDefinitionBase problem = adapter.SchedulerProblemDefinition;

			adapter.UpdateProblemDefinition(problem, ModelFile.Load(updatedModelPath), CostRunId);

			Assert.Equal(777, problem.GeneticAlgorithm.RandomSeed);
			Assert.Equal(2, problem.GeneticAlgorithm.TopSolutionsToKeep);
		}

		/// <summary>The host taking the loaded problem's engine is told to the host's callback and releases the engine.</summary>
		[Fact]
		public void EngineUseNotificationReachesTheHostAndClosesTheEngine()
		{
			string modelPath = TestHost.WriteModel(model => { }, true);
			TestHost host = new TestHost();
			host.Load(modelPath, CostRunId);
			WaterNumericalEngine engine = (WaterNumericalEngine)host.Model.DomainDataSet.NumericalEngine("EpaNetEngine");

			engine.TakeForHostCalculation();

			Assert.Equal(1, host.EngineUses);
			Assert.Throws<EngineFatalErrorException>(() => engine.OpenHydraulicEngine());
		}

		/// <summary>A tuning value set in the app config is read after Clear.</summary>
		[Fact]
		public void TuningSettingsComeFromTheAppConfig()
		{
			SchedulerInternalSettings.Clear();

			Assert.Equal(4000, SchedulerInternalSettings.Instance().MaximumPrimordialPopulationSize);
		}

		/// <summary>Manual settings take one value per time step of a known decision of a pump decision type.</summary>
		[Fact]
		public void ManualSettingsAreCheckedAndStored()
		{
			string modelPath = TestHost.WriteModel(model => { }, true);
			SchedulerProblemDefinitionBase problem = new TestHost().Load(modelPath, CostRunId).SchedulerProblemDefinition;
			List<double> settings = Enumerable.Repeat(1.0, 25).ToList();

			problem.SetManualChoicesForPumpDecision(20, settings, typeof(FixedSpeedPumpDecision));

			Exception wrongCount = Assert.Throws<Exception>(() =>
				problem.SetManualChoicesForPumpDecision(20, settings.Take(24).ToList(), typeof(FixedSpeedPumpDecision)));
			Assert.Contains("Incorrect number", wrongCount.Message);
			Exception unknownDecision = Assert.Throws<Exception>(() =>
				problem.SetManualChoicesForPumpDecision(99, settings, typeof(FixedSpeedPumpDecision)));
			Assert.Contains("Invalid decisionID", unknownDecision.Message);
			Exception wrongType = Assert.Throws<Exception>(() =>
				problem.SetManualChoicesForPumpDecision(22, settings, typeof(VariableSpeedPumpGroupDecision)));
			Assert.Contains("Unknown pump decision type", wrongType.Message);
		}

		#endregion
	}
}
