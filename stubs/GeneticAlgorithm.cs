// Stand-in for the external genetic algorithm library (namespace Syrofen.Calculations.GeneticAlgorithm)
// that the scheduler engine hands its optimisation to. Written for this project from the engine's call
// sites in src/; it is not the original library. It is a small, working simple GA (this file) and fast
// messy GA (GeneticAlgorithmFastMessy.cs) with only the members the engine calls and the feedback
// interfaces a host implements. Lower fitness is better.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Syrofen.Calculations.GeneticAlgorithm
{
	#region Enumerations and Interfaces

	/// <summary>Why an optimization run ended.</summary>
	public enum OptimizationCompletedReason
	{
		/// <summary>Stop was called; the generation under way was finished first.</summary>
		StoppedByUser,
		/// <summary>The simple GA ran StoppingCriteria.MaximumGenerations generations.</summary>
		MaximumGenerationsReached,
		/// <summary>The fast messy GA ran StoppingCriteria.MaximumNumberOfEras eras.</summary>
		MaximumErasReached,
		/// <summary>StoppingCriteria.MaximumTrials evaluations were made.</summary>
		MaximumTrialsReached,
		/// <summary>The best fitness did not improve for StoppingCriteria.NumberOfNonImprovementGenerations generations.</summary>
		NonImprovementGenerationsReached
	}

	/// <summary>Scores solutions. Lower fitness is better.</summary>
	public interface IFitnessEvaluationCallBack
	{
		/// <summary>Sets the Fitness of every chromosome of the population.</summary>
		void EvaluatePopulation(Population population);
	}

	/// <summary>Fills one chromosome of the initial population with a known solution.</summary>
	public interface ISeedSolutionCallBack
	{
		/// <summary>Sets gene values of the chromosome; genes left alone keep their random values.</summary>
		void GenerateSeed(Chromosome chromosome);
	}

	/// <summary>Progress of the fitness evaluation, reported by the evaluator itself.</summary>
	public interface IFitnessEvaluationFeedBack
	{
		/// <summary>The number of evaluations made so far in the run.</summary>
		void OnTrialChanged(int trial);
	}

	/// <summary>Progress of an optimization run.</summary>
	public interface IOptimizationFeedBack
	{
		/// <summary>A run (Start) or a resumed run (Resume) begins.</summary>
		void OnOptimizationStarted(StoppingCriteriaBase stoppingCriteriaBase);

		/// <summary>The run is ending; OnOptimizationStopped follows.</summary>
		void OnOptimizationStopping();

		/// <summary>The run has ended; TopSolutions and HasRun are final.</summary>
		void OnOptimizationStopped(OptimizationCompletedReason optimizationCompletedReason);

		/// <summary>A generation begins (numbered from 1 for the initial population).</summary>
		void OnGenerationChanged(int generationNumber);

		/// <summary>The best chromosome of the generation just evaluated.</summary>
		void OnBestGenerationFitnessChanged(double bestGenerationFitness, Chromosome bestGenerationSolution);

		/// <summary>
		/// The best fitness of the run improved in the evaluation just made; the chromosome is one of
		/// that evaluation's. lastImprovement is the improvement in percent of the previous best
		/// (0 for the first).
		/// </summary>
		void OnBestEvolutionFitnessChanged(double bestEvolutionFitness, Chromosome bestEvolutionSolution,
			int lastImprovementGeneration, double lastImprovement);
	}

	/// <summary>Progress that only the fast messy GA has.</summary>
	public interface IMessyOptimizationFeedBack
	{
		/// <summary>An era begins (numbered from 1); its building blocks have min(era, gene count) genes.</summary>
		void OnEraChanged(int eraNumber);
	}

	#endregion

	#region Stopping Criteria

	/// <summary>Limits shared by both algorithms. A limit of 0 or less is not applied.</summary>
	public abstract class StoppingCriteriaBase
	{

		private protected StoppingCriteriaBase()
		{
		}

		/// <summary>The run ends once this many evaluations were made.</summary>
		public int MaximumTrials { get; set; } = 10000;

		/// <summary>The run ends after this many generations in a row without a better best fitness.</summary>
		public int NumberOfNonImprovementGenerations { get; set; } = 50;
	}

	/// <summary>Limits of the simple GA.</summary>
	public sealed class SimpleGeneticAlgorithmStoppingCriteria : StoppingCriteriaBase
	{
		internal SimpleGeneticAlgorithmStoppingCriteria()
		{
		}

		/// <summary>The run ends after this many generations.</summary>
		public int MaximumGenerations { get; set; } = 100;
	}

	#endregion

	#region Genes, Chromosomes and Populations

	/// <summary>One decision's value: one of a fixed list of allowed values.</summary>
	public abstract class GeneBase
	{
		private protected GeneBase(double[] values, Random generator)
		{
			if (values == null || values.Length == 0)
			{
				throw new ArgumentException("A gene needs at least one allowed value.", "values");
			}

			Values = values;
			ValueIndex = (generator != null) ? generator.Next(values.Length) : 0;
		}

		/// <summary>The gene's current value.</summary>
		public double Value
		{
			get
			{
				return Values[ValueIndex];
			}
		}

		/// <summary>Gives the gene the allowed value nearest to realValue (the first of two equally near).</summary>
		public void SetClosestGeneValueForRealValue(double realValue)
		{
			int closestIndex = 0;
			double closestDistance = double.PositiveInfinity;
			for (int i = 0; i < Values.Length; i++)
			{
				double distance = System.Math.Abs(Values[i] - realValue);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					closestIndex = i;
				}
			}

			ValueIndex = closestIndex;
		}

		internal int ValueIndex { get; set; }

		internal double[] Values { get; }

		internal abstract GeneBase Clone();
	}

	/// <summary>A gene whose allowed values are given as a list. The array is kept, not copied.</summary>
	public sealed class ValueListGene : GeneBase
	{
		/// <summary>Creates the gene with a random allowed value (the first one when generator is null).</summary>
		public ValueListGene(double[] values, GeneticAlgorithmBase geneticAlgorithm, Random generator)
			: base(values, generator)
		{
		}

		internal override GeneBase Clone()
		{
			ValueListGene clone = new ValueListGene(Values, null, null);
			clone.ValueIndex = ValueIndex;
			return clone;
		}
	}

	/// <summary>A solution: one gene per decision, in the order the decisions were added, and its fitness.</summary>
	public class Chromosome
	{
		private readonly GeneticAlgorithmBase m_owner;

		/// <summary>
		/// Creates an empty chromosome. The owner (may be null) supplies the non-functional
		/// decision relationships used by GetGeneValueKey; the generator is not needed here.
		/// </summary>
		public Chromosome(GeneticAlgorithmBase owner, Random generator)
		{
			m_owner = owner;
		}

		/// <summary>The genes; Genes[i] belongs to decision i.</summary>
		public List<GeneBase> Genes { get; } = new List<GeneBase>();

		/// <summary>The fitness the evaluator gave; lower is better (double.MaxValue until evaluated).</summary>
		public double Fitness { get; set; } = double.MaxValue;

		/// <summary>Appends a gene.</summary>
		public void AddGene(GeneBase gene)
		{
			Genes.Add(gene);
		}

		/// <summary>
		/// A text that is the same for two chromosomes exactly when they are functionally the same:
		/// the gene values in order, with "*" for a gene that has no effect because a controlling
		/// gene holds the value of a non-functional relationship.
		/// </summary>
		public string GetGeneValueKey()
		{
			StringBuilder key = new StringBuilder(Genes.Count * 3);
			for (int i = 0; i < Genes.Count; i++)
			{
				if (i > 0)
				{
					key.Append(',');
				}

				if (m_owner != null && m_owner.IsNonFunctional(this, i))
				{
					key.Append('*');
				}
				else
				{
					key.Append(Genes[i].Value.ToString("R", CultureInfo.InvariantCulture));
				}
			}

			return key.ToString();
		}

		internal Chromosome Clone()
		{
			Chromosome clone = new Chromosome(m_owner, null);
			for (int i = 0; i < Genes.Count; i++)
			{
				clone.Genes.Add(Genes[i].Clone());
			}

			clone.Fitness = Fitness;
			return clone;
		}
	}

	/// <summary>A set of chromosomes handed to the evaluator, or the top solutions of a run.</summary>
	public class Population
	{
		internal Population(List<Chromosome> chromosomes)
		{
			Chromosomes = chromosomes;
		}

		/// <summary>The chromosomes.</summary>
		public List<Chromosome> Chromosomes { get; }
	}

	#endregion

	#region Decision Grouper

	/// <summary>
	/// Collects value-range decisions in named groups and adds them to the GA group after group
	/// (in the order the groups were created), after the decisions added to the GA directly.
	/// </summary>
	public class DecisionGrouper
	{
		private readonly GeneticAlgorithmBase m_geneticAlgorithm;
		private readonly List<string> m_groupNames = new List<string>();
		private readonly Dictionary<string, List<double[]>> m_groupDecisions = new Dictionary<string, List<double[]>>();
		private readonly Dictionary<string, List<int>> m_groupLoci = new Dictionary<string, List<int>>();
		private bool m_finalized;

		/// <summary>Creates a grouper that adds its decisions to geneticAlgorithm.</summary>
		public DecisionGrouper(GeneticAlgorithmBase geneticAlgorithm)
		{
			m_geneticAlgorithm = geneticAlgorithm;
		}

		/// <summary>Creates a group; nothing happens when it exists already.</summary>
		public void CreateGroup(string groupName)
		{
			if (!m_groupDecisions.ContainsKey(groupName))
			{
				m_groupNames.Add(groupName);
				m_groupDecisions.Add(groupName, new List<double[]>());
			}
		}

		/// <summary>
		/// Adds a decision with the values minimum, minimum + step, ... up to maximum (only minimum
		/// when maximum is below it or step is not positive) and returns its index inside the group.
		/// </summary>
		public int AddValueRangeDecision(string groupName, double minimum, double maximum, double step)
		{
			if (m_finalized)
			{
				throw new InvalidOperationException("The decisions have been finalized already.");
			}

			List<double[]> decisions;
			if (!m_groupDecisions.TryGetValue(groupName, out decisions))
			{
				throw new ArgumentException("Unknown decision group '" + groupName + "'.", "groupName");
			}

			int count = 1;
			if (step > 0.0 && maximum > minimum)
			{
				count = (int)System.Math.Floor((maximum - minimum) / step + 1e-9) + 1;
			}

			double[] values = new double[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = minimum + i * step;
			}

			decisions.Add(values);
			return decisions.Count - 1;
		}

		/// <summary>Adds every grouped decision to the GA; a second call does nothing.</summary>
		public void FinalizeDecisions()
		{
			if (m_finalized)
			{
				return;
			}

			for (int g = 0; g < m_groupNames.Count; g++)
			{
				List<double[]> decisions = m_groupDecisions[m_groupNames[g]];
				List<int> loci = new List<int>(decisions.Count);
				for (int i = 0; i < decisions.Count; i++)
				{
					loci.Add(m_geneticAlgorithm.AddValueListDecision(decisions[i]));
				}

				m_groupLoci.Add(m_groupNames[g], loci);
			}

			m_finalized = true;
		}

		/// <summary>The gene index of a grouped decision, known once FinalizeDecisions has run.</summary>
		public int GetDecisionLocus(string groupName, int index)
		{
			if (!m_finalized)
			{
				throw new InvalidOperationException("FinalizeDecisions must be called before GetDecisionLocus.");
			}

			List<int> loci;
			if (!m_groupLoci.TryGetValue(groupName, out loci))
			{
				throw new ArgumentException("Unknown decision group '" + groupName + "'.", "groupName");
			}

			return loci[index];
		}
	}

	#endregion

	#region Genetic Algorithm Base

	/// <summary>
	/// Decisions, settings, the run loop (evaluation, feedback, stopping, top solutions) and
	/// Start/Stop/Resume/Reset shared by both algorithms.
	/// </summary>
	public abstract class GeneticAlgorithmBase
	{
		#region Fields

		private readonly IFitnessEvaluationCallBack m_fitnessEvaluationCallBack;
		private readonly ISeedSolutionCallBack m_seedSolutionCallBack;
		private readonly IOptimizationFeedBack m_optimizationFeedBack;
		private readonly List<double[]> m_decisionValues = new List<double[]>();
		private readonly Dictionary<int, List<KeyValuePair<int, double>>> m_nonFunctionalRelationships =
			new Dictionary<int, List<KeyValuePair<int, double>>>();
		private readonly List<Chromosome> m_topSolutions = new List<Chromosome>();
		private readonly List<string> m_topSolutionKeys = new List<string>();
		private int m_randomSeed = 1;
		private int m_generation;
		private int m_generationAllowanceStart;
		private int m_trialAllowanceStart;
		private int m_nonImprovementGenerations;
		private double m_bestFitness = double.PositiveInfinity;
		private bool m_isRunning;
		private volatile bool m_stopRequested;
		private OptimizationCompletedReason m_lastCompletedReason;

		#endregion

		#region Constructor

		private protected GeneticAlgorithmBase(IFitnessEvaluationCallBack fitnessEvaluationCallBack,
			ISeedSolutionCallBack seedSolutionCallBack, IOptimizationFeedBack optimizationFeedBack)
		{
			if (fitnessEvaluationCallBack == null)
			{
				throw new ArgumentNullException("fitnessEvaluationCallBack");
			}

			m_fitnessEvaluationCallBack = fitnessEvaluationCallBack;
			m_seedSolutionCallBack = seedSolutionCallBack;
			m_optimizationFeedBack = optimizationFeedBack;
			Generator = new Random(m_randomSeed);
		}

		#endregion

		#region Decisions

		/// <summary>Adds a decision with the values 0 and 1; returns its gene index.</summary>
		public int AddBooleanDecision()
		{
			return AddDecision(new double[] { 0.0, 1.0 });
		}

		/// <summary>Adds a decision with the whole numbers minimum..maximum; returns its gene index.</summary>
		public int AddValueRangeDecision(int minimum, int maximum)
		{
			if (maximum < minimum)
			{
				throw new ArgumentException("The maximum is below the minimum.", "maximum");
			}

			double[] values = new double[maximum - minimum + 1];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = minimum + i;
			}

			return AddDecision(values);
		}

		/// <summary>Adds a decision with the given values; returns its gene index.</summary>
		public int AddValueListDecision(double[] values)
		{
			if (values == null || values.Length == 0)
			{
				throw new ArgumentException("A decision needs at least one value.", "values");
			}

			return AddDecision((double[])values.Clone());
		}

		/// <summary>
		/// While the controlling gene holds value, the dependent gene has no effect, so it is left
		/// out of Chromosome.GetGeneValueKey.
		/// </summary>
		public void AddNonFunctionalDecisionRelationship(int dependentDecision, int controllingDecision, double value)
		{
			List<KeyValuePair<int, double>> rules;
			if (!m_nonFunctionalRelationships.TryGetValue(dependentDecision, out rules))
			{
				rules = new List<KeyValuePair<int, double>>();
				m_nonFunctionalRelationships.Add(dependentDecision, rules);
			}

			rules.Add(new KeyValuePair<int, double>(controllingDecision, value));
		}

		/// <summary>Forgets every decision and relationship, and the last run.</summary>
		public void ClearDecisions()
		{
			m_decisionValues.Clear();
			m_nonFunctionalRelationships.Clear();
			DiscardRun();
		}

		#endregion

		#region Run Control

		/// <summary>
		/// Runs an optimization from a random initial population on the caller's thread and returns
		/// when it has ended.
		/// </summary>
		public void Start()
		{
			if (m_isRunning)
			{
				throw new InvalidOperationException("The optimization is running already.");
			}

			if (m_decisionValues.Count == 0)
			{
				throw new InvalidOperationException("There are no decisions to optimize.");
			}

			DiscardRun();
			InitializeRun();
			Run();
		}

		/// <summary>
		/// Asks the run to end once the generation under way is finished. Can be called from a
		/// callback or from another thread.
		/// </summary>
		public void Stop()
		{
			m_stopRequested = true;
		}

		/// <summary>
		/// Continues the ended run from its population, generation and trial count. After a user
		/// stop the run goes on to its normal limits; after a limit was reached the limits count
		/// again from here.
		/// </summary>
		public void Resume()
		{
			if (m_isRunning)
			{
				throw new InvalidOperationException("The optimization is running already.");
			}

			if (!HasRun)
			{
				throw new InvalidOperationException("There is no ended run to resume.");
			}

			if (m_lastCompletedReason != OptimizationCompletedReason.StoppedByUser)
			{
				m_generationAllowanceStart = m_generation;
				m_trialAllowanceStart = CurrentTrial;
				m_nonImprovementGenerations = 0;
				RenewAlgorithmLimit();
			}

			Run();
		}

		/// <summary>
		/// Makes the next Start begin afresh. With keepDecisions false the decisions are forgotten
		/// too, so that they can be added again.
		/// </summary>
		public void Reset(bool keepDecisions)
		{
			if (keepDecisions)
			{
				DiscardRun();
			}
			else
			{
				ClearDecisions();
			}
		}

		#endregion

		#region Properties

		/// <summary>The number of evaluations made in the run before the generation under way.</summary>
		public int CurrentTrial { get; private set; }

		/// <summary>True once a run has ended (until Reset, ClearDecisions or a new Start).</summary>
		public bool HasRun { get; private set; }

		/// <summary>The TopSolutionsToKeep best distinct solutions of the run, best first (copies).</summary>
		public Population TopSolutions
		{
			get
			{
				List<Chromosome> copies = new List<Chromosome>(m_topSolutions.Count);
				for (int i = 0; i < m_topSolutions.Count; i++)
				{
					copies.Add(m_topSolutions[i].Clone());
				}

				return new Population(copies);
			}
		}

		/// <summary>With true, two solutions with the same fitness count as one in TopSolutions.</summary>
		public bool TreatSameFitnessAsFunctionallyEquivalent { get; set; }

		/// <summary>The random number generator of the run (restarted from RandomSeed by Start).</summary>
		public Random Generator { get; private set; }

		/// <summary>The seed that makes a run repeatable.</summary>
		public int RandomSeed
		{
			get
			{
				return m_randomSeed;
			}
			set
			{
				m_randomSeed = value;
				Generator = new Random(value);
			}
		}

		/// <summary>How many distinct best solutions TopSolutions holds.</summary>
		public int TopSolutionsToKeep { get; set; } = 10;

		/// <summary>The number of chromosomes per generation (at least 2 are used).</summary>
		public int PopulationSize { get; set; } = 100;

		/// <summary>How many of the best are carried into the next generation unchanged.</summary>
		public int ElitePopulationSize { get; set; } = 2;

		/// <summary>The chance that a gene takes another random allowed value.</summary>
		public double ProbabilityOfMutation { get; set; } = 0.01;

		/// <summary>The chance that a parent's mate is drawn from the elite.</summary>
		public double ProbabilityOfEliteMate { get; set; } = 0.05;

		#endregion

		#region Algorithm Hooks and Helpers

		/// <summary>The stopping criteria handed to OnOptimizationStarted.</summary>
		private protected abstract StoppingCriteriaBase CurrentStoppingCriteria { get; }

		/// <summary>Builds the first state of a run (the seed callback is called here).</summary>
		private protected abstract void InitializeRun();

		/// <summary>The next population to evaluate.</summary>
		private protected abstract Population NextPopulation();

		/// <summary>Takes in the fitness of the population just evaluated.</summary>
		private protected abstract void AfterEvaluation(Population population);

		/// <summary>Whether the algorithm's own limit (generations or eras) is reached, and which.</summary>
		private protected abstract bool HasReachedAlgorithmLimit(out OptimizationCompletedReason reason);

		/// <summary>Lets the algorithm's own limit count again from the current state.</summary>
		private protected abstract void RenewAlgorithmLimit();

		private protected int GenerationsSinceAllowanceStart
		{
			get
			{
				return m_generation - m_generationAllowanceStart;
			}
		}

		private protected int EffectivePopulationSize
		{
			get
			{
				return System.Math.Max(2, PopulationSize);
			}
		}

		private protected int EffectiveEliteCount
		{
			get
			{
				return System.Math.Max(0, System.Math.Min(ElitePopulationSize, EffectivePopulationSize - 1));
			}
		}

		private protected Chromosome CreateRandomChromosome()
		{
			Chromosome chromosome = new Chromosome(this, Generator);
			for (int i = 0; i < m_decisionValues.Count; i++)
			{
				chromosome.AddGene(new ValueListGene(m_decisionValues[i], this, Generator));
			}

			return chromosome;
		}

		private protected void SeedChromosome(Chromosome chromosome)
		{
			if (m_seedSolutionCallBack != null)
			{
				m_seedSolutionCallBack.GenerateSeed(chromosome);
			}
		}

		/// <summary>A random value index other than valueIndex, out of valueCount (at least 2).</summary>
		private protected int OtherValueIndex(int valueIndex, int valueCount)
		{
			int otherValueIndex = Generator.Next(valueCount - 1);
			return (otherValueIndex >= valueIndex) ? otherValueIndex + 1 : otherValueIndex;
		}

		/// <summary>Compares fitness values, lower first; NaN counts as worst.</summary>
		private protected static int CompareFitness(double first, double second)
		{
			double a = double.IsNaN(first) ? double.PositiveInfinity : first;
			double b = double.IsNaN(second) ? double.PositiveInfinity : second;
			return a.CompareTo(b);
		}

		internal bool IsNonFunctional(Chromosome chromosome, int locus)
		{
			List<KeyValuePair<int, double>> rules;
			if (!m_nonFunctionalRelationships.TryGetValue(locus, out rules))
			{
				return false;
			}

			for (int i = 0; i < rules.Count; i++)
			{
				int controlling = rules[i].Key;
				if (controlling < chromosome.Genes.Count &&
					System.Math.Abs(chromosome.Genes[controlling].Value - rules[i].Value) < 1e-9)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Run Loop

		private int AddDecision(double[] values)
		{
			m_decisionValues.Add(values);
			HasRun = false;
			return m_decisionValues.Count - 1;
		}

		private void DiscardRun()
		{
			Generator = new Random(m_randomSeed);
			m_topSolutions.Clear();
			m_topSolutionKeys.Clear();
			CurrentTrial = 0;
			m_generation = 0;
			m_generationAllowanceStart = 0;
			m_trialAllowanceStart = 0;
			m_nonImprovementGenerations = 0;
			m_bestFitness = double.PositiveInfinity;
			HasRun = false;
		}

		private void Run()
		{
			m_stopRequested = false;
			m_isRunning = true;
			OptimizationCompletedReason reason;
			try
			{
				if (m_optimizationFeedBack != null)
				{
					m_optimizationFeedBack.OnOptimizationStarted(CurrentStoppingCriteria);
				}

				do
				{
					RunGeneration();
				}
				while (!ShouldStop(out reason));
			}
			finally
			{
				m_isRunning = false;
			}

			m_lastCompletedReason = reason;
			HasRun = true;
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnOptimizationStopping();
				m_optimizationFeedBack.OnOptimizationStopped(reason);
			}
		}

		private void RunGeneration()
		{
			Population population = NextPopulation();
			m_generation++;
			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnGenerationChanged(m_generation);
			}

			m_fitnessEvaluationCallBack.EvaluatePopulation(population);
			CurrentTrial += population.Chromosomes.Count;
			UpdateTopSolutions(population);

			Chromosome best = population.Chromosomes[0];
			for (int i = 1; i < population.Chromosomes.Count; i++)
			{
				if (CompareFitness(population.Chromosomes[i].Fitness, best.Fitness) < 0)
				{
					best = population.Chromosomes[i];
				}
			}

			if (m_optimizationFeedBack != null)
			{
				m_optimizationFeedBack.OnBestGenerationFitnessChanged(best.Fitness, best);
			}

			if (CompareFitness(best.Fitness, m_bestFitness) < 0)
			{
				double improvement = 0.0;
				if (!double.IsInfinity(m_bestFitness) && m_bestFitness != 0.0)
				{
					improvement = (m_bestFitness - best.Fitness) / System.Math.Abs(m_bestFitness) * 100.0;
				}

				m_bestFitness = best.Fitness;
				m_nonImprovementGenerations = 0;
				if (m_optimizationFeedBack != null)
				{
					m_optimizationFeedBack.OnBestEvolutionFitnessChanged(best.Fitness, best, m_generation, improvement);
				}
			}
			else
			{
				m_nonImprovementGenerations++;
			}

			AfterEvaluation(population);
		}

		private bool ShouldStop(out OptimizationCompletedReason reason)
		{
			StoppingCriteriaBase criteria = CurrentStoppingCriteria;
			if (m_stopRequested)
			{
				reason = OptimizationCompletedReason.StoppedByUser;
				return true;
			}

			if (HasReachedAlgorithmLimit(out reason))
			{
				return true;
			}

			reason = OptimizationCompletedReason.MaximumTrialsReached;
			if (criteria.MaximumTrials > 0 && CurrentTrial - m_trialAllowanceStart >= criteria.MaximumTrials)
			{
				return true;
			}

			reason = OptimizationCompletedReason.NonImprovementGenerationsReached;
			return criteria.NumberOfNonImprovementGenerations > 0 &&
				m_nonImprovementGenerations >= criteria.NumberOfNonImprovementGenerations;
		}

		private void UpdateTopSolutions(Population population)
		{
			int keep = System.Math.Max(1, TopSolutionsToKeep);
			for (int i = 0; i < population.Chromosomes.Count; i++)
			{
				Chromosome candidate = population.Chromosomes[i];
				if (double.IsNaN(candidate.Fitness) ||
					(m_topSolutions.Count >= keep && CompareFitness(candidate.Fitness, m_topSolutions[m_topSolutions.Count - 1].Fitness) >= 0))
				{
					continue;
				}

				string key = candidate.GetGeneValueKey();
				int position = m_topSolutions.Count;
				bool duplicate = false;
				for (int j = 0; j < m_topSolutions.Count && !duplicate; j++)
				{
					duplicate = m_topSolutionKeys[j] == key ||
						(TreatSameFitnessAsFunctionallyEquivalent && m_topSolutions[j].Fitness == candidate.Fitness);
					if (position == m_topSolutions.Count && CompareFitness(candidate.Fitness, m_topSolutions[j].Fitness) < 0)
					{
						position = j;
					}
				}

				if (duplicate)
				{
					continue;
				}

				m_topSolutions.Insert(position, candidate.Clone());
				m_topSolutionKeys.Insert(position, key);
				while (m_topSolutions.Count > keep)
				{
					m_topSolutions.RemoveAt(m_topSolutions.Count - 1);
					m_topSolutionKeys.RemoveAt(m_topSolutionKeys.Count - 1);
				}
			}
		}

		#endregion
	}

	#endregion

	#region Simple Genetic Algorithm

	/// <summary>
	/// Generational GA: tournament selection, multi-point crossover, random and creeping mutation,
	/// elitism and elite mating.
	/// </summary>
	public abstract class SimpleGeneticAlgorithmBase : GeneticAlgorithmBase
	{
		#region Fields

		private readonly SimpleGeneticAlgorithmStoppingCriteria m_stoppingCriteria = new SimpleGeneticAlgorithmStoppingCriteria();
		private List<Chromosome> m_population;
		private bool m_populationEvaluated;

		#endregion

		private protected SimpleGeneticAlgorithmBase(IFitnessEvaluationCallBack fitnessEvaluationCallBack,
			ISeedSolutionCallBack seedSolutionCallBack, IOptimizationFeedBack optimizationFeedBack)
			: base(fitnessEvaluationCallBack, seedSolutionCallBack, optimizationFeedBack)
		{
		}

		#region Properties

		/// <summary>The number of cut points of a crossover.</summary>
		public int NumberOfCrossOverPoints { get; set; } = 1;

		/// <summary>The chance that a gene (not mutated otherwise) moves one allowed value up or down.</summary>
		public double ProbabilityOfCreepingMutations { get; set; } = 0.02;

		/// <summary>The chance that a creeping mutation goes down.</summary>
		public double ProbabilityOfCreepingDown { get; set; } = 0.5;

		/// <summary>The chance that two parents are crossed over.</summary>
		public double ProbabilityOfCrossOver { get; set; } = 0.95;

		/// <summary>The chance that the fitter of two tournament entrants wins.</summary>
		public double ProbabilityFittestWinsTournament { get; set; } = 0.95;

		/// <summary>The limits of the run.</summary>
		public SimpleGeneticAlgorithmStoppingCriteria StoppingCriteria
		{
			get
			{
				return m_stoppingCriteria;
			}
		}

		#endregion

		#region Algorithm

		private protected override StoppingCriteriaBase CurrentStoppingCriteria
		{
			get
			{
				return m_stoppingCriteria;
			}
		}

		private protected override void InitializeRun()
		{
			int size = EffectivePopulationSize;
			m_population = new List<Chromosome>(size);
			for (int i = 0; i < size; i++)
			{
				m_population.Add(CreateRandomChromosome());
			}

			SeedChromosome(m_population[0]);
			m_populationEvaluated = false;
		}

		private protected override Population NextPopulation()
		{
			if (m_populationEvaluated)
			{
				m_population = Breed(m_population);
				m_populationEvaluated = false;
			}

			return new Population(m_population);
		}

		private protected override void AfterEvaluation(Population population)
		{
			m_populationEvaluated = true;
		}

		private protected override bool HasReachedAlgorithmLimit(out OptimizationCompletedReason reason)
		{
			reason = OptimizationCompletedReason.MaximumGenerationsReached;
			return m_stoppingCriteria.MaximumGenerations > 0 &&
				GenerationsSinceAllowanceStart >= m_stoppingCriteria.MaximumGenerations;
		}

		private protected override void RenewAlgorithmLimit()
		{
		}

		private List<Chromosome> Breed(List<Chromosome> parents)
		{
			int size = EffectivePopulationSize;
			List<Chromosome> ranked = new List<Chromosome>(parents);
			ranked.Sort(delegate (Chromosome x, Chromosome y)
			{
				return CompareFitness(x.Fitness, y.Fitness);
			});
			List<Chromosome> elites = new List<Chromosome>();
			HashSet<string> eliteKeys = new HashSet<string>();
			for (int i = 0; i < ranked.Count && elites.Count < EffectiveEliteCount; i++)
			{
				if (eliteKeys.Add(ranked[i].GetGeneValueKey()))
				{
					elites.Add(ranked[i]);
				}
			}

			List<Chromosome> next = new List<Chromosome>(size);
			for (int i = 0; i < elites.Count; i++)
			{
				next.Add(elites[i].Clone());
			}

			while (next.Count < size)
			{
				Chromosome first = SelectByTournament(ranked).Clone();
				Chromosome mate = (elites.Count > 0 && Generator.NextDouble() < ProbabilityOfEliteMate) ?
					elites[Generator.Next(elites.Count)] : SelectByTournament(ranked);
				Chromosome second = mate.Clone();
				if (Generator.NextDouble() < ProbabilityOfCrossOver)
				{
					CrossOver(first, second);
				}

				Mutate(first);
				next.Add(first);
				if (next.Count < size)
				{
					Mutate(second);
					next.Add(second);
				}
			}

			return next;
		}

		private Chromosome SelectByTournament(List<Chromosome> candidates)
		{
			Chromosome a = candidates[Generator.Next(candidates.Count)];
			Chromosome b = candidates[Generator.Next(candidates.Count)];
			bool aIsFitter = CompareFitness(a.Fitness, b.Fitness) <= 0;
			bool fitterWins = Generator.NextDouble() < ProbabilityFittestWinsTournament;
			return (aIsFitter == fitterWins) ? a : b;
		}

		private void CrossOver(Chromosome first, Chromosome second)
		{
			int length = first.Genes.Count;
			int points = System.Math.Min(NumberOfCrossOverPoints, length - 1);
			if (points < 1)
			{
				return;
			}

			bool[] isCutPoint = new bool[length];
			int chosen = 0;
			while (chosen < points)
			{
				int point = 1 + Generator.Next(length - 1);
				if (!isCutPoint[point])
				{
					isCutPoint[point] = true;
					chosen++;
				}
			}

			bool swapping = false;
			for (int i = 0; i < length; i++)
			{
				if (isCutPoint[i])
				{
					swapping = !swapping;
				}

				if (swapping)
				{
					int valueIndex = first.Genes[i].ValueIndex;
					first.Genes[i].ValueIndex = second.Genes[i].ValueIndex;
					second.Genes[i].ValueIndex = valueIndex;
				}
			}
		}

		private void Mutate(Chromosome chromosome)
		{
			for (int i = 0; i < chromosome.Genes.Count; i++)
			{
				GeneBase gene = chromosome.Genes[i];
				if (gene.Values.Length < 2)
				{
					continue;
				}

				if (Generator.NextDouble() < ProbabilityOfMutation)
				{
					gene.ValueIndex = OtherValueIndex(gene.ValueIndex, gene.Values.Length);
				}
				else if (Generator.NextDouble() < ProbabilityOfCreepingMutations)
				{
					bool down = Generator.NextDouble() < ProbabilityOfCreepingDown;
					if (down && gene.ValueIndex > 0)
					{
						gene.ValueIndex--;
					}
					else if (!down && gene.ValueIndex < gene.Values.Length - 1)
					{
						gene.ValueIndex++;
					}
				}
			}
		}

		#endregion
	}

	/// <summary>The simple GA for one objective.</summary>
	public class SingleObjectiveSimpleGeneticAlgorithm : SimpleGeneticAlgorithmBase
	{
		/// <summary>Creates the GA; the seed callback and the feedback may be null.</summary>
		public SingleObjectiveSimpleGeneticAlgorithm(IFitnessEvaluationCallBack fitnessEvaluationCallBack,
			ISeedSolutionCallBack seedSolutionCallBack, IOptimizationFeedBack optimizationFeedBack)
			: base(fitnessEvaluationCallBack, seedSolutionCallBack, optimizationFeedBack)
		{
		}
	}

	#endregion
}
