// Stand-in for the external genetic algorithm library (namespace Syrofen.Calculations.GeneticAlgorithm):
// the fast messy GA. Written for this project from the engine's call sites in src/; it is not the
// original library. The shared run loop is in GeneticAlgorithm.cs.
using System.Collections.Generic;

namespace Syrofen.Calculations.GeneticAlgorithm
{
	/// <summary>Limits of the fast messy GA.</summary>
	public sealed class FastMessyGeneticAlgorithmStoppingCriteria : StoppingCriteriaBase
	{
		internal FastMessyGeneticAlgorithmStoppingCriteria()
		{
		}

		/// <summary>The run ends after this many eras.</summary>
		public int MaximumNumberOfEras { get; set; } = 5;
	}

	/// <summary>
	/// A small fast messy GA. Era e works with building blocks of k = min(e, gene count) genes. A
	/// primordial population of PopulationSize x 2^r partial solutions (at most the maximum
	/// primordial population size) of length k x 2^r (locus, value pairs; r up to 3) is scored by
	/// overlaying each on a competitive template: the seeded random chromosome at first, then the
	/// best solution of the previous era (the template itself is one member). Building-block
	/// filtering then halves, r times, the population (binary tournaments) and the partial
	/// solutions' length (deletion, genes that repeat the template first) down to k genes.
	/// Juxtaposition follows for 10 generations: tournament selection, cut and splice, mutation and
	/// elitism. Every population evaluated is one generation.
	/// </summary>
	public abstract class FastMessyGeneticAlgorithmBase : GeneticAlgorithmBase
	{
		#region Constants and Fields

		/// <summary>The primordial length is the block size doubled at most this many times.</summary>
		private const int MaximumFilteringRounds = 3;
		private const int JuxtapositionGenerationsPerEra = 10;

		private readonly IMessyOptimizationFeedBack m_messyOptimizationFeedBack;
		private readonly int m_maximumPrimordialPopulationSize;
		private List<PartialSolution> m_partialSolutions;
		private Chromosome m_template;
		private Chromosome m_eraBest;
		private int m_era;
		private int m_eraAllowanceStart;
		private int m_blockSize;
		private int m_length;
		private int m_filteredPopulationSize;
		private int m_filteringRoundsLeft;
		private int m_juxtapositionGenerationsLeft;
		private bool m_eraComplete;

		#endregion

		private protected FastMessyGeneticAlgorithmBase(IFitnessEvaluationCallBack fitnessEvaluationCallBack,
			IMessyOptimizationFeedBack messyOptimizationFeedBack, ISeedSolutionCallBack seedSolutionCallBack,
			IOptimizationFeedBack optimizationFeedBack, int maximumPrimordialPopulationSize)
			: base(fitnessEvaluationCallBack, seedSolutionCallBack, optimizationFeedBack)
		{
			m_messyOptimizationFeedBack = messyOptimizationFeedBack;
			m_maximumPrimordialPopulationSize = System.Math.Max(2, maximumPrimordialPopulationSize);
		}

		#region Properties

		/// <summary>The chance, per gap between two genes, that a partial solution is cut.</summary>
		public double ProbabilityOfCut { get; set; } = 0.02;

		/// <summary>The chance that two pieces are spliced together.</summary>
		public double ProbabilityOfSplice { get; set; } = 1.0;

		/// <summary>The limits of the run.</summary>
		public FastMessyGeneticAlgorithmStoppingCriteria StoppingCriteria { get; } = new FastMessyGeneticAlgorithmStoppingCriteria();

		#endregion

		#region Algorithm

		private protected override StoppingCriteriaBase CurrentStoppingCriteria
		{
			get
			{
				return StoppingCriteria;
			}
		}

		private protected override void InitializeRun()
		{
			m_template = CreateRandomChromosome();
			SeedChromosome(m_template);
			m_era = 0;
			m_eraAllowanceStart = 0;
			m_eraComplete = true;
		}

		private protected override Population NextPopulation()
		{
			if (m_eraComplete)
			{
				StartEra();
			}
			else if (m_filteringRoundsLeft > 0)
			{
				FilterBuildingBlocks();
			}
			else
			{
				Juxtapose();
			}

			List<Chromosome> chromosomes = new List<Chromosome>(m_partialSolutions.Count);
			for (int i = 0; i < m_partialSolutions.Count; i++)
			{
				chromosomes.Add(m_partialSolutions[i].OverlayOn(m_template));
			}

			return new Population(chromosomes);
		}

		private protected override void AfterEvaluation(Population population)
		{
			for (int i = 0; i < m_partialSolutions.Count; i++)
			{
				Chromosome chromosome = population.Chromosomes[i];
				m_partialSolutions[i].Fitness = chromosome.Fitness;
				if (m_eraBest == null || CompareFitness(chromosome.Fitness, m_eraBest.Fitness) < 0)
				{
					m_eraBest = chromosome.Clone();
				}
			}

			if (m_filteringRoundsLeft == 0 && m_juxtapositionGenerationsLeft == 0)
			{
				// The template is part of the era's first population, so the era's best is at least as good.
				m_template = m_eraBest;
				m_eraComplete = true;
			}
		}

