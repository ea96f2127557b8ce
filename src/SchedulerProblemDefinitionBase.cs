using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Calculations.Support;
using Syrofen.Support.Support;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	/// <summary>
	/// Abstract class describes a scheduler optimization problem. This class makes use of
	/// the GeneticAlgorithmBase class that is found in the Syrofen.Calculations.GeneticAlgorithm
	/// assembly to solve the optimization problem.
	/// </summary>
	public abstract partial class SchedulerProblemDefinitionBase
		: IFitnessEvaluationCallBack,
		  ISeedSolutionCallBack,
		  IOptimizationFeedBack,
		  IDisposable
	{
		#region Member Variables
		protected GeneticAlgorithmBase m_geneticAlgorithm;
		private ScheduleDefinition m_schedule;
		private IOptimizationFeedBack m_optimizationFeedBack;
		private IMessyOptimizationFeedBack m_messyOptimizationFeedBack;
		private IFitnessEvaluationFeedBack m_fitnessEvaluationFeedBack;
		private ISchedulerRunFeedBack m_schedulerRunFeedBack;
		private ISchedulerUIResponsiveness m_schedulerUIResponsiveness;
		private PressureEngineInterfaceBroker m_pressureEngineInterfaceBroker;
		private PenaltyFactors m_penaltyFactors;
		private string m_resultsFileName;
		private DecisionList m_decisions;
		private ConstraintList m_constraints;
		private ObjectiveElementList m_objectiveElements;

		// Maps a solution's gene value key to its violation penalty.
		private Dictionary<string, double> m_solutionViolationMap;

		private Dictionary<int, List<double>> m_fixedSpeedManualSettings;
		private Dictionary<int, List<double>> m_variableSpeedManualSettings;

		private Dictionary<int, Dictionary<int, PumpSpeedStatusPair>>
			m_representativeScenarioPumpResults;

		// The engine's trial count before the first run prepared it (0 until then).
		private int m_configuredNumberOfTrials;

		private static int MAGIC_NUMBER = 47234787;
		private static int FILE_VERSION = 4;
		#endregion

		/// <summary>
		/// Create a simple genetic algorithm instance that will be used to solve the optimization
		/// problem. This method is invoked by the Scheduler in response to the UI calling the
		/// Solve() method on the Scheduler.
		/// </summary>
		/// <returns>A genetic algorithm instance ready to be solve the optimization problem.</returns>
		public abstract GeneticAlgorithmBase InitializeSimpleGeneticAlgorithm();

		/// <summary>
		/// Create a fmGA genetic algorithm instance that will be used to solve the optimization
		/// problem. This method is invoked by the Scheduler in response to the UI calling the
		/// Solve() method on the Scheduler.
		/// </summary>
		/// <returns>A genetic algorithm instance ready to be solve the optimization problem.</returns>
		public abstract GeneticAlgorithmBase InitializeFastMessyGeneticAlgorithm();

		/// <summary>
		/// Schedule problem types need to be able to write additional meta data to the results file.
		/// This method is called on schedule problems of all types from SchedulerProblemDefinitionBase
		/// just after writing the time step count for a scheduler solution to the file.
		/// </summary>
		/// <param name="binaryWriter">Binary writer used for writing the result file.</param>
		protected abstract void WriteProblemTypeSpecificSolutionHeaderInformation(BinaryWriter binaryWriter);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="schedule">The definition of the overall pumping schedule.</param>
		/// <param name="pressureEngine">The pressure engine that will be used by the fitness
		/// evaluation function to predict the pump stations' operating states.</param>
		/// <param name="representativeScenarioPumpResults">A prepopulated scheduler pump results for seeding the results of the optimization
		/// problem. This parameter is allowed to be null.</param>
		/// <param name="optimizationFeedBack">An object to be used to updated the user with updated progress information for the optimization
		/// problem. This class pushes updated progress information to the IOptimizationFeedBack
		/// instance as an optimization progresses.</param>
		/// <param name="messyOptimizationFeedBack">An object to be used to updated the user with updated progress information for the optimization
		/// problem. This class pushes updated progress information to the IMessyOptimizationFeedBack
		/// instance as an optimization progresses after the seed process has concluded.</param>
		/// <param name="fitnessEvaluationFeedBack">An object to be used to update the user with progress information for the optimization
		/// problem that doesn't involve using simple convergence criteria. This object receives
		/// updates in the form of 1 tick per chromosom per generation.</param>
		/// <param name="schedulerRunFeedBack">An object to be used to receive information about the best performing scheduling
		/// scenario discovered during the optimization run.</param>
		/// <param name="schedulerUIResponsiveness">An object capable of processing Windows and Console graphics messages.</param>
		/// <param name="penaltyFactors">A factor list of the violation penalties.</param>
		/// <param name="resultsFileName">The name of the results file to save the results to.</param>
		public SchedulerProblemDefinitionBase(
			ScheduleDefinition schedule,
			IPressureEngine pressureEngine,
			Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> representativeScenarioPumpResults,
			IOptimizationFeedBack optimizationFeedBack,
			IMessyOptimizationFeedBack messyOptimizationFeedBack,
			IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
			ISchedulerRunFeedBack schedulerRunFeedBack,
			ISchedulerUIResponsiveness schedulerUIResponsiveness,
			PenaltyFactors penaltyFactors,
			string resultsFileName)
		{
			m_schedule = schedule;
			m_pressureEngineInterfaceBroker = new PressureEngineInterfaceBroker(pressureEngine);
			m_representativeScenarioPumpResults = representativeScenarioPumpResults;
			m_optimizationFeedBack = optimizationFeedBack;
			m_messyOptimizationFeedBack = messyOptimizationFeedBack;
			m_fitnessEvaluationFeedBack = fitnessEvaluationFeedBack;
			m_schedulerRunFeedBack = schedulerRunFeedBack;
			m_schedulerUIResponsiveness = schedulerUIResponsiveness;
			m_penaltyFactors = penaltyFactors;
			m_resultsFileName = resultsFileName;
		}

		#region Fitness Function (Normally called by the GeneticAlgorithmBase and not by an external caller)
		/// <summary>
		/// This method evaluates the fitness of the members of a population. Normally, it is
		/// called by the genetic algorithm and not by an external caller. This method is called
		/// by the genetic algorithm during the evolution process.
		/// </summary>
		/// <param name="population">Population to be evaluated.</param>
		public virtual void EvaluatePopulation(Population population)
		{
			// Initialize current working hash table.
			m_solutionViolationMap =
				new Dictionary<string, double>(population.Chromosomes.Count);

			// Continue counting from the GA's current trial.
			int trial = m_geneticAlgorithm.CurrentTrial;

			// Evaluation is sequential because all chromosomes share one hydraulic engine and one
			// set of decision, constraint and objective records.
			for (int i = 0; i < population.Chromosomes.Count; i++)
			{
				EvaluateChromosome(population.Chromosomes[i], null, 0);

				//Report trial count back to the UI.
					if (m_fitnessEvaluationFeedBack != null)
				{
					// The trial count only advances when feedback is attached; otherwise
					// CurrentTrial is only read here and never changed.
					trial++;
					m_fitnessEvaluationFeedBack.OnTrialChanged(trial);
				}
			}
		}
		#endregion

		/// <summary>
		/// This method evaluates the fitness of an individual for a pre-populated scenario.
		/// Normally, it is called by the genetic algorithm and not by an external caller.
		/// This method is called by the genetic algorithm prior to the evolution process.
		/// </summary>
		/// <param name="chromosome">The individual whose fitness we want to evaluate.</param>
		public virtual void GenerateSeed(Chromosome chromosome)
		{
			// Seeding only happens when representative results were supplied. Otherwise the
			// chromosome keeps the values the GA gave it.
			if (m_representativeScenarioPumpResults != null)
			{
				SetConventionalPumpDecisionGeneValues(chromosome);
				SetParameterizedPumpDecisionGeneValues(chromosome);
			}
		}

		#region IOptimizationFeedBack Implementation
		/// <summary>
		/// This method is called by the GeneticAlgorithmBase instance we've been handed
		/// to notify us that optimization has started. We forward it to the UI.
		/// </summary>
		/// <param name="stoppingCriteriaBase">The stopping criteria being used.</param>
		public virtual void OnOptimizationStarted(StoppingCriteriaBase stoppingCriteriaBase)
		{
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnOptimizationStarted(stoppingCriteriaBase);
			}
		}

		/// <summary>
		/// This method is called by the GeneticAlgorithmBase instance we've been handed
		/// to notify us that optimization has stopped. We save the results file.
		/// </summary>
		/// <param name="optimizationCompletedReason" >The reason the optimization completed.</param>
		public virtual void OnOptimizationStopped(OptimizationCompletedReason optimizationCompletedReason)
		{
			// The results file is written before listeners hear that the run stopped and before
			// the engine is closed, because writing it re-evaluates the top solutions through the
			// hydraulic engine.
			try
			{
				SaveResultsFile(false);
			}
			finally
			{
				if (m_optimizationFeedBack != null)
				{
					m_optimizationFeedBack.OnOptimizationStopped(optimizationCompletedReason);
				}

				m_pressureEngineInterfaceBroker.PressureEngineHydraulics.CloseHydraulicEngine();
			}
		}

		/// <summary>
		/// This method is called by the GeneticAlgorithmBase instance we've been handed
		/// to notify us that optimization is beginning the process of ceasing.
		/// </summary>
		public virtual void OnOptimizationStopping()
		{
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnOptimizationStopping();
			}
		}

		/// <summary>
		/// This method is called by the GeneticAlgorithmBase instance we've been handed
		/// to notify us that the generation number has changed and pass on the new value.
		/// </summary>
		/// <param name="generationNumber">The new generation number.</param>
		public virtual void OnGenerationChanged(int generationNumber)
		{
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnGenerationChanged(generationNumber);
			}
		}

		/// <summary>
		/// This method is called by the GeneticAlgorithmBase instance we've been handed
		/// to notify us that the current generation's best fitness has changed and to give
		/// us the current generation's best solution.
		/// </summary>
		/// <param name="bestGenerationFitness">The fitness value.</param>
		/// <param name="bestGenerationSolution">The chromosome that is the solution that
		/// scored the associated best fitness for the generation.</param>
		public virtual void OnBestGenerationFitnessChanged(double bestGenerationFitness,
			Chromosome bestGenerationSolution)
		{
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnBestGenerationFitnessChanged(
				                                                      bestGenerationFitness, bestGenerationSolution);
			}
		}

		/// <summary>
		/// This method is called by the GeneticAlgorithmBase instance we've been handed
		/// to notify us that the fitness value for the best solution seen so far during
		/// the evolution process has changed. In addition to notify us that the value has
		/// changed it issues the actual solution that caused the improvement and information
		/// about where the improvement occurred in the evolution process.
		/// </summary>
		/// <param name="bestEvolutionFitness">The fitness value.</param>
		/// <param name="bestEvolutionSolution">The chromosome that is the solution that
		/// scored the associated best fitness for this evolution.</param>
		/// <param name="lastImprovementGeneration">The generation number of the optimization run that produced the better
		/// evolution fitness.</param>
		/// <param name="lastImprovement">The maximimum generation-over-generation percentage improvement over the
		/// last improvement generation number specified.</param>
		public virtual void OnBestEvolutionFitnessChanged(double bestEvolutionFitness,
			Chromosome bestEvolutionSolution, int lastImprovementGeneration, double lastImprovement)
		{
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnBestEvolutionFitnessChanged(
				                                                     bestEvolutionFitness, bestEvolutionSolution, lastImprovementGeneration, lastImprovement);
			}

			if (m_schedulerRunFeedBack != null)
			{
				string geneValueKey = bestEvolutionSolution.GetGeneValueKey();
				// The best solution may come from an earlier generation, whose map has already
				// been discarded. In that case no best-solution update is sent.
				if (m_solutionViolationMap.ContainsKey(geneValueKey))
				{
					m_schedulerRunFeedBack.OnBestSolutionChanged(m_solutionViolationMap[geneValueKey]);
				}
			}
		}
		#endregion

		#region Problem Startup / Shutdown
		/// <summary>
		/// This method is called by the scheduler to kick off the optimization
		/// run.
		/// </summary>
		public void StartOptimization()
		{
			// The engine is opened before the null check, so a missing GA instance throws with the
			// engine already open.
			PreparePressureEngineForRun();

			if (m_geneticAlgorithm == null)
			{
				throw new Exception("Attempt to call StartOptimization() before initializing a GeneticAlgorithm instance. " +
					"Call InitializeSimpleGeneticAlgorithm() or InitializeFastMessyGeneticAlgorithm()" +
					" on the concrete problem definition class first.");
			}
			
			// Resetting with false happens before the decisions are registered with the grouper,
			// so the genes built below describe the current decision set.
			m_geneticAlgorithm.Reset(false);
			
			// [PTv Defect #230
			// Treat same fitness as functionally equivalent chromosomes in the
			// optimization.
			m_geneticAlgorithm.TreatSameFitnessAsFunctionallyEquivalent = true;
			// PTv Defect #230]

			DecisionGrouper decisionGrouper = new DecisionGrouper(m_geneticAlgorithm);

			// Decisions are initialized in three ordered steps: every decision registers its genes
			// with the grouper, the grouper finalizes once, and then each decision receives the
			// finalized layout. Start must come after all three.
			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].InitializeDecisions(decisionGrouper);
			}

			decisionGrouper.FinalizeDecisions();

			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].AfterDecisionsFinalized(decisionGrouper);
			}

			m_geneticAlgorithm.Start();
		}

		/// <summary>
		/// Stop the optimizations.
		/// </summary>
		public void StopOptimization()
		{
			m_geneticAlgorithm.Stop();
		}

		/// <summary>
		/// Resume the optimizations.
		/// </summary>
		public void ResumeOptimization()
		{
			// The engine was closed when the previous run stopped, so it has to be reopened before
			// resuming.
			PreparePressureEngineForRun();
			m_geneticAlgorithm.Resume();
		}

		/// <summary>
		/// Reset the optimizations.
		/// </summary>
		public void ResetOptimization()
		{
			m_geneticAlgorithm.Reset(false);
		}

		/// <summary>
		/// Can we resume the optimization or genetic algorithm?
		/// </summary>
		public bool CanResume
		{
			get
			{
				// This throws if no GA has been initialized yet.
				return m_geneticAlgorithm.HasRun;
			}
		}

		/// <summary>
		/// Informs the problem definition to perform a manual evaluation of the manual
		/// settings.
		/// </summary>
		public void ManualEvaluation()
		{
			throw new NotImplementedException("Manual evaluation is not currently supported.");
		}
		#endregion

		#region Schedule Problem Definition Declaration Methods
		/// <summary>
		/// This method is called by the scheduler to add a fixed speed pump
		/// to the scheduler problem definition.
		/// </summary>
		/// <param name="useParameterizedDecision"></param>
		/// <param name="pumpID">Pump decision ID.</param>
		/// <param name="lagPumpCount">Number of associated lag pumps (currently this
		/// parameter isn't used).</param>
		/// <param name="pumpLabel">Pump label.</param>
		/// <param name="startTime">Pump decision start time.</param>
		/// <param name="duration">Pump decision run duration.</param>
		public void AddFixedSpeedPumpDecision(bool useParameterizedDecision, int pumpID, int lagPumpCount, string pumpLabel,  int startTime, int duration)
		{
			if (useParameterizedDecision)
			{
				// Parameterized decisions need a start limit at creation time, so any matching
				// pump constraint should be added before this decision.
				int maximumPumpStarts = GetMaximumPumpStarts(pumpID);
				Decisions.Add(new ParameterizedFixedSpeedPumpDecision(
					maximumPumpStarts,
					Schedule, pumpID, lagPumpCount,
					pumpLabel, startTime, duration,
					PressureEngineInterfaces.PressureEngineLinks,
					GeneticAlgorithm));
			}
			else 
			{
				Decisions.Add(new FixedSpeedPumpDecision(
					Schedule, pumpID, lagPumpCount,
					pumpLabel, startTime, duration,
					PressureEngineInterfaces.PressureEngineLinks,
					GeneticAlgorithm));
			}
		}
		
		/// <summary>
		/// This method is called by the scheduler to add a fixed speed pump
		/// to the scheduler problem definition.
		/// </summary>
		/// <param name="pumpID">Pump decision ID.</param>
		/// <param name="pumpLabel">Pump label.</param>
		/// <param name="startTime">Pump decision start time.</param>
		/// <param name="duration">Pump decision run duration.</param>
		public void AddFixedSpeedPumpDecision(bool useParameterizedDecision, int pumpID, string pumpLabel,  int startTime, int duration)
		{
			if (useParameterizedDecision)
			{
				int maximumPumpStarts = GetMaximumPumpStarts(pumpID);
				Decisions.Add(new ParameterizedFixedSpeedPumpDecision(
					maximumPumpStarts,
					Schedule, pumpID, pumpLabel, startTime, duration,
					PressureEngineInterfaces.PressureEngineLinks,
					GeneticAlgorithm));
			}
			else 
			{
				Decisions.Add(new FixedSpeedPumpDecision(
					Schedule, pumpID, pumpLabel, startTime, duration,
					PressureEngineInterfaces.PressureEngineLinks,
					GeneticAlgorithm));
			}
		}

		/// <summary>
		/// This method is called by the scheduler to add a variable speed pump
		/// to the scheduler problem definition.
		/// </summary>
		/// <param name="pumpID">Pump decision ID.</param>
		/// <param name="lagPumpCount">Number of associated lag pumps (currently this
		/// parameter isn't used).</param>
		/// <param name="pumpLabel">Pump label.</param>
		/// <param name="startTime">Pump decision start time.</param>
		/// <param name="duration">Pump decision run duration.</param>
		/// <param name="speedSettings">Speed value range settings.</param>
		public void AddVariableSpeedPumpDecision(int pumpID, int lagPumpCount,
			string pumpLabel, int startTime, int duration,
			SpeedSettings speedSettings)
		{
			Decisions.Add(new VariableSpeedPumpDecision(
				Schedule, pumpID, lagPumpCount,
				pumpLabel, startTime, duration,
				PressureEngineInterfaces.PressureEngineLinks, GeneticAlgorithm,
				speedSettings));
		}

		/// <summary>
		/// This method is called by the scheduler to add a variable speed pump
		/// to the scheduler problem definition.
		/// </summary>
		/// <param name="pumpID">Pump decision ID.</param>
		/// <param name="pumpLabel">Pump label.</param>
		/// <param name="startTime">Pump decision start time.</param>
		/// <param name="duration">Pump decision run duration.</param>
		/// <param name="speedSettings">Speed value range settings.</param>
		public void AddVariableSpeedPumpDecision(int pumpID, string pumpLabel,
			int startTime, int duration,
			SpeedSettings speedSettings)
		{
			Decisions.Add(new VariableSpeedPumpDecision(
				Schedule, pumpID,
				pumpLabel, startTime, duration,
				PressureEngineInterfaces.PressureEngineLinks, GeneticAlgorithm,
				speedSettings));
		}

		/// <summary>
		/// This method is called by the scheduler to add a fixed speed
		/// pump group. A fixed speed pump group is defined as one that
		/// has a header pump definition that must be used along with
		/// one or more other standard pumps (this could be nothing) and
		/// all of the pumps combined can only operate under a range of
		/// speed values that is universal among all of the pumps defined
		/// in the pump group.
		/// </summary>
		/// <param name="pumpStationID">Station pump object's ID.</param>
		/// <param name="decisionLabel">Decision descriptive label.</param>
		/// <param name="standardPumpIDs">List of standard pump IDs.</param>
		/// <param name="hasPumpBattery">Pump group has an associated pump battery.</param>
		/// <param name="pumpBatteryID">Pump battery ID (not used if variable 'hasPumpBattery' is false).</param>
		/// <param name="lagPumpCount">Number of lag pumps (currently unused).</param>
		/// <param name="startTime">Start time of the first pump of the group.</param>
		/// <param name="duration">Number of hydaulic time steps that the pump group remains in operation.</param>
		public void AddFixedSpeedPumpGroupDecision(
			int pumpStationID, int pumpDefinitionID, string decisionLabel, HmIDCollection standardPumpIDs,
			bool hasPumpBattery, int pumpBatteryID, int lagPumpCount,
			int startTime, int duration)
		{
			// The first standard pump becomes the group's lead ID. Without standard pumps, the
			// battery ID takes its place.
			if (standardPumpIDs.Count > 0)
			{
				Decisions.Add(new FixedSpeedPumpGroupDecision(Schedule, pumpStationID, pumpDefinitionID,
				                                              standardPumpIDs[0], standardPumpIDs,
				                                              hasPumpBattery, pumpBatteryID,
				                                              lagPumpCount, decisionLabel, startTime, duration,
				                                              PressureEngineInterfaces.PressureEngineLinks,
				                                              GeneticAlgorithm));
			}
			else if (hasPumpBattery)
			{
				Decisions.Add(new FixedSpeedPumpGroupDecision(Schedule, pumpStationID, pumpDefinitionID,
				                                              pumpBatteryID, standardPumpIDs,
				                                              hasPumpBattery, pumpBatteryID,
				                                              lagPumpCount, decisionLabel, startTime, duration,
				                                              PressureEngineInterfaces.PressureEngineLinks,
				                                              GeneticAlgorithm));
			}
			else
			{
				throw new Exception("No pumps for fixed speed pump group in " +
					"SchedulerProblemDefinitionBase::AddFixedSpeedPumpGroupDecision().");
			}
		}

		/// <summary>
		/// This method is called by the scheduler to add a variable speed
		/// pump group. A variable speed pump group is defined as one that
		/// has a header pump definition that must be used along with
		/// one or more other standard pumps (this could be nothing) and
		/// all of the pumps combined can only operate under a range of
		/// speed values that is different among all of the pumps defined
		/// in the pump group. Note this means that only the header pump
		/// can be operated under variable speeds.
		/// </summary>
		/// <param name="pumpStationID">Station pump object's ID.</param>
		/// <param name="decisionLabel">Decision descriptive label.</param>
		/// <param name="standardPumpIDs">List of standard pump IDs.</param>
		/// <param name="hasPumpBattery">Pump group has an associated pump battery.</param>
		/// <param name="pumpBatteryID">Pump battery ID (not used if variable 'hasPumpBattery' is false).</param>
		/// <param name="lagPumpCount">Number of lag pumps (currently unused).</param>
		/// <param name="startTime">Start time of the first pump of the group.</param>
		/// <param name="duration">Number of hydaulic time steps that the pump group remains in operation.</param>
		/// <param name="speedSettings">Speed limit settings for the fast message genetic algorithm.</param>
		public void AddVariableSpeedPumpGroupDecision(
			int pumpStationID, int pumpDefinitionID, string decisionLabel, HmIDCollection standardPumpIDs,
			bool hasPumpBattery, int pumpBatteryID, int lagPumpCount,
			int startTime, int duration, SpeedSettings speedSettings)
		{
			if (standardPumpIDs.Count > 0)
			{
				Decisions.Add(new VariableSpeedPumpGroupDecision(Schedule, pumpStationID, pumpDefinitionID,
				                                                 standardPumpIDs[0], standardPumpIDs, 
				                                                 hasPumpBattery, pumpBatteryID, 
				                                                 lagPumpCount, decisionLabel, startTime, duration,
				                                                 PressureEngineInterfaces.PressureEngineLinks,
				                                                 GeneticAlgorithm, speedSettings));
			}
			else if (hasPumpBattery)
			{
				Decisions.Add(new VariableSpeedPumpGroupDecision(Schedule, pumpStationID, pumpDefinitionID,
				                                                 pumpBatteryID, standardPumpIDs, 
				                                                 hasPumpBattery, pumpBatteryID, 
				                                                 lagPumpCount, decisionLabel, startTime, duration,
				                                                 PressureEngineInterfaces.PressureEngineLinks,
				                                                 GeneticAlgorithm, speedSettings));
			}
			else
			{
				// The message names the fixed speed method, but it is thrown from the variable
				// speed group path.
				throw new Exception("No pumps for fixed speed pump group in " +
					"SchedulerProblemDefinitionBase::AddFixedSpeedPumpGroupDecision().");
			}
		}

		/// <summary>
		/// Stores the manual settings for a pump decision of the given type.
		/// </summary>
		public void SetManualChoicesForPumpDecision(
			int decisionID, List<double> settings, Type type)
		{
			int i = 0;
			while (i < Decisions.Count)
			{
				// The decision must match on both its exact runtime type and its ID. A subclass of
				// the requested type does not match.
				if (Decisions[i].GetType() == type &&
				    Decisions[i].DecisionID == decisionID)
				{
					break;
				}

				i++;
			}
			// Did we find the decision ID?
			if (i == Decisions.Count)
			{
				throw new Exception("Invalid decisionID specified in " +
				                    "SetManualChoicesForPumpDecision.");
			}

			// Align the number of settings we've been handed with our operation
			// time settings.
			ScheduleDefinition localSchedule = Schedule;
			// Time steps include both ends of the schedule. For example, a duration of 86400 with
			// an interval of 3600 gives 24 + 1 = 25 settings.
			int hydraulicTimeStepCount = localSchedule.ScheduleDuration / localSchedule.ScheduleInterval + 1;
			if (settings.Count != hydraulicTimeStepCount)
			{
				throw new Exception("Incorrect number of settings specified in " +
				                    "SetManualChoicesForPumpDecision.");
			}

			// Map from a decision ID to a list of pump operation time settings
			// that embodies a manual solution to a scheduling run.
			if (type == typeof(FixedSpeedPumpDecision))
			{
				if (m_fixedSpeedManualSettings == null)
				{
					m_fixedSpeedManualSettings = new Dictionary<int, List<double>>();
				}
				// The list is stored by reference, and a second call for the same ID replaces the
				// earlier settings.
				m_fixedSpeedManualSettings[decisionID] = settings;
			}
			else if (type == typeof(VariableSpeedPumpDecision))
			{
				if (m_variableSpeedManualSettings == null)
				{
					m_variableSpeedManualSettings = new Dictionary<int, List<double>>();
				}
				m_variableSpeedManualSettings[decisionID] = settings;
			}
			else
			{
				throw new Exception("Unknown pump decision type in " +
				                    "SetManualChoicesForPumpDecision.");
			}
		}
		#endregion Schedule Declaration Methods
		
		#region Schedule Problem Definition Constraint Methods
		/// <summary>
		/// Adds a pressure node constraint to the problem.
		/// </summary>
		/// <param name="elementID">The node ID to apply the constraint to.</param>
		/// <param name="elementLabel">The node's name.</param>
		/// <param name="minimumPressure">The minimum acceptable node pressure.</param>
		/// <param name="maximumPressure">The maximum acceptable node pressure.</param>
		public void AddPressureConstraint(int elementID, string elementLabel,
			double minimumPressure, double maximumPressure)
		{
			Constraints.Add(new PressureConstraint(elementID, elementLabel,
				PenaltyFactors.Pressure,
				PressureEngineInterfaces.PressureEngineNodes,
				minimumPressure, maximumPressure));
		}

		/// <summary>
		/// Adds a pipe velocity constraint to the problem.
		/// </summary>
		/// <param name="elementID">The pipe ID to apply the constraint to.</param>
		/// <param name="elementLabel">The pipe's name.</param>
		/// <param name="maximumVelocity">The maximum acceptable pipe velocity.</param>
		public void AddVelocityConstraint(int elementID, string elementLabel,
			double maximumVelocity)
		{
			Constraints.Add(new VelocityConstraint(elementID, elementLabel,
				PenaltyFactors.Velocity,
				PressureEngineInterfaces.PressureEngineLinks,
				maximumVelocity));
		}

		/// <summary>
		/// Adds a pump constraint to the problem.
		/// </summary>
		/// <param name="elementID">The pump ID to apply the constraint to.</param>
		/// <param name="elementLabel">The pump name.</param>
		/// <param name="maximumPumpStarts">The maximum number of pump starts that are
		/// reasonable during any 24 hour operating period.</param>
		/// <param name="numberOfLagPumps" >The number of lag pumps in the pump battery.</param>
		public void AddPumpConstraint(int elementID, string elementLabel,
			int maximumPumpStarts, int numberOfLagPumps)
		{
			// A pump with no lag pumps gets a single-pump start constraint; otherwise the battery
			// variant is used.
			if (numberOfLagPumps == 0)
			{
				Constraints.Add(new PumpConstraint(elementID, elementLabel,
				                                   PenaltyFactors.PumpStarts,
				                                   PressureEngineInterfaces.PressureEngineLinks,
				                                   maximumPumpStarts));
			}
			else
			{
				Constraints.Add(new PumpBatteryConstraint(elementID, elementLabel,
				                                          PenaltyFactors.PumpStarts,
				                                          PressureEngineInterfaces.PressureEngineLinks,
				                                          maximumPumpStarts,
				                                          numberOfLagPumps));
			}
		}

		/// <summary>
		/// Adds a tank level constraint to the problem.
		/// </summary>
		/// <param name="elementID">The tank ID to apply the constraint to.</param>
		/// <param name="elementLabel">The tank's name.</param>
		/// <param name="minimumFinalLevel">The lowest acceptable tank level at the end of the
		/// user defined schedule.</param>
		/// <param name="minimumLevel">The lowest acceptable tank level during the
		/// pumping schedule.</param>
		/// <param name="maximumLevel">The highest acceptable tank level during the
		/// pumping schedule.</param>
		public void AddTankConstraint(int elementID, string elementLabel,
			double minimumFinalLevel,
			double minimumLevel, double maximumLevel)
		{
			// Each tank gets two constraints: one for its final level and one for its range during
			// the run. The header counts only the final-level ones.
			Constraints.Add(new TankFinalLevelConstraint(elementID, elementLabel,
				PenaltyFactors.TankFinalLevel,
				PressureEngineInterfaces.PressureEngineNodes,
				minimumFinalLevel));

			Constraints.Add(new TankConstraint(elementID, elementLabel,
				PenaltyFactors.TankLevel,
				PressureEngineInterfaces.PressureEngineNodes,
				minimumLevel, maximumLevel));
		}
		#endregion Schedule Problem Definition Constraint Methods

		#region Scheduler Problem Definition Helper Methods
		/// <summary>
		/// This method returns the total number of decisions that will be sent to the
		/// genetic algorithm.
		/// </summary>
		/// <returns>The count of the number of decisions that will be sent to the genetic algorithm.</returns>
		public int GetTotalGADecisionCount()
		{
			int totalGADecisionCount = 0;
			int i = 0;
			while (i < Decisions.Count)
			{
				totalGADecisionCount += Decisions[i].GetNumberOfGADecisions();
				i++;
			}
			return totalGADecisionCount;
		}

		/// <summary>
		/// This method is used to determine whether or not our schedule contains
		/// one or more fixed speed pump decisions.
		/// </summary>
		/// <returns></returns>
		public bool GetHasSingleFixedSpeedPumpDecisions()
		{
			int i = 0;
			while (i < Decisions.Count)
			{
				if (Decisions[i].GetType() == typeof(FixedSpeedPumpDecision))
				{
					return true;
				}

				i++;
			}

			return false;
		}

		/// <summary>
		/// Clears out any and all pump decisions that the problem definition may
		/// contain.
		/// </summary>
		public void ClearLoadedDecisions()
		{
			Decisions.Clear();
			m_geneticAlgorithm.ClearDecisions();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Returns the genetic algorithm instance.
		/// </summary>
		public GeneticAlgorithmBase GeneticAlgorithm
		{
			get
			{
				return m_geneticAlgorithm;
			}
		}
		
		/// <summary>
		/// Gets optimization feedback callback interface.
		/// </summary>
		protected IOptimizationFeedBack OptimizationFeedBack
		{
			get
			{
				return m_optimizationFeedBack;
			}
		}

		/// <summary>
		/// Gets optimization feedback callback interface.
		/// </summary>
		protected IMessyOptimizationFeedBack MessyOptimizationFeedBack
		{
			get
			{
				return m_messyOptimizationFeedBack;
			}
		}

		/// <summary>
		/// Gets fitness evaluation feedback callback interface.
		/// </summary>
		protected IFitnessEvaluationFeedBack FitnessEvaluationFeedBack
		{
			get
			{
				return m_fitnessEvaluationFeedBack;
			}
		}

		/// <summary>
		/// Gets fitness evaluation feedback related to the scheduler run callback interface.
		/// </summary>
		protected ISchedulerRunFeedBack SchedulerRunFeedBack {
			get
			{
				return m_schedulerRunFeedBack;
			}
		}

		/// <summary>
		/// Gets scheduler UI responsiveness interface.
		/// </summary>
		protected ISchedulerUIResponsiveness SchedulerUIResponsiveness
		{
			get
			{
				return m_schedulerUIResponsiveness;
			}
		}

		/// <summary>
		/// Gets pressure engine interface broker for accessing all API aspects of the
		/// pressure engine.
		/// </summary>
		protected PressureEngineInterfaceBroker PressureEngineInterfaces
		{
			get
			{
				return m_pressureEngineInterfaceBroker;
			}
		}
		
		/// <summary>
		/// Gets the objective element list.
		/// </summary>
		protected ObjectiveElementList ObjectiveElements
		{
			get
			{
				if (m_objectiveElements == null)
				{
					m_objectiveElements = new ObjectiveElementList();
				}

				return m_objectiveElements;
			}
		}

		/// <summary>
		/// Gets the decisions list.
		/// </summary>
		private DecisionList Decisions
		{
			get
			{
				if (m_decisions == null)
				{
					m_decisions = new DecisionList();
				}

				return m_decisions;
			}
		}

		/// <summary>
		/// Gets the constraints list.
		/// </summary>
		private ConstraintList Constraints
		{
			get
			{
				if (m_constraints == null)
				{
					m_constraints = new ConstraintList();
				}

				return m_constraints;
			}
		}

		/// <summary>
		/// Gets our schedule.
		/// </summary>
		private ScheduleDefinition Schedule
		{
			get
			{
				return m_schedule;
			}
		}

		/// <summary>
		/// Gets the penalty factors.
		/// </summary>
		private PenaltyFactors PenaltyFactors
		{
			get
			{
				return m_penaltyFactors;
			}
		}

		/// <summary>
		/// Gets the results file name.
		/// </summary>
		private string ResultsFileName
		{
			get
			{
				return m_resultsFileName;
			}
		}

		/// <summary>
		/// Gets the solution violation hash table.
		/// </summary>
		private Dictionary<string, double> SolutionViolationMap
		{
			get
			{
				return m_solutionViolationMap;
			}
		}
		
		/// <summary>
		/// Gets the fixed speed pump manual settings.
		/// </summary>
		private Dictionary<int, List<double>> FixedSpeedManualSettings
		{
			get
			{
				if (m_fixedSpeedManualSettings == null)
				{
					m_fixedSpeedManualSettings = new Dictionary<int, List<double>>();
				}

				return m_fixedSpeedManualSettings;
			}
		}

		/// <summary>
		/// Gets the variable speed pump manual settings.
		/// </summary>
		private Dictionary<int, List<double>> VariableSpeedManualSettings
		{
			get
			{
				if (m_variableSpeedManualSettings == null)
				{
					m_variableSpeedManualSettings = new Dictionary<int, List<double>>();
				}

				return m_variableSpeedManualSettings;
			}
		}
		
		/// <summary>
		/// Gets the representative schduler scenario results structure.
		/// </summary>
		private Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> RepresentativeScenarioPumpResults
		{
			get
			{
				return m_representativeScenarioPumpResults;
			}
		}
		#endregion

		#region Automated Testing Methods

		/// <summary>
		/// This method is created specifically for running automated testing code.
		/// This method is a convenience method that can be used to initialize the
		/// decisions defined for this object without running through a normal
		/// startup of the optimization procedure.
		/// </summary>
		private void AutomatedTestingUseOnly_InitializeDecisions(DecisionGrouper decisionGrouper)
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].InitializeDecisions(decisionGrouper);
			}

			if (decisionGrouper != null)
			{
				decisionGrouper.FinalizeDecisions();
			}

			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].AfterDecisionsFinalized(decisionGrouper);
			}
		}
		#endregion Automated Testing Methods

		#region Core Fitness Evaluation Methods

		/// <summary>
		/// This method is called to evaluate the fitness of a chromosome. This method optionally
		/// accepts a binary writer object that supports writing of schdule problem information
		/// to a results file. This method accepts an indexer into the list of best solutions which
		/// is used to facilitate writing of the schedule problem result information to the results
		/// file.
		/// </summary>
		/// <param name="chromosome">The chromosome to analyze.</param>
		/// <param name="binaryWriter">A binary writer used to write the problem results to. This value is
		/// optional and may be null.</param>
		/// <param name="index">An indexer that reflects the order of the best solution accross
		/// the GA runs.</param>
		private void EvaluateChromosome(Chromosome chromosome, BinaryWriter binaryWriter,
			int index)
		{
			// Declared outside the try so the catch can use the hydraulic time reached when the
			// engine failed; a failure later in the run gives a better (lower) fitness
			// than an earlier one, so the GA can still tell failing schedules apart.
			int t = 0;
			try
			{
				int hydraulicTimeStep = 0;
				chromosome.Fitness = 0.0;
				int numberOfIterations;
				numberOfIterations = 0;

				// The reporting and hydraulics are reset for every chromosome, so each evaluation
				// starts the simulation again from time 0 with the same initial state.
				PressureEngineInterfaces.PressureEngineReport.
					SetBinaryOutputReportingOptions(
					false,
					false,
					false);

				PressureEngineInterfaces.PressureEngineHydraulics.InitializeHydraulicEngineEx(
				                                                                              true,
				                                                                              true,
				                                                                              false);

				int simulationDuration = PressureEngineInterfaces.PressureEngineTimes.SimulationDuration;

				// The if (m_schedulerUIResponsivenessback != null) will provide more immediate feedback
				// to the UI while a mess GA run is gearing up. Do not remove this logic.
				if (m_schedulerUIResponsiveness != null)
				{
					// This keeps the UI responsive before the first hydraulic step, which matters
					// while a messy GA run is still starting up.
					m_schedulerUIResponsiveness.DoUIEvents();
				}

				do
				{
					// This counts the hydraulic steps actually run, and the count is written to
					// the results file as the solution's time step count.
					numberOfIterations = numberOfIterations + 1;
					
					ApplyDecisionsForTime(t, chromosome);

					int hydraulicEngineReturnValue;
					// Error from hydraulic engine run.
					double penaltyValue = 10000.0;

					// Decisions must be applied to the model before this step runs, and the
					// objective, violation and operation records are taken after it, so each
					// record reflects the hydraulics produced by this time step's settings.
					hydraulicEngineReturnValue = PressureEngineInterfaces.PressureEngineHydraulics.RunSingleHydraulicTimeStepEx();
					
					if (hydraulicEngineReturnValue == 1)
					{
						// A hydraulic step that returns 1 adds a penalty proportional to the
						// simulation time still remaining. For example, with a duration of 86400
						// and t = 3600, this adds 82800 * 10000. Earlier failures therefore cost
						// more.
						chromosome.Fitness += (simulationDuration - t) * penaltyValue;
					}
				
					RecordObjectiveValuesHydraulicTime(t);
					RecordViolationsForHydraulicTime(t);
					RecordOperationForHydraulicTime(t);

					if (m_schedulerUIResponsiveness != null)
					{
						m_schedulerUIResponsiveness.DoUIEvents();
					}

					// The engine returns the size of the next step. Zero ends the loop, so the
					// last recorded time is the final hydraulic time. A nonzero step that never
					// reaches zero would keep the loop running.
					hydraulicTimeStep = PressureEngineInterfaces.PressureEngineHydraulics.
						GetNextHydraulicTimeStep();
					t += hydraulicTimeStep;
				} while (hydraulicTimeStep > 0);

				// Objective elements must have been recorded for every time step before this call,
				// because the tank terms depend on the pump totals computed inside
				// GetObjectiveValue.
				chromosome.Fitness += GetObjectiveValue();

				double redundantPumpStartFactor;
				// The exponent and multiplier come from the shared internal settings. With zero
				// pump starts and a positive exponent, the factor is 0 and no redundancy penalty
				// is added.
				redundantPumpStartFactor = System.Math.Pow(GetPumpStartsCount(),
				                             SchedulerInternalSettings.Instance()
				                             .RedundantPumpStartFitnessExponent);
				
				double redundantPumpPenalty;
				// The penalty scales the fitness accumulated so far (step penalties plus
				// objective). For example, 3 starts with exponent 2 and multiplier 0.01 adds 9 *
				// fitness * 0.01, or 9%. Physical violations are added afterwards and are not
				// scaled.
				redundantPumpPenalty = redundantPumpStartFactor * chromosome.Fitness;

				chromosome.Fitness += redundantPumpPenalty * SchedulerInternalSettings.Instance().
				                      RedundantPumpStartFitnessMultiplier;

				// The violation and operation penalties must be read before the finally block
				// clears their records.
				double physicalViolations =
					GetViolationPenalty() + GetOperationPenalty();

				// If the paramters are null, we're being run through the GA path
				// from fitness evaluation. We'll need to save off the chromosome
				// reference and the violation penality for the results file that
				// will eventually be generated in this problem.
				if (binaryWriter == null)
				{
					// This stores the penalty only on the GA path. OnBestEvolutionFitnessChanged
					// later looks it up by gene value key to report the best solution's violation.
					MapViolationPenalty(chromosome, physicalViolations);
				}

				// Need to do all the violation penalty adjustment factors here
				chromosome.Fitness = chromosome.Fitness + physicalViolations;

				// If the paramters are not null, we're being run through the normal
				// fitness evaluation path, not the GA invoked code path, in which we
				// are to write the problem solution/result to the results file now
				// that the solution has been fully evaluated.
				if (binaryWriter != null)
				{
					SaveResultsFileCurrentSolution(binaryWriter, index, chromosome,
						physicalViolations, numberOfIterations);
				}
			}
			catch (EngineFatalErrorException)
			{
				// A fatal engine error makes this chromosome close to the worst possible fitness.
				// Dividing by one more than the elapsed time t means, for example, a failure at
				// t = 3600 scores double.MaxValue / 3601, ranking it ahead of a failure at t = 0.
				chromosome.Fitness = double.MaxValue / (t + 1.0);
			}
			finally
			{
				// The records are cleared in finally so that partial records from a failed run
				// never leak into the next chromosome's evaluation; every Record* call in the loop
				// has a matching Clear* call here.
				ClearOperationRecords();
				ClearObjectiveValueRecords();
				ClearViolationRecords();
			}
		}

		/// <summary>
		/// This method is used to begin the process of applying the decisions that make
		/// up the problem definition to the network model.
		/// </summary>
		/// <param name="hydraulicTime">Current hydraulic time.</param>
		/// <param name="chromosome">The candidate solution.</param>
		private void ApplyDecisionsForTime(int hydraulicTime, Chromosome chromosome)
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].ApplyDecisionToModel(hydraulicTime, chromosome);
			}
		}

		/// <summary>
		/// This method is used to accumulate the starting point for solution
		/// fitness, which is the objective fitness that is a collection of the
		/// objective elements values.
		/// </summary>
		/// <returns>The fitness value ignoring considerations for physical violations.</returns>
		private double GetObjectiveValue()
		{
			double objectiveValue = 0.0;
			int i;
			double totalVolumePumped = 0.0;

			// This loop assumes the objective list is ordered with all pump elements before
			// FirstTankObjectiveIndex and all tank elements from that index onward. The casts to
			// PumpObjectiveElementBase and TankObjectiveElement depend on that ordering.
			for (i = 0; i < ObjectiveElements.FirstTankObjectiveIndex; i++)
			{
				objectiveValue += ObjectiveElements[i].GetObjectiveValue();
				totalVolumePumped += ((PumpObjectiveElementBase) ObjectiveElements[i]).
					GetTotalVolumePumped();
			}

			// This is the pumping cost per unit volume, used to value tank volume change. For
			// example, a cost of 500 over 10000 units gives 0.05. If no volume was pumped, there is
			// no cost per unit volume and the tanks' change is valued at 0.
			double averageObjectiveValuePerUnitVolume = (totalVolumePumped != 0.0) ? objectiveValue / totalVolumePumped : 0.0;
			// Each tank element must receive the average before its GetObjectiveValue is called.
			for (i = ObjectiveElements.FirstTankObjectiveIndex; i < ObjectiveElements.Count; i++)
			{
				((TankObjectiveElement) ObjectiveElements[i]).
					AverageObjectiveValuePerUnitVolume = averageObjectiveValuePerUnitVolume;
				objectiveValue += ObjectiveElements[i].GetObjectiveValue();
			}

			return objectiveValue;
		}

		/// <summary>
		/// This method is used to implement the penalty function for physical violations in the network model.
		/// This method specifically handles accumulating the total violation penalty for all the constraints
		/// in the model.
		/// </summary>
		/// <returns>The fitness value once physical violation penalties have been applied.</returns>
		private double GetViolationPenalty()
		{
			double violationPenalty = 0.0;
			for (int i = 0; i < Constraints.Count; i++)
			{
				violationPenalty += Constraints[i].GetViolationPenalty();
			}

			return violationPenalty;
		}

		/// <summary>
		/// This method is used to implement the penalty function for critial pump operation deviations (such
		/// as starting a constant speed pump that is already in operation) that are not considered to be a
		/// constraint that can be trivially adjustable as simulation conditions change.
		/// </summary>
		/// <returns>The fitness value once the scheduler operation penalties have been applied.</returns>
		private double GetOperationPenalty()
		{
			double violationPenalty = 0.0;
			for (int i = 0; i < Decisions.Count; i++)
			{
				violationPenalty += Decisions[i].GetOperationPenalty();
			}
			return violationPenalty;
		}

		/// <summary>
		/// Returns the total number of pump starts across all pump decisions in the
		/// candidate solution. This count is used to penalize the fitness of solutions
		/// with redundant pump starts.
		/// </summary>
		/// <returns>The total pump start count of the candidate solution.</returns>
		private int GetPumpStartsCount()
		{
			int pumpStartsCount = 0;
			for (int i = 0; i < Decisions.Count; i++)
			{
				PumpDecisionBase pumpDecisionBase = Decisions[i] as PumpDecisionBase;
				if (pumpDecisionBase != null)
				{
					pumpStartsCount += pumpDecisionBase.CurrentPumpStarts;
				}
			}
			return pumpStartsCount;
		}

		/// <summary>
		/// This method is used to record the objective function values as of the current
		/// hydraulic time for all known objectives that are in the problem definition.
		/// </summary>
		/// <param name="hydraulicTime">The current hydraulic time step.</param>
		private void RecordObjectiveValuesHydraulicTime(int hydraulicTime)
		{
			for (int i = 0; i < ObjectiveElements.Count; i++)
			{
				ObjectiveElements[i].RecordObjectiveValueForHydraulicTime(hydraulicTime);
			}
		}

		/// <summary>
		/// Records the physical violations of various aspects of the candidate solution's
		/// performance.
		/// </summary>
		/// <param name="hydraulicTime"></param>
		private void RecordViolationsForHydraulicTime(int hydraulicTime)
		{
			for (int i = 0; i < Constraints.Count; i++)
			{
				Constraints[i].RecordViolationForHydraulicTime(hydraulicTime);
			}
		}

		/// <summary>
		/// Records the operation of all pumps for indiviual hydraulic time steps in the
		/// simulation duration. A pump can operate as constant or variable speed and not
		/// connect to a pump station because they can be operated individually in a model.
		/// </summary>
		/// <param name="hydraulicTime">The current hydraulic time step.</param>
		private void RecordOperationForHydraulicTime(int hydraulicTime)
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].RecordOperationForHydraulicTime(hydraulicTime);
			}
		}

		/// <summary>
		/// Clears the tracking of objective values as of the last call to EvaluateChromosome().
		/// </summary>
		private void ClearObjectiveValueRecords()
		{
			for (int i = 0; i < ObjectiveElements.Count; i++)
			{
				ObjectiveElements[i].ClearObjectiveValueRecord();
			}
		}

		/// <summary>
		/// Clears the tracking of violations as of the last call to EvaluateChromosome().
		/// </summary>
		private void ClearViolationRecords()
		{
			for (int i = 0; i < Constraints.Count; i++)
			{
				Constraints[i].ClearViolationRecord();
			}
		}
		
		/// <summary>
		/// Clears the tracking of operations as of the last call to EvaluateChromosome().
		/// </summary>
		private void ClearOperationRecords()
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].ClearOperationRecord();
			}
		}
		
		/// <summary>
		/// This method is used to optionally map key chromosome solutions to an implementation
		/// specific value that is parameterized in this method.
		/// </summary>
		/// <param name="chromosome">Key chromosome solution.</param>
		/// <param name="violationPenalty">Parameters penaly associated with the chromosome.</param>
		private void MapViolationPenalty(Chromosome chromosome, double violationPenalty)
		{
			string key = chromosome.GetGeneValueKey();

			// The first penalty recorded for a given gene key is kept; later duplicates of the
			// same solution within the generation are ignored.
			if (!m_solutionViolationMap.ContainsKey(key))
			{
				m_solutionViolationMap[key] = violationPenalty;
			}
		}

		/// <summary>
		/// This method is used to kick off the preparation of a candidate solution for
		/// evaluation.
		/// </summary>
		private void PreparePressureEngineForRun()
		{
			PressureEngineInterfaces.PressureEngineHydraulics.OpenHydraulicEngine();
			PressureEngineInterfaces.PressureEngineReport.StatusReport(PressureEngineReportFlag.OFF);
			PressureEngineInterfaces.PressureEngineReport.SetReport("MESSAGES NO");

			if (m_configuredNumberOfTrials == 0)
			{
				m_configuredNumberOfTrials = PressureEngineInterfaces.PressureEngineHydraulicOptions.NumberOfTrials;
			}

			// Utility factor times our number of trials (4), at least 200.
			int scaledNumberOfTrials =
				m_configuredNumberOfTrials *
				4;

			int hydraulicEngineTrials;
			// The trial count is four times the configured value, with a floor of 200. For
			// example, 40 gives 200 and 100 gives 400. The change is written back to the engine,
			// so a resumed run multiplies the configured value kept from the first preparation.
			if (scaledNumberOfTrials <= 200)
			{
				hydraulicEngineTrials = 200;
			}
			else
			{
				hydraulicEngineTrials = scaledNumberOfTrials;
			}
			PressureEngineInterfaces.PressureEngineHydraulicOptions.NumberOfTrials = hydraulicEngineTrials;
		}
		#endregion Core Fitness Evaluation Methods

		#region Results File Persistence Methods
		/// <summary>
		/// This method is called by the scheduler when it wants us to save our results file.
		/// </summary>
		/// <param name="manualEvaluation">Signals whether or not we're supposed to do a manual evaluation
		/// of the problem based on the manual settings (true) or do an evaluation of the
		/// best solutions of the GA run (false).</param>
		private void SaveResultsFile(bool manualEvaluation)
		{
			// If the target directory does not exist, the method returns silently and no results
			// file is written.
			if (!Directory.Exists(Path.GetDirectoryName(m_resultsFileName)))
			{
				return;
			}

			BinaryWriter binaryWriter = null;

			try
			{
				// The file is first built in a temporary location and copied over the target only
				// after it was written completely, so a failure partway through never leaves a
				// truncated results file.
				string tempFileName = Path.GetTempFileName();

				binaryWriter = new BinaryWriter(new FileStream(tempFileName,
				                                               FileMode.OpenOrCreate));
				SaveResultsFileHeader(binaryWriter, manualEvaluation);

				// Only evaluate pumps that are being scheduled in the GA run. This
				// doesn't cover analysis of the pre-populated scenarios.
				if (!manualEvaluation)
				{
					SaveResultsFileSolutions(binaryWriter);
				}
				else
				{
					SaveManualResultFileSolution(binaryWriter);
				}

				SaveResultsFileFooter(binaryWriter);

				// The writer must be closed before the copy so all buffered bytes reach the
				// temporary file. Setting it to null stops finally from closing it a second time.
				binaryWriter.Close();
				binaryWriter = null;

				File.Copy(tempFileName, m_resultsFileName, true);
				File.Delete(tempFileName);
			}
			finally
			{
				if (binaryWriter != null)
				{
					binaryWriter.Close();
				}
			}
		}

		/// <summary>
		/// This method is used to write the schedule problem header information to
		/// the passed in binary writer.
		/// </summary>
		/// <param name="binaryWriter">The binary writer being used to save the results file.</param>
		/// <param name="manualEvaluation">Signals whether or not we're supposed to do a manual evaluation
		/// of the problem based on the manual settings (true) or do an evaluation of the
		/// best solutions of the GA run (false).</param>
		private void SaveResultsFileHeader(BinaryWriter binaryWriter, bool manualEvaluation)
		{
			// Readers check that the magic number appears at both the start and the end of the
			// file, and use the version number to know the layout. The header counts must match
			// the per-solution blocks that follow.
			binaryWriter.Write(MAGIC_NUMBER);
			binaryWriter.Write(FILE_VERSION);

			if (!manualEvaluation)
			{
				// The solution count must equal the number of solution blocks written: the top
				// solutions for a GA run, or exactly 1 for a manual evaluation.
				binaryWriter.Write(GeneticAlgorithm.TopSolutions.Chromosomes.Count);
			}
			else
			{
				binaryWriter.Write(1);
			}

			// Only one fixed-speed kind is expected per problem. The count falls back to the
			// parameterized type in the same way the solution writer does.
			int fixedSpeedPumpDecisionCount = Decisions.CountForType(typeof(FixedSpeedPumpDecision));
			if (fixedSpeedPumpDecisionCount == 0)
			{
				fixedSpeedPumpDecisionCount = Decisions.CountForType(typeof(ParameterizedFixedSpeedPumpDecision));
			}
				
			binaryWriter.Write(fixedSpeedPumpDecisionCount);
			binaryWriter.Write(Decisions.CountForType(typeof(VariableSpeedPumpDecision)));

			ScheduleDefinition localSchedule = Schedule;
			binaryWriter.Write(localSchedule.ScheduleDuration / localSchedule.ScheduleInterval + 1);

			binaryWriter.Write(Constraints.CountForType(typeof(PressureConstraint)));
			binaryWriter.Write(Constraints.CountForType(typeof(VelocityConstraint)));
			// Pump and battery constraints are counted together here.
			binaryWriter.Write(Constraints.CountForType(typeof(PumpBatteryConstraint)) +
				Constraints.CountForType(typeof(PumpConstraint)));

			binaryWriter.Write(Constraints.CountForType(typeof(TankFinalLevelConstraint)));

			binaryWriter.Write(ObjectiveElements.CountForType(typeof(PumpObjectiveElement)));
			binaryWriter.Write(ObjectiveElements.CountForType(typeof(PumpBatteryObjectiveElement)));
			binaryWriter.Write(ObjectiveElements.CountForType(typeof(TankObjectiveElement)));
			
			binaryWriter.Write(Decisions.CountForType(typeof(FixedSpeedPumpGroupDecision)));
			binaryWriter.Write(Decisions.CountForType(typeof(VariableSpeedPumpGroupDecision)));
		}

		/// <summary>
		/// This method is used to write all of the schedule problem's solutions
		/// to the passed in binary writer.
		/// </summary>
		/// <param name="binaryWriter">The binary writer being used to save the results file.</param>
		private void SaveResultsFileSolutions(BinaryWriter binaryWriter)
		{
			Population topSolutions = GeneticAlgorithm.TopSolutions;
			for (int i = 0; i < topSolutions.Chromosomes.Count; i++)
			{
				// Each top solution is evaluated again with a writer, which recomputes its fitness
				// and writes its block with index i.
				EvaluateChromosome(topSolutions.Chromosomes[i], binaryWriter, i);
			}
		}
		
		private void SaveManualResultFileSolution(BinaryWriter binaryWriter)
		{
			Chromosome manualChromosome = GetManualSettingsChromosome();
			EvaluateChromosome(manualChromosome, binaryWriter, 0);
			if (m_schedulerRunFeedBack != null)
			{
				m_schedulerRunFeedBack.OnManualSolutionEvaluated(manualChromosome.Fitness);
			}
		}
		
		/// <summary>
		/// This method is used to write a specific type of decision's data to the results binary writer.
		/// </summary>
		/// <param name="binaryWriter">Binary writer being used to save the results file.</param>
		/// <param name="chromosome">Chromosome that serves as the best solution for which to save
		/// the decisions for in the results file.</param>
		/// <param name="type">Type of decision to save.</param>
		private void SaveResultsFileDecisions(BinaryWriter binaryWriter, Chromosome chromosome,
			Type type)
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				Decisions[i].Save(binaryWriter, chromosome, type);
			}
		}

		/// <summary>
		/// This method is used to write a specific type of constraint's data to the results binary writer.
		/// </summary>
		/// <param name="binaryWriter">Binary writer being used to save the results file.</param>
		/// <param name="type">Type of constraint to save.</param>
		private void SaveResultsFileConstraints(BinaryWriter binaryWriter, Type type)
		{
			for (int i = 0; i < Constraints.Count; i++)
			{
				Constraints[i].Save(binaryWriter, type);
			}
		}
		
		/// <summary>
		/// This method is used to write a specific type of objective elements data to the results binary writer.
		/// </summary>
		/// <param name="binaryWriter">Binary writer being used to save the results file.</param>
		/// <param name="type">Type of objective element to save.</param>
		private void SaveResultsFileObjectiveElements(BinaryWriter binaryWriter, Type type)
		{
			for (int i = 0; i < ObjectiveElements.Count; i++)
			{
				ObjectiveElements[i].Save(binaryWriter, type);
			}
		}

		/// <summary>
		/// This method writes the current solution in the genetic algorithm's vetted list of solutions
		/// to the results file.
		/// </summary>
		/// <param name="binaryWriter">Binary writer used to write the results binary results file.</param>
		/// <param name="index">Index of the current solution.</param>
		/// <param name="chromosome">Current solution.</param>
		/// <param name="totalViolation">Total violation of the current best solution.</param>
		/// <param name="timeStepCount">Total hydraulic time steps run in the candidate scheduling solution's
		/// evaluation.</param>
		private void SaveResultsFileCurrentSolution(BinaryWriter binaryWriter, int index,
			Chromosome chromosome, double totalViolation, int timeStepCount)
		{
			// The order of these fields is part of the file layout: index, fitness, violation,
			// problem-specific header, step count, then decisions, constraints and objectives in
			// fixed type order. Any change must be matched in the reader and in FILE_VERSION.
			binaryWriter.Write(index);
			binaryWriter.Write(chromosome.Fitness);

			binaryWriter.Write(totalViolation);

			WriteProblemTypeSpecificSolutionHeaderInformation(binaryWriter);

			binaryWriter.Write(timeStepCount);

			// The same fixed-speed fallback as in the header keeps the solution blocks consistent
			// with the header count.
			if (Decisions.CountForType(typeof(FixedSpeedPumpDecision)) > 0)
			{
				SaveResultsFileDecisions(binaryWriter, chromosome, typeof(FixedSpeedPumpDecision));
			}
			else
			{
				SaveResultsFileDecisions(binaryWriter, chromosome, typeof(ParameterizedFixedSpeedPumpDecision));
			}

			SaveResultsFileDecisions(binaryWriter, chromosome, typeof(VariableSpeedPumpDecision));
			SaveResultsFileDecisions(binaryWriter, chromosome, typeof(FixedSpeedPumpGroupDecision));
			SaveResultsFileDecisions(binaryWriter, chromosome, typeof(VariableSpeedPumpGroupDecision));

			SaveResultsFileConstraints(binaryWriter, typeof(PressureConstraint));
			SaveResultsFileConstraints(binaryWriter, typeof(VelocityConstraint));
			SaveResultsFileConstraints(binaryWriter, typeof(PumpConstraint));

			SaveResultsFileConstraints(binaryWriter, typeof(TankFinalLevelConstraint));
			SaveResultsFileConstraints(binaryWriter, typeof(TankConstraint));

			SaveResultsFileObjectiveElements(binaryWriter, typeof(PumpObjectiveElement));
			SaveResultsFileObjectiveElements(binaryWriter, typeof(PumpBatteryObjectiveElement));
			SaveResultsFileObjectiveElements(binaryWriter, typeof(TankObjectiveElement));
		}
		
		/// <summary>
		/// This method is used to write the end of the file to signal that all of the solutions
		/// of interest have been written to the results file.
		/// </summary>
		/// <param name="binaryWriter">Binary writer being used to save the results file.</param>
		private void SaveResultsFileFooter(BinaryWriter binaryWriter)
		{
			binaryWriter.Write(MAGIC_NUMBER);
		}
		#endregion Results File Persistence Methods

		#region Manual Evaluation and Pre-populated Scenario Methods
		/// <summary>
		/// Gets a chromosome solution created based on the manually entered scheduler parameters.
		/// </summary>
		/// <returns>In-memory chromosome corresponding to the user's manual schedule definition.</returns>
		private Chromosome GetManualSettingsChromosome()
		{
			int i = 0;
			List<double> settingsList = new List<double>();
			while (i < Decisions.Count)
			{
				// The manual genes are concatenated in decision order, so the chromosome layout
				// follows the order of Decisions. Every decision needs manual settings, or this
				// throws.
				int decisionID = Decisions[i].DecisionID;
				if (FixedSpeedManualSettings.ContainsKey(decisionID))
				{
					List<double> fixedSpeedSettings =
						FixedSpeedManualSettings[decisionID];
					for (int j = 0; j < fixedSpeedSettings.Count; j++)
					{
						settingsList.Add(fixedSpeedSettings[j]);
					}
				}
				else if (VariableSpeedManualSettings.ContainsKey(decisionID))
				{
					List<double> variableSpeedSettings =
						VariableSpeedManualSettings[decisionID];
					for (int j = 0; j < variableSpeedSettings.Count; j++)
					{
						settingsList.Add(variableSpeedSettings[j]);
					}
				}
				else
				{
					throw new Exception("Did not find manual settings for decision " +
						"ID: " + decisionID.ToString(CultureInfo.InvariantCulture));
				}

				i = i + 1;
			}

			return SettingsListToChromosome(settingsList);
		}

		/// <summary>
		/// Translates a schedule settings list into a decoded chromosome.
		/// </summary>
		/// <param name="settings">Schedule settings list.</param>
		/// <returns>In-memory chromosome embodying the schedule settings list.</returns>
		private Chromosome SettingsListToChromosome(List<double> settings)
		{
			// Each setting becomes a single-value gene, so the settings are used as given rather
			// than chosen from a range.
			Chromosome chromosome = new Chromosome(null, m_geneticAlgorithm.Generator);
			for (int i = 0; i < settings.Count; i++)
			{
				double[] value = new double[1];
				value[0] = settings[i];
				chromosome.AddGene(new ValueListGene(value,
				                                    m_geneticAlgorithm,
				                                    m_geneticAlgorithm.Generator));
			}

			return chromosome;
		}

		/// <summary>
		/// Sets parameterized pump decision gene values in the seed chromosome.
		/// </summary>
		/// <param name="chromosome">Candidate chromosome that represents a pre-populated
		/// schedule file.</param>
		private void SetParameterizedPumpDecisionGeneValues(Chromosome chromosome)
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				ParameterizedFixedSpeedPumpDecision
					parameterizedFixedSpeedPumpDecision = Decisions[i] as
					ParameterizedFixedSpeedPumpDecision;

				if (parameterizedFixedSpeedPumpDecision != null)
				{
					SetGeneValue(chromosome, parameterizedFixedSpeedPumpDecision);
				}
			}
		}

		/// <summary>
		/// Sets the genes of every time step decision in the seed chromosome from the
		/// representative scenario's pump results, time step by time step.
		/// </summary>
		/// <param name="chromosome">Candidate chromosome that represents a pre-populated
		/// schedule file.</param>
		private void SetConventionalPumpDecisionGeneValues(Chromosome chromosome)
		{
			for (int i = 0; i < Decisions.Count; i++)
			{
				EveryTimeStepPumpDecisionBase pumpDecision = Decisions[i] as EveryTimeStepPumpDecisionBase;

				if (pumpDecision != null)
				{
					foreach (KeyValuePair<int, Dictionary<int, PumpSpeedStatusPair>> timeStepResults in RepresentativeScenarioPumpResults)
					{
						SetGeneValue(chromosome, pumpDecision, timeStepResults.Key, timeStepResults.Value);
					}
				}
			}
		}

		/// <summary>
		/// Sets the parameterized genes of a pump decision, and of each of its lag pumps found in
		/// the results, to the operation the representative scenario shows for that pump.
		/// </summary>
		/// <param name="chromosome">The chromosome we're going to set values within.</param>
		/// <param name="pumpDecision">The parameterized pump decision.</param>
		private void SetGeneValue(Chromosome chromosome, ParameterizedFixedSpeedPumpDecision pumpDecision)
		{
			List<GeneBase> genes = pumpDecision.GetParameterizedGenes(pumpDecision.DecisionID, chromosome);

			SetParameterizedGeneValues(genes, 0, pumpDecision.DecisionID);

			for (int i = 0; i < pumpDecision.SecondaryPumpIDs.Count; i++)
			{
				SetParameterizedGeneValues(genes, (i + 1) * 5, pumpDecision.SecondaryPumpIDs[i]);
			}
		}

		/// <summary>
		/// Sets the five genes from firstGeneIndex on (starts, duration, start time, separation
		/// factor, split exponent) to the pump's operation in the representative results. A pump
		/// missing from the results keeps its genes.
		/// </summary>
		private void SetParameterizedGeneValues(List<GeneBase> genes, int firstGeneIndex, int pumpID)
		{
			int startsPerDay = 0;
			int durationPerDay = 0;
			int startTime = 0;
			bool wasRunning = false;
			int[] hydraulicTimes = GetRepresentativeHydraulicTimes();

			for (int i = 0; i < hydraulicTimes.Length; i++)
			{
				PumpSpeedStatusPair pumpSpeedStatusPair;
				if (!RepresentativeScenarioPumpResults[hydraulicTimes[i]].TryGetValue(pumpID, out pumpSpeedStatusPair))
				{
					return;
				}

				bool isRunning = IsRunning(pumpSpeedStatusPair);
				if (isRunning && !wasRunning)
				{
					if (startsPerDay == 0)
					{
						startTime = hydraulicTimes[i];
					}

					startsPerDay++;
				}

				// A running step holds until the next result time, so the last one adds nothing.
				if (isRunning && i + 1 < hydraulicTimes.Length)
				{
					durationPerDay += hydraulicTimes[i + 1] - hydraulicTimes[i];
				}

				wasRunning = isRunning;
			}

			int separationFactor;
			double splitExponent;
			GetPumpOperationMetricsAdvanced(pumpID, durationPerDay, startsPerDay, startTime, out separationFactor, out splitExponent);

			genes[firstGeneIndex].SetClosestGeneValueForRealValue(startsPerDay);
			genes[firstGeneIndex + 1].SetClosestGeneValueForRealValue(durationPerDay);
			genes[firstGeneIndex + 2].SetClosestGeneValueForRealValue(startTime);
			genes[firstGeneIndex + 3].SetClosestGeneValueForRealValue(separationFactor);
			genes[firstGeneIndex + 4].SetClosestGeneValueForRealValue(splitExponent);
		}

		/// <summary>
		/// Returns the share, from 0.0 to 1.0, of the representative time steps at which a
		/// parameterized decision with these values gives the pump the on/off state that the
		/// results show.
		/// </summary>
		/// <param name="pumpID">Pump or lag pump ID.</param>
		/// <param name="durationPerDay">Pump operation seconds per day.</param>
		/// <param name="startsPerDay">Pump starts per day.</param>
		/// <param name="startTime">Start time of the pattern.</param>
		/// <param name="separationFactor">Separation factor to try.</param>
		/// <param name="splitExponent">Split exponent to try.</param>
		/// <returns>The share of matched time steps.</returns>
		private double GetMatchPercent(int pumpID, int durationPerDay, int startsPerDay, int startTime,
			int separationFactor, double splitExponent)
		{
			ParameterizedFixedSpeedPumpDecision pumpDecision = null;
			for (int i = 0; i < Decisions.Count; i++)
			{
				ParameterizedFixedSpeedPumpDecision candidate = Decisions[i] as ParameterizedFixedSpeedPumpDecision;
				if (candidate != null && (candidate.DecisionID == pumpID || candidate.SecondaryPumpIDs.Contains(pumpID)))
				{
					pumpDecision = candidate;
					break;
				}
			}

			int[] hydraulicTimes = GetRepresentativeHydraulicTimes();
			if (pumpDecision == null || hydraulicTimes.Length == 0)
			{
				return 0.0;
			}

			int matchCount = 0;
			for (int i = 0; i < hydraulicTimes.Length; i++)
			{
				bool isOn = pumpDecision.GetPumpStatus(hydraulicTimes[i], startsPerDay, durationPerDay, startTime,
					separationFactor, splitExponent) == 1.0;

				if (isOn == IsRunning(RepresentativeScenarioPumpResults[hydraulicTimes[i]][pumpID]))
				{
					matchCount++;
				}
			}

			return (double)matchCount / hydraulicTimes.Length;
		}

		/// <summary>
		/// Returns the representative scenario's result times in ascending order.
		/// </summary>
		private int[] GetRepresentativeHydraulicTimes()
		{
			List<int> hydraulicTimes = new List<int>(RepresentativeScenarioPumpResults.Keys);
			hydraulicTimes.Sort();
			return hydraulicTimes.ToArray();
		}

		/// <summary>
		/// A pump is running when its status is above 2.1 and its speed above 0.01.
		/// </summary>
		private static bool IsRunning(PumpSpeedStatusPair pumpSpeedStatusPair)
		{
			return (pumpSpeedStatusPair.Speed > 0.01) && (pumpSpeedStatusPair.Status > 2.1);
		}

		/// <summary>
		/// Sets the gene value for a pump decision based on a dictionary of
		/// results retrieved from an external scheduler file.
		/// </summary>
		/// <param name="chromosome">The chromosome we're going to set values
		/// within.</param>
		/// <param name="pumpDecision">The pump decition object we're setting
		/// information for.</param>
		/// <param name="hydraulicTime">Hydraulic time of the current pump operating
		/// state spread we're looking at.</param>
		/// <param name="pumpResults">The dictionary structure that defines the pump
		/// speed and operating status for a given hydraulic time step.</param>
		private void SetGeneValue(Chromosome chromosome, EveryTimeStepPumpDecisionBase pumpDecision,
			int hydraulicTime, Dictionary<int, PumpSpeedStatusPair> pumpResults)
		{
			double speedValue;
			int pumpID;
			pumpID = pumpDecision.DecisionID;
			
			PumpSpeedStatusPair pumpSpeedStatusPair;
			// This throws if the results for this time step have no entry for the pump.
			pumpSpeedStatusPair = pumpResults[pumpID];
			speedValue = pumpSpeedStatusPair.Speed;

			// A status of 2.1 or lower counts as not running, and the speed is forced to 0
			// whatever value was reported.
			if (pumpSpeedStatusPair.Status <= 2.1)
			{
				speedValue = 0.0;
			}

			GeneBase gene;
			gene = pumpDecision.GetGene(pumpID, hydraulicTime, chromosome);
			if (gene != null)
			{
				gene.SetClosestGeneValueForRealValue(speedValue);
			}

			// Set lag pump values.
			HmIDCollection secondaryPumpIDs;
			secondaryPumpIDs = pumpDecision.SecondaryPumpIDs;
			if (secondaryPumpIDs.Count > 0)
			{
				// The lag gene holds the number of running lag pumps, meaning those with speed
				// above 0.01 and status above 2.1. It is stored on the first secondary pump's
				// gene.
				double runningLagPumpCount = 0.0;
				for (int i = 0; i < secondaryPumpIDs.Count; i++)
				{
					if (IsRunning(pumpResults[secondaryPumpIDs[i]]))
					{
						runningLagPumpCount = runningLagPumpCount + 1;
					}
				}

				gene = pumpDecision.GetGene(secondaryPumpIDs[0],
				                            hydraulicTime, chromosome);

				if (gene != null)
				{
					gene.SetClosestGeneValueForRealValue(runningLagPumpCount);
				}
			}
		}

		/// <summary>
		/// This method is used to attempt to determine whether or not a representative
		/// set of scheduler results could be selected that would provide for a robust
		/// starting point for a schedule definition.
		/// </summary>
		/// <param name="pumpID">Pump ID.</param>
		/// <param name="durationPerDay">Pump operation minutes per day.</param>
		/// <param name="startsPerDay">Pump starts per day.</param>
		/// <param name="startTime">Start time of the pattern.</param>
		/// <param name="separationFactor">Best matching separation factor.</param>
		/// <param name="splitExponent">Suggested exponent adjustment to evenly distribute pump
		/// starts and stops in a 24 hour period.</param>
		private void GetPumpOperationMetricsAdvanced(int pumpID, int durationPerDay, 
			int startsPerDay, int startTime, out int separationFactor, out double splitExponent)
		{
			int bestSeparationFactor = 1;
			double bestMatch = 0.0;
			double bestSplitExponent = 0.0;

			int i = 0;

			do
			{
				// Increase the exponent.
				int candidateSeparationFactor = i + 1;

				for (int j = 0; j < 9; j++)
				{
					// multiplier for splitting exponent, hopefully this 
					// gets us a good match.
					double candidateSplitExponent = (j * 0.5) - 2;

					double matchPercentage = GetMatchPercent(pumpID, durationPerDay, startsPerDay, 
						startTime, candidateSeparationFactor, candidateSplitExponent);
							
					// Track
					if (matchPercentage > bestMatch)
					{
						bestMatch = matchPercentage;
						bestSeparationFactor = candidateSeparationFactor;
						bestSplitExponent = candidateSplitExponent;
						if (matchPercentage == 1.0)
						{
							break;
						}
					} 
				} // for j = 0 to 9

				if (bestMatch == 1.0)
				{
					break;
				}

				i = i + 1;
			}
			while (i < 22);

			// Set separation factor and split exponent from our pattern.
			separationFactor	= bestSeparationFactor;
			splitExponent		= bestSplitExponent;
		}

		/// <summary>
		/// Retrieves the maximum pump starts associated with the pump using a constraint.
		/// </summary>
		/// <param name="pumpID">The pump that we're trying to find the maximum pump start
		/// count for.</param>
		/// <returns>Maximum pump starts for the pump in question.</returns>
		private int GetMaximumPumpStarts(int pumpID)
		{
			int i = 0;
			while (i < Constraints.Count)
			{
				if ((Constraints[i].ElementID == pumpID) &&
				    (Constraints[i].GetType() == typeof(PumpConstraint)))
				{
					break;
				}

				i++;
			}
			// If the pump has no constraint, the limit is half the time step count, capped by the
			// internal setting. For example, 25 steps gives floor(12.5) = 12.
			if (i == Constraints.Count)
			{
				ScheduleDefinition localSchedule = Schedule;
				int hydraulicTimeStepCount = localSchedule.ScheduleDuration / localSchedule.ScheduleInterval + 1;
				return System.Math.Min(Convert.ToInt32(System.Math.Floor(hydraulicTimeStepCount * 0.5)),
				                SchedulerInternalSettings.Instance().ParameterizedMaximumPumpStarts);
			}
			else
			{
				return ((PumpConstraint) Constraints[i]).MaximumPumpStarts;
			}
		}
		#endregion

		#region IDisposable Implementation
		/// <summary>
		/// Releases the pressure engine interfaces and clears the scheduler internal settings.
		/// </summary>
		/// <param name="disposing">True when called from Dispose().</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_pressureEngineInterfaceBroker != null)
				{
					m_pressureEngineInterfaceBroker.Dispose();
				}

				// This clears the shared internal settings singleton, which affects any other user
				// of it.
				SchedulerInternalSettings.Clear();
			}
		}

		/// <summary>
		/// Releases the resources held by the problem definition.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
