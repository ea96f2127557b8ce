// The host's side of a scheduler run for the tests: it records the feedback it receives, runs
// the hooks a test sets, and loads the test model (or a variant of it) through the adapter.

#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.LicensingFacade;
using Syrofen.Water.Darwin.Scheduler.Engine;

using Xunit;

#endregion

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrofen.Water.Darwin.Scheduler.Engine.Tests
{
	/// <summary>
	/// Records every feedback call of a run and runs the hooks a test sets.
	/// </summary>
	public class TestHost : IOptimizationFeedBack, IMessyOptimizationFeedBack, IFitnessEvaluationFeedBack,
		ISchedulerRunFeedBack, ISchedulerUIResponsiveness, IUserWarningCallback, IEngineUseNotificationCallBack
	{
		#region Member Variables

		/// <summary>Run at each generation with its number.</summary>
		public Action<int> GenerationHook;
		/// <summary>Run when the optimisation is stopping, while the engine is still open.</summary>
		public Action StoppingHook;
		/// <summary>Run as an evaluation starts and after each of its hydraulic time steps.</summary>
		public Action TimeStepHook;
		/// <summary>The answer to the oversized-problem question.</summary>
		public bool AcceptOversizedProblem = true;
		/// <summary>The answer to the question whether to go on without representative results.</summary>
		public bool AcceptUncalculatedScenario = true;
		/// <summary>The model of the last load.</summary>
		public HostModel Model;

		public int Generations;
		public int Eras;
		public int Trials;
		public int EngineUses;
		public int OversizedProblemQuestions;
		public OptimizationCompletedReason? StopReason;
		/// <summary>The chromosome SeedWhenStopping seeded.</summary>
		public Chromosome Seed;
		public double BestFitness = double.MaxValue;
		public List<double> BestViolations = new List<double>();

		#endregion

		#region Model Loading

		/// <summary>The test model's path.</summary>
		public static string ModelPath
		{
			get
			{
				return Path.Combine(AppContext.BaseDirectory, "model.json");
			}
		}

		/// <summary>
		/// Writes the test model, changed by change, to a new directory, with the representative
		/// results beside it when withResults is true, and returns its path.
		/// </summary>
		public static string WriteModel(Action<JsonNode> change, bool withResults)
		{
			string text = string.Join("\n", File.ReadAllLines(ModelPath).Where(line => !line.StartsWith("//")));
			JsonNode model = JsonNode.Parse(text);
			change(model);

			string directory = Directory.CreateTempSubdirectory("scheduler").FullName;
			string path = Path.Combine(directory, "model.json");
			File.WriteAllText(path, model.ToJsonString());
			if (withResults)
			{
				File.Copy(ModelPath + ".1.results", path + ".1.results");
			}

			return path;
		}

		/// <summary>The scheduler run of the model with the given ID.</summary>
		public static JsonNode Run(JsonNode model, int runId)
		{
			return model["SupportElements"]["SchedulerRun"].AsArray().First(run => (int)run["ID"] == runId);
		}

		/// <summary>
		/// Loads the scheduler run of the model file (scenario 1) through an adapter, with the
		/// results file in the model's directory, and returns the adapter.
		/// </summary>
		public SchedulerEngineAdapter Load(string modelPath, int schedulerRunId)
		{
			Model = ModelFile.Load(modelPath);
			SchedulerEngineAdapter adapter = new SchedulerEngineAdapter(this);
			adapter.SetSchedulerLicensingInfo(new License("Scheduler"));
			adapter.SetWaterLicensingInfo(new License("Water"));
			adapter.LoadProblemDefinition(Model.DomainDataSet, Model, this, this, this, this, this, this,
				ResultsFileName(modelPath), schedulerRunId, 1);
			return adapter;
		}

		/// <summary>The results file of a run of the model file.</summary>
		public static string ResultsFileName(string modelPath)
		{
			return Path.Combine(Path.GetDirectoryName(modelPath), "run.results");
		}

		/// <summary>Sets every gene of the chromosome to the allowed value nearest to value.</summary>
		public static void SetAllGenes(Chromosome chromosome, double value)
		{
			foreach (GeneBase gene in chromosome.Genes)
			{
				gene.SetClosestGeneValueForRealValue(value);
			}
		}

		/// <summary>
		/// When the run stops, sets every gene of a copy of its best solution to startValue and
		/// seeds it from the representative scenario into Seed.
		/// </summary>
		public void SeedWhenStopping(SchedulerProblemDefinitionBase problem, double startValue)
		{
			StoppingHook = delegate
			{
				Seed = problem.GeneticAlgorithm.TopSolutions.Chromosomes[0];
				SetAllGenes(Seed, startValue);
				problem.GenerateSeed(Seed);
			};
		}

		#endregion

		#region Feedback Members

		public void OnOptimizationStarted(StoppingCriteriaBase stoppingCriteriaBase)
		{
		}

		public void OnOptimizationStopping()
		{
			if (StoppingHook != null)
			{
				StoppingHook();
			}
		}

		public void OnOptimizationStopped(OptimizationCompletedReason optimizationCompletedReason)
		{
			StopReason = optimizationCompletedReason;
		}

		public void OnGenerationChanged(int generationNumber)
		{
			Generations = generationNumber;
			if (GenerationHook != null)
			{
				GenerationHook(generationNumber);
			}
		}

		public void OnBestGenerationFitnessChanged(double bestGenerationFitness, Chromosome bestGenerationSolution)
		{
		}

		public void OnBestEvolutionFitnessChanged(double bestEvolutionFitness, Chromosome bestEvolutionSolution,
			int lastImprovementGeneration, double lastImprovement)
		{
			BestFitness = bestEvolutionFitness;
		}

		public void OnEraChanged(int eraNumber)
		{
			Eras = eraNumber;
		}

		public void OnTrialChanged(int trial)
		{
			Trials = trial;
		}

		public void OnBestSolutionChanged(double violation)
		{
			BestViolations.Add(violation);
		}

		public void OnManualEvaluationStarted()
		{
		}

		public void OnManualSolutionEvaluated(double primaryFitness)
		{
		}

		public void OnManualEvaluationStopped()
		{
		}

		public void DoUIEvents()
		{
			if (TimeStepHook != null)
			{
				TimeStepHook();
			}
		}

		public bool OnProblemLengthExceedsReasonableThreshold(int numberOfDecisions)
		{
			OversizedProblemQuestions++;
			return AcceptOversizedProblem;
		}

		public bool OnRepresentativeScenarioNotCalculated()
		{
			return AcceptUncalculatedScenario;
		}

		public void OnPressureEngineUse()
		{
			EngineUses++;
		}

		#endregion
	}
}