		private protected override bool HasReachedAlgorithmLimit(out OptimizationCompletedReason reason)
		{
			reason = OptimizationCompletedReason.MaximumErasReached;
			return m_eraComplete && StoppingCriteria.MaximumNumberOfEras > 0 &&
				m_era - m_eraAllowanceStart >= StoppingCriteria.MaximumNumberOfEras;
		}

		private protected override void RenewAlgorithmLimit()
		{
			m_eraAllowanceStart = m_era;
		}

		private void StartEra()
		{
			m_era++;
			m_eraComplete = false;
			m_eraBest = null;
			int geneCount = m_template.Genes.Count;
			m_blockSize = System.Math.Min(m_era, geneCount);
			m_length = m_blockSize;
			int rounds = 0;
			while (rounds < MaximumFilteringRounds && m_length * 2 <= geneCount)
			{
				m_length *= 2;
				rounds++;
			}

			int primordialSize = (int)System.Math.Min((long)EffectivePopulationSize << rounds, m_maximumPrimordialPopulationSize);
			m_filteredPopulationSize = System.Math.Min(EffectivePopulationSize, primordialSize);
			m_filteringRoundsLeft = rounds;
			m_juxtapositionGenerationsLeft = JuxtapositionGenerationsPerEra;

			// The empty partial solution stands for the template itself.
			m_partialSolutions = new List<PartialSolution>(primordialSize);
			m_partialSolutions.Add(new PartialSolution());
			int[] loci = new int[geneCount];
			for (int i = 0; i < geneCount; i++)
			{
				loci[i] = i;
			}

			while (m_partialSolutions.Count < primordialSize)
			{
				PartialSolution partialSolution = new PartialSolution();
				for (int i = 0; i < m_length; i++)
				{
					int pick = i + Generator.Next(geneCount - i);
					int locus = loci[pick];
					loci[pick] = loci[i];
					loci[i] = locus;
					partialSolution.Add(locus, Generator.Next(m_template.Genes[locus].Values.Length));
				}

				m_partialSolutions.Add(partialSolution);
			}

			if (m_messyOptimizationFeedBack != null)
			{
				m_messyOptimizationFeedBack.OnEraChanged(m_era);
			}
		}

		private void FilterBuildingBlocks()
		{
			int size = System.Math.Max(m_filteredPopulationSize, m_partialSolutions.Count / 2);
			m_length = System.Math.Max(m_blockSize, m_length / 2);
			List<PartialSolution> filtered = new List<PartialSolution>(size);
			while (filtered.Count < size)
			{
				// Random deletion, but genes that repeat the template's value (and so add nothing) go first.
				PartialSolution survivor = SelectByTournament(m_partialSolutions).Clone();
				for (int i = survivor.Count - 1; i >= 0 && survivor.Count > m_length; i--)
				{
					if (m_template.Genes[survivor.Loci[i]].ValueIndex == survivor.ValueIndices[i])
					{
						survivor.RemoveAt(i);
					}
				}

				while (survivor.Count > m_length)
				{
					survivor.RemoveAt(Generator.Next(survivor.Count));
				}

				filtered.Add(survivor);
			}

			m_partialSolutions = filtered;
			m_filteringRoundsLeft--;
		}

		private void Juxtapose()
		{
			int size = EffectivePopulationSize;
			int maximumLength = 2 * m_template.Genes.Count;
			List<PartialSolution> ranked = new List<PartialSolution>(m_partialSolutions);
			ranked.Sort(delegate (PartialSolution x, PartialSolution y)
			{
				return CompareFitness(x.Fitness, y.Fitness);
			});

			int eliteCount = System.Math.Min(EffectiveEliteCount, ranked.Count);
			List<PartialSolution> next = new List<PartialSolution>(size);
			for (int i = 0; i < eliteCount; i++)
			{
				next.Add(ranked[i].Clone());
			}

			List<PartialSolution> pieces = new List<PartialSolution>(4);
			while (next.Count < size)
			{
				PartialSolution mate = (eliteCount > 0 && Generator.NextDouble() < ProbabilityOfEliteMate) ?
					ranked[Generator.Next(eliteCount)] : SelectByTournament(m_partialSolutions);
				PartialSolution firstHead = SelectByTournament(m_partialSolutions).Clone();
				PartialSolution firstTail = Cut(firstHead);
				PartialSolution secondHead = mate.Clone();
				PartialSolution secondTail = Cut(secondHead);

				// Heads are followed by the other parent's tail, so a splice of both cuts is a crossover.
				pieces.Clear();
				pieces.Add(firstHead);
				if (secondTail != null)
				{
					pieces.Add(secondTail);
				}

				pieces.Add(secondHead);
				if (firstTail != null)
				{
					pieces.Add(firstTail);
				}

				PartialSolution current = pieces[0];
				for (int i = 1; i <= pieces.Count; i++)
				{
					if (i < pieces.Count && Generator.NextDouble() < ProbabilityOfSplice)
					{
						current.Append(pieces[i], maximumLength);
						continue;
					}

					if (next.Count < size)
					{
						Mutate(current);
						next.Add(current);
					}

					current = (i < pieces.Count) ? pieces[i] : null;
				}
			}

			m_partialSolutions = next;
			m_juxtapositionGenerationsLeft--;
		}

