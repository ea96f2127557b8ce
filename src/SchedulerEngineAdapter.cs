/*
 * Builds a scheduler problem definition and then forwards run commands to it.
 * LoadProblemDefinition finds the scenario and the "EpaNetEngine" water numerical engine, and
 * gives that engine the water license. It reads pump speed and status for each time step from any
 * stored pressure results of the scenario, then hands all of this, with the scheduler license, to
 * a ProblemDefinitionLoader and keeps the definition it returns. Start, stop, resume, manual
 * evaluation and Dispose all act on that stored definition, so LoadProblemDefinition must run
 * first, after both licenses are set.
 */
using System;
using Syrofen.Calculations.Pressure.Domain;
using Syrofen.LicensingFacade;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Calculations.GeneticAlgorithm;
using Syrofen.Calculations.Pressure.ResultsReader;
using System.Collections.Generic;
using Syrofen.Domain.ModelingObjects;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class SchedulerEngineAdapter : IEngineUseNotificationCallBack , ISchedulerUIInteraction, IDisposable
	{
		#region Private Member Variable Definitions

		/// <summary>
		/// Passed to the problem definition loader during LoadProblemDefinition; null until
		/// SetSchedulerLicensingInfo is called.
		/// </summary>
		Syrofen.LicensingFacade.License m_schedulerLicense;
		/// <summary>
		/// Given to the water numerical engine before its results are read; null until
		/// SetWaterLicensingInfo is called.
		/// </summary>
		Syrofen.LicensingFacade.License m_waterLicense;

		/// <summary>
		/// Set only by LoadProblemDefinition.
		/// </summary>
		SchedulerProblemDefinitionBase m_schedulerProblemDefinition;
		/// <summary>
		/// Cleared in OnPressureEngineUse after it has been notified once.
		/// </summary>
		IEngineUseNotificationCallBack m_engineUseNotificationCallBack;
		#endregion

		#region Constructors

		public SchedulerEngineAdapter(IEngineUseNotificationCallBack engineUseNotificationCallBack)
		{
			m_engineUseNotificationCallBack = engineUseNotificationCallBack;
		}

		#endregion

		#region Public Methods

		public void LoadProblemDefinition(IDomainDataSet domainDataSet, INumericalEngineInput numericalEngineInput,
			IOptimizationFeedBack optimizationFeedBack, IMessyOptimizationFeedBack messyOptimizationFeedBack, IFitnessEvaluationFeedBack fitnessEvaluationFeedBack, 
			ISchedulerRunFeedBack schedulerRunFeedBack, ISchedulerUIResponsiveness schedulerUIResponsiveness, IUserWarningCallback userWarningCallback,
			string resultsFileName, int schedulerRunId, int scenarioId)
		{
			IScenario scenario = (IScenario)domainDataSet.ScenarioManager.Element(scenarioId);
			
			WaterNumericalEngine waterNumericalEngine = (WaterNumericalEngine)domainDataSet.NumericalEngine("EpaNetEngine");
			((WaterNumericalEngineBase)waterNumericalEngine).SetLicensingInfo(WaterLicense);

			// Null when the scenario has no stored results; the loader receives it either way.
			Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> representativeScenarioPumpResults = LoadRepresentativeScenarioPumpResults(waterNumericalEngine, scenarioId, domainDataSet);

			ProblemDefinitionLoader problemDefinitionLoader = new ProblemDefinitionLoader();
			// Replaces any definition stored by an earlier load without disposing it.
			m_schedulerProblemDefinition = problemDefinitionLoader.Load(schedulerRunId, numericalEngineInput, this, waterNumericalEngine, SchedulerLicense, 
				optimizationFeedBack, messyOptimizationFeedBack, fitnessEvaluationFeedBack, schedulerRunFeedBack,
				schedulerUIResponsiveness, userWarningCallback, scenario, resultsFileName, representativeScenarioPumpResults);
		}

		/// <summary>
		/// Works on the definition passed in, not on the one held by this adapter.
		/// </summary>
		public void UpdateProblemDefinition(SchedulerProblemDefinitionBase schedulerProblemDefinitionBase, INumericalEngineInput numericalEngineInput, int schedulerRunId)
		{
			ProblemDefinitionLoader problemDefinitionLoader = new ProblemDefinitionLoader();
			problemDefinitionLoader.Update(schedulerProblemDefinitionBase, schedulerRunId, numericalEngineInput);
		}

		/// <summary>
		/// Relays the notification, drops the callback reference and then disposes this adapter,
		/// which also disposes the stored problem definition.
		/// </summary>
		public virtual void OnPressureEngineUse()
		{
			m_engineUseNotificationCallBack.OnPressureEngineUse();
			m_engineUseNotificationCallBack = null;

			Dispose();
		}

		public void StartOptimization()
		{
			m_schedulerProblemDefinition.StartOptimization();
		}

		public void StopOptimization()
		{
			m_schedulerProblemDefinition.StopOptimization();
		}

        public void ResumeOptimization()
        {
            // Does nothing when the definition reports it cannot resume, so callers get no error
            // for an unresumable run.
            if (m_schedulerProblemDefinition.CanResume)
            {
                m_schedulerProblemDefinition.ResumeOptimization();
            }
        }

        public bool CanResume
        {
            get { return m_schedulerProblemDefinition.CanResume; }
        }

		public void ManualEvaluation()
		{
			m_schedulerProblemDefinition.ManualEvaluation();
		}

		public void SetSchedulerLicensingInfo( Syrofen.LicensingFacade.License license)
		{
			m_schedulerLicense = license;
		}

        public void SetWaterLicensingInfo(Syrofen.LicensingFacade.License license)
        {
            m_waterLicense = license;
        }

		#endregion

		#region Public Properties

		public SchedulerProblemDefinitionBase SchedulerProblemDefinition
		{
			get
			{
				return m_schedulerProblemDefinition;
			}
		}

		#endregion

		#region Private Methods
	
        /// <summary>
        /// Builds a map from time step to a map from pump ID to speed and status. For example, time
        /// steps 0 and 3600 with pump IDs "12" and "15" give {0: {12, 15}, 3600: {12, 15}}, each
        /// holding a PumpSpeedStatusPair. Returns null when the scenario has no results. A pump ID
        /// string that is not an integer makes Convert.ToInt32 throw. A time step or pump ID that
        /// occurs twice makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> LoadRepresentativeScenarioPumpResults(WaterNumericalEngine waterNumericalEngine, int scenarioId, IDomainDataSet domainDataSet)
		{
			Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> pumpResults = null;

			if (waterNumericalEngine.ResultDataConnection.HasResults(scenarioId))
			{
				WaterResultDataConnection waterResultDataConnection = (WaterResultDataConnection)waterNumericalEngine.ResultDataConnection;

				string outputFileName = WaterResultDataConnection.OutputFileName(domainDataSet,scenarioId);

				PressureResultsReader resultsReader = null;

				// Load Representative Scenario Results
				try
				{
					resultsReader = new PressureResultsReader();
					resultsReader.Open(outputFileName);

					int[] timeSteps = resultsReader.TimeSteps;
					string[] pumpIds = resultsReader.PumpIDs;

					// When the results file carries old model IDs, each pump ID is mapped to its
					// new model ID below so the keys match current elements.
					bool fakeResultsOldModelIDs = (ResultFakeIDMapper.GetFakeIDsType(resultsReader) == FakeIDsType.oldModelID);

					// Capacities are preset from the known counts to avoid regrowth.
					pumpResults = new Dictionary<int, Dictionary<int, PumpSpeedStatusPair>>(timeSteps.Length);
					for (int timeStepCounter = 0; timeStepCounter < timeSteps.Length; ++timeStepCounter)
					{
						int timeStep = timeSteps[timeStepCounter];
						pumpResults.Add(timeStep, new Dictionary<int, PumpSpeedStatusPair>(pumpIds.Length));
				
						for (int pumpCounter = 0; pumpCounter < pumpIds.Length; ++pumpCounter)
						{
							double speed = resultsReader.GetSetting(pumpIds[pumpCounter], timeStep);
							double status = resultsReader.GetStatus(pumpIds[pumpCounter], timeStep);
							
							int pumpID = Convert.ToInt32(pumpIds[pumpCounter]);
							if (fakeResultsOldModelIDs)
							{
								pumpID = ResultFakeIDMapper.ConvertOldModelIDToNewModelID(pumpID);
							}
							pumpResults[timeStep].Add(pumpID, new PumpSpeedStatusPair(speed, status));
						}
					}
				}
				finally
				{
					// Runs even when reading throws. The check covers a constructor that failed
					// before the reader was assigned.
					if (resultsReader != null)
					{
						resultsReader.Close();
					}
				}
			}

			return pumpResults;
		}

		#endregion

		#region Private Properties

		private Syrofen.LicensingFacade.License SchedulerLicense
		{
			get
			{
				return m_schedulerLicense;
			}
		}

		private Syrofen.LicensingFacade.License WaterLicense
		{
			get
			{
				return m_waterLicense;
			}
		}

		private IEngineUseNotificationCallBack EngineUseNotificationCallBack
		{
			get
			{
				return m_engineUseNotificationCallBack;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only the managed problem definition is released; with disposing false nothing happens.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if ( disposing )
            {
                if (m_schedulerProblemDefinition != null)
                {
                    m_schedulerProblemDefinition.Dispose();
                }
            }
        }

		#endregion

        #region IDisposable Members

        public void Dispose()
		{
			Dispose(disposing: true);
            // Called after cleanup so the object is not queued for finalization.
            GC.SuppressFinalize(this);
		}

        #endregion
    }
}
