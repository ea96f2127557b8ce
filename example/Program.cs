// The one short example: a console program that plays the modeling host. It loads a model file,
// runs the scheduler run named on its command line and prints what the feedback interfaces receive.
// Usage: dotnet run --project example -- <model file> <scheduler run ID> <scenario ID> <results file>

#region Imported Namespaces

using System;
using System.Globalization;
using System.IO;

using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.LicensingFacade;
using Syrofen.Support.User;
using Syrofen.Water.Darwin.Scheduler.Engine;

#endregion

namespace Syrofen.Water.Darwin.Scheduler.Example
{
	/// <summary>
	/// The host's side of a scheduler run: receives and prints every feedback call.
	/// </summary>
	public class ConsoleHost : IOptimizationFeedBack, IMessyOptimizationFeedBack, IFitnessEvaluationFeedBack,
		ISchedulerRunFeedBack, ISchedulerUIResponsiveness, IUserWarningCallback, IEngineUseNotificationCallBack
	{
		#region Member Variables

		private int m_trial;

		#endregion

		#region Entry Point

		/// <summary>
		/// Loads the model, runs the scheduler run and prints the results file's path and size.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: <model file> <scheduler run ID> <scenario ID> <results file>");
				return 2;
			}

			HostModel model = ModelFile.Load(args[0]);
			int schedulerRunId = int.Parse(args[1], CultureInfo.InvariantCulture);
			int scenarioId = int.Parse(args[2], CultureInfo.InvariantCulture);
			string resultsFileName = Path.GetFullPath(args[3]);

			ConsoleHost host = new ConsoleHost();
			using (SchedulerEngineAdapter adapter = new SchedulerEngineAdapter(host))
			{
				adapter.SetSchedulerLicensingInfo(new License("Scheduler"));
				adapter.SetWaterLicensingInfo(new License("Water"));

				try
				{
					adapter.LoadProblemDefinition(model.DomainDataSet, model, host, host, host, host, host, host,
						resultsFileName, schedulerRunId, scenarioId);
				}
				catch (EngineFatalErrorException exception)
				{
					foreach (IUserNotification userNotification in exception.UserNotifications)
					{
						Console.WriteLine("error: element {0}: {1}", userNotification.ElementId, userNotification.MessageKey);
					}
					return 1;
				}

				adapter.StartOptimization();
				Console.WriteLine("trials: {0}", host.m_trial);
			}

			Console.WriteLine("results file: {0} ({1} bytes)", resultsFileName, new FileInfo(resultsFileName).Length);
			return 0;
		}

		#endregion

		#region IOptimizationFeedBack Members

		/// <summary>Prints the start of the optimisation.</summary>
		public void OnOptimizationStarted(StoppingCriteriaBase stoppingCriteriaBase)
		{
			Console.WriteLine("optimization started (maximum trials {0})", stoppingCriteriaBase.MaximumTrials);
		}

		/// <summary>Prints that the optimisation is stopping.</summary>
		public void OnOptimizationStopping()
		{
			Console.WriteLine("optimization stopping");
		}

		/// <summary>Prints the end of the optimisation and its reason.</summary>
		public void OnOptimizationStopped(OptimizationCompletedReason optimizationCompletedReason)
		{
			Console.WriteLine("optimization stopped: {0}", optimizationCompletedReason);
		}

		/// <summary>Prints the generation number.</summary>
		public void OnGenerationChanged(int generationNumber)
		{
			Console.Write("generation {0}", generationNumber);
		}

		/// <summary>Prints the generation's best fitness.</summary>
		public void OnBestGenerationFitnessChanged(double bestGenerationFitness, Chromosome bestGenerationSolution)
		{
			Console.WriteLine(": best fitness {0:G6}", bestGenerationFitness);
		}

		/// <summary>Prints an improvement of the run's best fitness.</summary>
		public void OnBestEvolutionFitnessChanged(double bestEvolutionFitness, Chromosome bestEvolutionSolution,
			int lastImprovementGeneration, double lastImprovement)
		{
			Console.WriteLine("  best solution improved to {0:G6} in generation {1}", bestEvolutionFitness, lastImprovementGeneration);
		}

		#endregion

		#region IMessyOptimizationFeedBack Members

		/// <summary>Prints the start of an era of the fast messy genetic algorithm.</summary>
		public void OnEraChanged(int eraNumber)
		{
			Console.WriteLine("era {0}", eraNumber);
		}

		#endregion

		#region IFitnessEvaluationFeedBack Members

		/// <summary>Keeps the trial count.</summary>
		public void OnTrialChanged(int trial)
		{
			m_trial = trial;
		}

		#endregion

		#region ISchedulerRunFeedBack Members

		/// <summary>Prints the violation of the new best solution.</summary>
		public void OnBestSolutionChanged(double violation)
		{
			Console.WriteLine("  best solution violation {0:G6}", violation);
		}

		/// <summary>Manual evaluation is not supported by the engine.</summary>
		public void OnManualEvaluationStarted()
		{
		}

		/// <summary>Manual evaluation is not supported by the engine.</summary>
		public void OnManualSolutionEvaluated(double primaryFitness)
		{
		}

		/// <summary>Manual evaluation is not supported by the engine.</summary>
		public void OnManualEvaluationStopped()
		{
		}

		#endregion

		#region ISchedulerUIResponsiveness Members

		/// <summary>A console has no events to process.</summary>
		public void DoUIEvents()
		{
		}

		#endregion

		#region IUserWarningCallback Members

		/// <summary>Accepts a large problem, saying so.</summary>
		public bool OnProblemLengthExceedsReasonableThreshold(int numberOfDecisions)
		{
			Console.WriteLine("warning: {0} decisions; continuing", numberOfDecisions);
			return true;
		}

		/// <summary>Accepts a run without representative results, saying so.</summary>
		public bool OnRepresentativeScenarioNotCalculated()
		{
			Console.WriteLine("warning: the representative scenario has no results; continuing");
			return true;
		}

		#endregion

		#region IEngineUseNotificationCallBack Members

		/// <summary>Prints that the engine was handed back.</summary>
		public void OnPressureEngineUse()
		{
			Console.WriteLine("pressure engine released");
		}

		#endregion
	}
}