		/// <summary>Cuts the partial solution with ProbabilityOfCut per gap; returns the tail cut off, or null.</summary>
		private PartialSolution Cut(PartialSolution partialSolution)
		{
			if (partialSolution.Count > 1 && Generator.NextDouble() < ProbabilityOfCut * (partialSolution.Count - 1))
			{
				return partialSolution.SplitAt(1 + Generator.Next(partialSolution.Count - 1));
			}

			return null;
		}

		private void Mutate(PartialSolution partialSolution)
		{
			for (int i = 0; i < partialSolution.Count; i++)
			{
				int valueCount = m_template.Genes[partialSolution.Loci[i]].Values.Length;
				if (valueCount > 1 && Generator.NextDouble() < ProbabilityOfMutation)
				{
					partialSolution.ValueIndices[i] = OtherValueIndex(partialSolution.ValueIndices[i], valueCount);
				}
			}
		}

		private PartialSolution SelectByTournament(List<PartialSolution> candidates)
		{
			PartialSolution a = candidates[Generator.Next(candidates.Count)];
			PartialSolution b = candidates[Generator.Next(candidates.Count)];
			return (CompareFitness(a.Fitness, b.Fitness) <= 0) ? a : b;
		}

		#endregion

		#region Partial Solution

		/// <summary>A messy string: (locus, value index) pairs; the first pair for a locus counts.</summary>
		private sealed class PartialSolution
		{
			public List<int> Loci { get; } = new List<int>();

			public List<int> ValueIndices { get; } = new List<int>();

			public double Fitness { get; set; } = double.MaxValue;

			public int Count
			{
				get
				{
					return Loci.Count;
				}
			}

			public void Add(int locus, int valueIndex)
			{
				Loci.Add(locus);
				ValueIndices.Add(valueIndex);
			}

			public void RemoveAt(int index)
			{
				Loci.RemoveAt(index);
				ValueIndices.RemoveAt(index);
			}

			public void Append(PartialSolution tail, int maximumLength)
			{
				for (int i = 0; i < tail.Count && Count < maximumLength; i++)
				{
					Add(tail.Loci[i], tail.ValueIndices[i]);
				}
			}

			public PartialSolution SplitAt(int index)
			{
				PartialSolution tail = new PartialSolution();
				for (int i = index; i < Count; i++)
				{
					tail.Add(Loci[i], ValueIndices[i]);
				}

				Loci.RemoveRange(index, Count - index);
				ValueIndices.RemoveRange(index, ValueIndices.Count - index);
				return tail;
			}

			public PartialSolution Clone()
			{
				PartialSolution clone = new PartialSolution();
				clone.Append(this, int.MaxValue);
				clone.Fitness = Fitness;
				return clone;
			}

			public Chromosome OverlayOn(Chromosome template)
			{
				Chromosome chromosome = template.Clone();
				bool[] isSet = new bool[chromosome.Genes.Count];
				for (int i = 0; i < Count; i++)
				{
					if (!isSet[Loci[i]])
					{
						isSet[Loci[i]] = true;
						chromosome.Genes[Loci[i]].ValueIndex = ValueIndices[i];
					}
				}

				return chromosome;
			}
		}

		#endregion
	}

	/// <summary>The fast messy GA for one objective.</summary>
	public class SingleObjectiveFastMessyGeneticAlgorithm : FastMessyGeneticAlgorithmBase
	{
		/// <summary>
		/// Creates the GA; the messy feedback, the seed callback and the feedback may be null. A
		/// primordial population has at most maximumPrimordialPopulationSize partial solutions.
		/// </summary>
		public SingleObjectiveFastMessyGeneticAlgorithm(IFitnessEvaluationCallBack fitnessEvaluationCallBack,
			IMessyOptimizationFeedBack messyOptimizationFeedBack, ISeedSolutionCallBack seedSolutionCallBack,
			IOptimizationFeedBack optimizationFeedBack, int maximumPrimordialPopulationSize)
			: base(fitnessEvaluationCallBack, messyOptimizationFeedBack, seedSolutionCallBack, optimizationFeedBack,
				maximumPrimordialPopulationSize)
		{
		}
	}
}
