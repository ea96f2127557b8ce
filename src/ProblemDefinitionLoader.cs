/*
 * Turns a scheduler run stored in the numerical engine input into a filled scheduler problem
 * definition, or refreshes the genetic algorithm options of an existing one. Load reads the run's
 * parent study first, builds a minimize-cost or minimize-energy definition, creates and configures
 * the genetic algorithm, then loads constraints, pump and pump station decisions (again in
 * parameterized form when the problem is large) and finally objective elements. Checks record a
 * notification through ValidationError and loading continues with the value read, so one pass
 * gathers many problems, which ProcessValidationUserNotifications then throws together. The
 * m_loaded*Elements dictionaries are per-category sets of element IDs used to detect duplicates.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	using System;
	using System.Collections.Generic;

	using Syrofen.Calculations.Support;
	
	using Syrofen.Domain;
	using Syrofen.Domain.ModelingObjects;
	using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;
	
	using Syrofen.Support;
	using Syrofen.Support.Library;
	using Syrofen.Support.Support;
	using Syrofen.Support.User;
	
	using Syrofen.Calculations.GeneticAlgorithm;
	using Syrofen.Calculations.Pressure;
	using Syrofen.Calculations.Pressure.NumericalEngine;
	using Syrofen.Calculations.Pressure.Domain;
	using Syrofen.LicensingFacade;
	using Syrofen.Support.Units;

	using UnitIndex = Syrofen.Support.Units.UnitConversionManager.UnitIndex;

public partial class ProblemDefinitionLoader
{
    #region Private Members

    /// <summary>
    /// Compared with GetDomainElementTypeID results: elements of this type use the overloads
    /// without lag pumps and are read through the StandardPump field names, while every other type
    /// goes down the pump battery path.
    /// </summary>
    private const int StandardPumpElementTypeId = 68;
    /// <summary>
    /// Element type that switches definition lookups to the Physical_VspbDefinition field, gives
    /// pump start constraints a lag pump count and marks the battery inside a pump station group.
    /// </summary>
    private const int VariableSpeedPumpBatteryElementTypeId = 72;
    /// <summary>
    /// Element type ID passed to GetElementIDs when collecting the pumps that belong to a pump
    /// station.
    /// </summary>
    private const int PumpElementTypeId = 59;

    /// <summary>
    /// Source of every model value read by the class; Load and Update set it before any helper
    /// runs, since all readers go through the NumericalEngineInput property.
    /// </summary>
    private INumericalEngineInput m_numericalEngineInput;
    /// <summary>
    /// Definition being filled; only Load assigns it, and the Add calls in the loaders reach it
    /// through ProblemDefinition.
    /// </summary>
    private SchedulerProblemDefinitionBase m_schedulerProblemDefinitionBase;
    /// <summary>
    /// Maps the objective support element IDs listed in the run's pump, pump battery and tank
    /// objective collections to their include flag; rebuilt before the objective loaders read it.
    /// </summary>
    private Dictionary<int, bool> m_objectiveElementIncludeInCalculationMap;
    private int m_schedulerRunId;
    /// <summary>
    /// Study that owns the run, read from SchedulerRun_ParentStudyID; constraints, objectives and
    /// decisions are kept only when their own study ID equals it.
    /// </summary>
    private int m_schedulerStudyId;

    /// <summary>
    /// Notifications gathered by ValidationError; created on first use and thrown together by
    /// ProcessValidationUserNotifications.
    /// </summary>
    private List<IUserNotification> m_validationUserNotifications;

    /// <summary>
    /// Pump IDs already claimed by a decision. Pump decisions and pump station decisions share this
    /// one set, so a pump claimed by both is reported as a duplicate. Every value is 0; only the
    /// keys matter.
    /// </summary>
    private Dictionary<int, int> m_loadedPumpDecisionElements;
    /// <summary>
    /// Per-category sets of constrained element IDs; each constraint loader clears its own set
    /// first, so a second call does not report every element as a duplicate.
    /// </summary>
    private Dictionary<int, int> m_loadedPressureConstraintElements;
    private Dictionary<int, int> m_loadedVelocityConstraintElements;
    private Dictionary<int, int> m_loadedPumpStartConstraintElements;
    private Dictionary<int, int> m_loadedTankConstraintElements;
    /// <summary>
    /// Sets of elements already given a pump, pump battery or tank objective; cleared by their
    /// loaders before each pass.
    /// </summary>
    private Dictionary<int, int> m_loadedPumpObjectiveElements;
    private Dictionary<int, int> m_loadedPumpBatteryObjectiveElements;
    private Dictionary<int, int> m_loadedTankObjectiveElements;

    /// <summary>
    /// Set by any constraint loader whose set ended non-empty; LoadConstraints resets it and
    /// records an error if it is still false afterwards.
    /// </summary>
    private bool m_atLeastOneConstraintLoaded;

    #endregion

    #region Construction

    /// <summary>
    /// Creates an empty loader; nothing can be read until Load or Update supplies the engine input
    /// and run ID.
    /// </summary>
    public ProblemDefinitionLoader()
    {
    }

    #endregion

    #region Public Interface

    /// <summary>
    /// Re-reads the run's genetic algorithm options into the algorithm of an existing definition.
    /// The updating flag is true, so population and elite population sizes are neither read nor
    /// assigned; m_schedulerProblemDefinitionBase is left as it was.
    /// </summary>
    public void Update(SchedulerProblemDefinitionBase schedulerProblemDefinitionBase, int schedulerRunId, INumericalEngineInput numericalEngineInput)
    {
        m_schedulerRunId = schedulerRunId;
        m_numericalEngineInput = numericalEngineInput;

        // Refreshes the study ID from the run so that any later study filter uses the run's
        // current parent study.
        m_schedulerStudyId = (int)numericalEngineInput.GetSupportElementValue("SchedulerRun", "SchedulerRun_ParentStudyID", schedulerRunId);

        LoadGeneticAlgorithmOptions(schedulerProblemDefinitionBase.GeneticAlgorithm, true);

        // Throws EngineFatalErrorException when any option failed validation; otherwise returns
        // with the new options already applied to the algorithm.
        ProcessValidationUserNotifications();
    }

    /// <summary>
    /// Loads the scheduler run into a new problem definition: its genetic algorithm and options,
    /// constraints, pump and pump station decisions, and objective elements. Every validation error
    /// found is thrown at the end in one EngineFatalErrorException.
    /// </summary>
    public SchedulerProblemDefinitionBase Load(int schedulerRunId, INumericalEngineInput numericalEngineInput,
                                               IEngineUseNotificationCallBack engineUseNotificationCallBack,
                                               WaterNumericalEngine waterNumericalEngine, License schedulerLicense,
                                               IOptimizationFeedBack optimizationFeedBack,
                                               IMessyOptimizationFeedBack messyOptimizationFeedBack,
                                               IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
                                               ISchedulerRunFeedBack schedulerRunFeedBack,
                                               ISchedulerUIResponsiveness schedulerUIResponsiveness,
                                               IUserWarningCallback userWarningCallback,
                                               IScenario scenario,
                                               string resultsFileName,
                                               Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> representativeScenarioPumpResults)
    {
        // Both fields are set first because every reader goes through NumericalEngineInput and
        // SchedulerRunId.
        m_schedulerRunId = schedulerRunId;
        m_numericalEngineInput = numericalEngineInput;

        // The study ID must be known before loading constraints, decisions and objectives, since
        // each of them is filtered by it.
        m_schedulerStudyId = (int)numericalEngineInput.GetSupportElementValue("SchedulerRun", "SchedulerRun_ParentStudyID", schedulerRunId);
        // Hands the notification callback to the engine before the definition is built, because
        // the same engine is passed to the definition as its pressure engine.
        waterNumericalEngine.SetEngineUseNotificationCallBack(engineUseNotificationCallBack);

        // Building the definition also reads and validates the schedule timing and the five
        // penalty factors, so their errors are already recorded when this returns.
        m_schedulerProblemDefinitionBase = GetProblemDefinition(optimizationFeedBack, messyOptimizationFeedBack, fitnessEvaluationFeedBack,
                                                                schedulerRunFeedBack, schedulerUIResponsiveness, scenario,
                                                                waterNumericalEngine, resultsFileName, representativeScenarioPumpResults);
        // A null definition arises only in the unknown objective type branch, which has already
        // recorded an error, so this call throws and the steps below never see a null
        // ProblemDefinition.
        if (ProblemDefinition == null)
        {
            ProcessValidationUserNotifications();
        }

        // The run's algorithm type selects simple or fast messy, and the definition itself creates
        // the algorithm instance.
        GeneticAlgorithmBase geneticAlgorithm = GetGeneticAlgorithm(ProblemDefinition);
        // Null here means the algorithm type was unknown and an error was recorded, so the call
        // throws before options are applied to a missing algorithm.
        if (geneticAlgorithm == null)
        {
            ProcessValidationUserNotifications();
        }

        // The updating flag is false, so population and elite population sizes are read, validated
        // and assigned along with the other options.
        LoadGeneticAlgorithmOptions(geneticAlgorithm, false);

        // Constraints come first: a parameterized decision takes its pump's start limit from them.
        LoadConstraints();
        // First pass loads plain decisions. LoadPumpDecisions clears the pump set shared with
        // LoadPumpStationDecisions, so the two must run in this order in each pass.
        LoadPumpDecisions(false);
        LoadPumpStationDecisions();

        // When the decision count is above the parameterized threshold and single fixed speed
        // decisions exist, every decision is discarded and loaded again with
        // useParameterizedDecision set.
        if (GetShouldReloadDecisions())
        {
            ProblemDefinition.ClearLoadedDecisions();
            // Because LoadPumpDecisions clears the shared pump set, this second pass does not
            // report each pump of the first pass as a duplicate.
            LoadPumpDecisions(true);
            LoadPumpStationDecisions();
        }

        // Objectives come after decisions; each objective loader checks the concrete type of
        // ProblemDefinition to choose the Add overload.
        LoadObjectiveElements();

        // Both checks may ask the user through the callback; a refusal is recorded as an error and
        // thrown with every other error by the call below.
        CheckProblemDimensionality(userWarningCallback);
        CheckRepresentativeScenarioHasBeenCalculated(userWarningCallback, representativeScenarioPumpResults);

        // Throws once with every notification collected during the load; with none recorded, the
        // filled definition is returned.
        ProcessValidationUserNotifications();

        return ProblemDefinition;
    }

    #endregion

    #region ProblemDefinition Loading

    /// <summary>
    /// Collects the pump element IDs referenced by the run's included pump decisions that belong to
    /// this run's study. A missing or invalid decision or pump reference records an error; pumps
    /// that resolve to 0 are left out, so the result holds only valid pump IDs, repeats included.
    /// </summary>
    private HmIDCollection GetPumpDecisionElementIDs()
    {
        HmIDCollection runPumpDecisionsCollectionIDs = new HmIDCollection();

        ICollectionFieldListManager runPumpDecisionsCollection = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", "RunPumpDecisionsCollection", SchedulerRunId);

        for (int collectionIndex = 0; collectionIndex < runPumpDecisionsCollection.Count; ++collectionIndex)
        {
            // Rows not included in optimization are skipped before any reference is checked.
            if ((bool)runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_IncludeInOptimization").GetValue(collectionIndex))
            {
                // Errors for a row are reported against the run, which owns the decision
                // collection.
                int runPumpDecisionId = SchedulerRunId;
                object pumpDecisionIdValue = runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_PumpDecisionID").GetValue(collectionIndex);

                int pumpDecisionId = 0;
                
                if(pumpDecisionIdValue != null)
                {
                    pumpDecisionId = (int)pumpDecisionIdValue;

                    if(!NumericalEngineInput.IsValidElementID(ModelingElementType.Support, pumpDecisionId))
                    {
                        // The owner falls back to the decision ID only when the run ID is 0.
                        ValidationError((runPumpDecisionId != 0 ? runPumpDecisionId : pumpDecisionId), MessageKeys.SchedulerInvalidPumpDecisionReference, 
                                        (int)MessageKeys.SchedulerInvalidPumpDecisionReference);

                        // Reset so that the decision is treated as absent by the lookups that
                        // follow.
                        pumpDecisionId = 0;
                    }
                }
                else
                {
                    ValidationError(runPumpDecisionId, MessageKeys.SchedulerUndefinedPumpDecisionReference, 
                                    (int)MessageKeys.SchedulerUndefinedPumpDecisionReference);
                }

                // Decisions owned by another study are skipped before their pump reference is
                // validated, so they record no pump errors.
                int schedulerStudyId = ((int)NumericalEngineInput.GetSupportElementValue("SchedulerPumpDecision", "SchedulerPumpDecision_SchedulerStudyID", pumpDecisionId));
                if (m_schedulerStudyId != schedulerStudyId)
                {
                    continue;
                }
                    
                object pumpElementIdValue = NumericalEngineInput.GetSupportElementValue("SchedulerPumpDecision", "SchedulerPumpDecision_PumpID", pumpDecisionId);
                // Yields 0 after recording an error when the pump reference is null or not a valid
                // physical element; the error is owned by the decision.
                int pumpElementId = ValidateReferencedElement(pumpElementIdValue,
                                                              ModelingElementType.Physical, pumpDecisionId, 
                                                              MessageKeys.SchedulerInvalidPumpDecisionPumpReference, (int)MessageKeys.SchedulerInvalidPumpDecisionPumpReference, 
                                                              MessageKeys.SchedulerUndefinedPumpDecisionPumpReference, (int)MessageKeys.SchedulerUndefinedPumpDecisionPumpReference);

                if (pumpElementId != 0)
                {
                    runPumpDecisionsCollectionIDs.Add(pumpElementId);
                }
            }
        }

        return runPumpDecisionsCollectionIDs;
    }

    /// <summary>
    /// Builds, over all included pump station decisions of this study, a map from pump definition
    /// ID to pump IDs. Pumps of different stations that share a definition end up in the same
    /// group, because every station is added to the one map.
    /// </summary>
    private Dictionary<int, HmIDCollection> GetPumpStationDecisionElementIDs()
    {
        Dictionary<int, HmIDCollection> pumpStationMap = new Dictionary<int, HmIDCollection>();
        
        ICollectionFieldListManager runPumpStationDecisionsCollection = 
            (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", 
                                                                                     "RunPumpStationDecisionsCollection", SchedulerRunId);

        for (int collectionIndex = 0; collectionIndex < runPumpStationDecisionsCollection.Count; ++collectionIndex)
        {
            if ((bool)runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_IncludeInOptimization").GetValue(collectionIndex))
            {
                int runPumpStationDecisionId = SchedulerRunId;

                object pumpStationDecisionIdValue = runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_PumpStationDecisionID").GetValue(collectionIndex);

                int pumpStationDecisionId = 0;

                if (pumpStationDecisionIdValue != null)
                {
                    pumpStationDecisionId = (int)pumpStationDecisionIdValue;

                    if (!NumericalEngineInput.IsValidElementID(ModelingElementType.Support, pumpStationDecisionId))
                    {
                        ValidationError((runPumpStationDecisionId != 0 ? runPumpStationDecisionId : pumpStationDecisionId), 
                                        MessageKeys.SchedulerInvalidPumpStationDecisionReference, (int)MessageKeys.SchedulerInvalidPumpStationDecisionReference);

                        pumpStationDecisionId = 0;
                    }
                }
                else
                {
                    ValidationError(runPumpStationDecisionId, MessageKeys.SchedulerUndefinedPumpStationDecisionReference, 
                                    (int)MessageKeys.SchedulerUndefinedPumpStationDecisionReference);
                }

                int schedulerStudyId = ((int)NumericalEngineInput.GetSupportElementValue("SchedulerPumpStationDecision", 
                                                                                         "SchedulerPumpStationDecision_SchedulerStudyID", pumpStationDecisionId));
                if (m_schedulerStudyId != schedulerStudyId)
                {
                    continue;
                }

                // 0 means the station reference was missing or invalid and an error was recorded,
                // so no pumps are added for this decision.
                int pumpStationId = GetPumpStationIdFor(pumpStationDecisionId);

                if (pumpStationId != 0)
                {
                    AddPumpIDsByPumpDefinition(pumpStationMap, GetPumpIDsForPumpStation(pumpStationId));
                }
            }
        }

        return pumpStationMap;
    }

    /// <summary>
    /// Returns the pump station a pump station decision refers to, or 0 (with a validation error)
    /// when the reference is missing or invalid.
    /// </summary>
    private int GetPumpStationIdFor(int pumpStationDecisionId)
    {
        // Errors about the station reference are owned by the pump station decision, so the user
        // is pointed at the decision that holds the bad link.
        object pumpStationReferenceValue = NumericalEngineInput.GetSupportElementValue("SchedulerPumpStationDecision", 
                                                                                       "SchedulerPumpStationDecision_PumpStationID", pumpStationDecisionId);
        return ValidateReferencedElement(pumpStationReferenceValue,
                                         ModelingElementType.Physical, pumpStationDecisionId, 
                                         MessageKeys.SchedulerInvalidPumpStationDecisionPumpStationReference, (int)MessageKeys.SchedulerInvalidPumpStationDecisionPumpStationReference, 
                                         MessageKeys.SchedulerUndefinedPumpStationDecisionPumpStationReference, (int)MessageKeys.SchedulerUndefinedPumpStationDecisionPumpStationReference);
    }

    /// <summary>
    /// Adds each pump to the collection of its pump definition in pumpStationMap.
    /// </summary>
    private void AddPumpIDsByPumpDefinition(Dictionary<int, HmIDCollection> pumpStationMap, HmIDCollection pumpStationPumpIDs)
    {
        for (int pumpIndex = 0; pumpIndex < pumpStationPumpIDs.Count; ++pumpIndex)
        {
            int pumpId = pumpStationPumpIDs[pumpIndex];
                    
            // The element type decides where the definition is stored: pump batteries keep it in
            // Physical_VspbDefinition under VariableSpeedPumpBattery, and every other type is read
            // as a StandardPump.
            int domainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(pumpId);

            string pumpTypeName = "StandardPump";
            string pumpDefinitionFieldName = "Physical_PumpDefinitionID";
            if (domainElementTypeId == VariableSpeedPumpBatteryElementTypeId)
            {
                pumpTypeName = "VariableSpeedPumpBattery";
                pumpDefinitionFieldName = "Physical_VspbDefinition";
            }

            // A missing definition reads as 0, so such pumps share the key 0. Example: pumps 11
            // and 12 on definition 5 and pump 13 on definition 6 give {5: [11, 12], 6: [13]}.
            int pumpDefinitionId = SafeGetInt32Value("Physical", pumpTypeName, pumpDefinitionFieldName, pumpId);

            // A definition already in the map, whether from earlier in this call or from an
            // earlier call with the same map, gets the pump appended to its group.
            if (!pumpStationMap.ContainsKey(pumpDefinitionId))
            {
                HmIDCollection pumpIDCollection = new HmIDCollection();
                pumpIDCollection.Add(pumpId); 
                pumpStationMap.Add(pumpDefinitionId, pumpIDCollection);
            }
            else
            {
                pumpStationMap[pumpDefinitionId].Add(pumpId);
            }
        }
    }

    /// <summary>
    /// Scans every pump element in the model and keeps those whose Physical_PumpStation equals the
    /// station ID, in the model's order; the cost grows with the number of pumps, and it is paid
    /// again on every call.
    /// </summary>
    private HmIDCollection GetPumpIDsForPumpStation(int pumpStationID)
    {
        HmIDCollection pumpIDCollection = new HmIDCollection();

        HmIDCollection physicalElementIDCollection = NumericalEngineInput.GetElementIDs(ModelingElementType.Physical, PumpElementTypeId);
        
        for (int i = 0; i < physicalElementIDCollection.Count; ++i)
        {
            int pumpID = physicalElementIDCollection[i];

            // A pump without a station reads as 0 through SafeGetInt32Value, so it never matches a
            // nonzero station ID.
            if (pumpStationID == SafeGetInt32Value("Physical", "BasePump", "Physical_PumpStation", pumpID))
            {
                pumpIDCollection.Add(pumpID);
            }
        }

        return pumpIDCollection;
    }

    /// <summary>
    /// Chooses the definition class from the study's SchedulerObjectiveType. Both branches receive
    /// the same schedule, representative results, feedback interfaces, penalty factors and results
    /// file name; an unknown type records an error and returns null.
    /// </summary>
    private SchedulerProblemDefinitionBase GetProblemDefinition(IOptimizationFeedBack optimizationFeedBack,
                                                                IMessyOptimizationFeedBack messyOptimizationFeedBack,
                                                                IFitnessEvaluationFeedBack fitnessEvaluationFeedBack,
                                                                ISchedulerRunFeedBack schedulerRunFeedBack,
                                                                ISchedulerUIResponsiveness schedulerUIResponsiveness,
                                                                IScenario scenario, 
                                                                IPressureEngine pressureEngine, 
                                                                string resultsFileName, 
                                                                Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> representativeScenarioPumpResults)
    {
        SchedulerProblemDefinitionBase problemDefinition = null;

        int schedulerObjectiveType = GetInt32Value("SchedulerStudy", "SchedulerObjectiveType", m_schedulerStudyId);

        switch (schedulerObjectiveType)
        {
            case (int)SchedulerRunType.MinimizeEnergyCost:
                // GetScheduleDefinitionFor makes the given scenario active in the engine input, so
                // the timing passed to the constructor comes from that scenario.
                problemDefinition = new SchedulerMinimizeCostProblemDefinition(GetScheduleDefinitionFor(scenario), 
                                                                               pressureEngine, representativeScenarioPumpResults, optimizationFeedBack, messyOptimizationFeedBack, fitnessEvaluationFeedBack,
                                                                               schedulerRunFeedBack, schedulerUIResponsiveness, GetPenaltyFactors(), resultsFileName);
                break;
            case (int)SchedulerRunType.MinimizeEnergyUse:
                problemDefinition = new SchedulerMinimizeEnergyProblemDefinition(GetScheduleDefinitionFor(scenario), 
                                                                                pressureEngine, representativeScenarioPumpResults, optimizationFeedBack, messyOptimizationFeedBack, fitnessEvaluationFeedBack,
                                                                                schedulerRunFeedBack, schedulerUIResponsiveness, GetPenaltyFactors(), resultsFileName);
                break;
            default:
                // The message parameter names the field whose value was not recognized.
                ValidationError(SchedulerRunId, MessageKeys.SchedulerUndefinedObjectiveType, (int)MessageKeys.SchedulerUndefinedObjectiveType, "SchedulerObjectiveType");
                break;
        }

        return problemDefinition;
    }

    /// <summary>
    /// Returns the extended period duration and hydraulic time step in seconds for the given
    /// scenario.
    /// </summary>
    private ScheduleDefinition GetScheduleDefinitionFor(IScenario scenario)
    {
        string engineAlternativeType = "EpaNetEngine";

        // Activating the scenario first makes the calculation options read below come from it
        // rather than from whichever scenario was active before.
        NumericalEngineInput.SetActiveScenario(scenario.Id, null);

        bool extendedPeriod = (TimeAnalysisType)NumericalEngineInput.GetCalculationOptionsValue(engineAlternativeType, "TimeAnalysisType") == TimeAnalysisType.ExtendedPeriod;

        // Defaults of one day and one hour stand when the analysis is not extended period, so a
        // schedule can still be built while the error waits for the final throw.
        int duration = SchedulerConstants.SecondsPerDay;
        int hydraulicTimeStep = SchedulerConstants.SecondsPerHour;

        if(!extendedPeriod)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerNotExtendedPeriod, 
                            (int)MessageKeys.SchedulerNotExtendedPeriod);
        }
        else
        {
            // Both values come back in seconds; a 24 hour run with a one hour step gives 86400 and
            // 3600.
            duration = NumericalEngineInput.GetEngineTimeValueInSeconds(engineAlternativeType, "EpsType_Duration");

            hydraulicTimeStep = NumericalEngineInput.GetEngineTimeValueInSeconds(engineAlternativeType, "EpsType_HydraulicTimeStep");
        }

        return new ScheduleDefinition(duration, hydraulicTimeStep);
    }

    /// <summary>
    /// Each of the five run penalties must be above zero and is scaled by the shared
    /// RelativePenaltyMultiplier. With a multiplier of 10 and a pressure penalty of 2.5 the
    /// pressure factor is 25. Arguments go in positional order: pressure, velocity, pump starts,
    /// tank, tank level; errors are owned by the run.
    /// </summary>
    private PenaltyFactors GetPenaltyFactors()
    {
        return new PenaltyFactors(SchedulerInternalSettings.Instance().RelativePenaltyMultiplier * GetDoubleValueAboveZero("SchedulerRun", 
                                                                                                                          "SchedulerRun_PressurePenalty", 
                                                                                                                          SchedulerRunId, 
                                                                                                                          MessageKeys.SchedulerInvalidPenalty, 
                                                                                                                          (int)MessageKeys.SchedulerInvalidPenalty),
                                  SchedulerInternalSettings.Instance().RelativePenaltyMultiplier * GetDoubleValueAboveZero("SchedulerRun", 
                                                                                                                           "SchedulerRun_VelocityPenalty", 
                                                                                                                           SchedulerRunId, 
                                                                                                                           MessageKeys.SchedulerInvalidPenalty, 
                                                                                                                           (int)MessageKeys.SchedulerInvalidPenalty),
                                  SchedulerInternalSettings.Instance().RelativePenaltyMultiplier * GetDoubleValueAboveZero("SchedulerRun", 
                                                                                                                           "SchedulerRun_PumpStartsPenalty", 
                                                                                                                           SchedulerRunId, 
                                                                                                                           MessageKeys.SchedulerInvalidPenalty, 
                                                                                                                           (int)MessageKeys.SchedulerInvalidPenalty),
                                  SchedulerInternalSettings.Instance().RelativePenaltyMultiplier * GetDoubleValueAboveZero("SchedulerRun", 
                                                                                                                           "SchedulerRun_TankPenalty", 
                                                                                                                           SchedulerRunId, 
                                                                                                                           MessageKeys.SchedulerInvalidPenalty, 
                                                                                                                           (int)MessageKeys.SchedulerInvalidPenalty),
                                  SchedulerInternalSettings.Instance().RelativePenaltyMultiplier * GetDoubleValueAboveZero("SchedulerRun", 
                                                                                                                           "SchedulerRun_TankLevelPenalty", 
                                                                                                                           SchedulerRunId, 
                                                                                                                           MessageKeys.SchedulerInvalidPenalty, 
                                                                                                                           (int)MessageKeys.SchedulerInvalidPenalty));
    }

    /// <summary>
    /// Reads the run's algorithm type and asks the definition to create the matching algorithm.
    /// With a null definition a known type returns null without recording anything; an unknown type
    /// always records an error.
    /// </summary>
    private GeneticAlgorithmBase GetGeneticAlgorithm(SchedulerProblemDefinitionBase schedulerProblemDefinitionBase)
    {
        GeneticAlgorithmBase geneticAlgorithm = null;

        int schedulerOptimizationAlgorithmType = (int)NumericalEngineInput.GetSupportElementValue("SchedulerRun", 
                                                                                                   "SchedulerOptimizationAlgorithmType",
                                                                                                   SchedulerRunId);

        switch (schedulerOptimizationAlgorithmType)
        {
            case (int)SchedulerOptimizationAlgorithm.SimpleGeneticAlgorithm:

                if (schedulerProblemDefinitionBase != null)
                {
                    geneticAlgorithm = schedulerProblemDefinitionBase.InitializeSimpleGeneticAlgorithm();
                }

                break;
            case (int)SchedulerOptimizationAlgorithm.FastMessyGeneticAlgorithm:

                if (schedulerProblemDefinitionBase != null)
                {
                    geneticAlgorithm = schedulerProblemDefinitionBase.InitializeFastMessyGeneticAlgorithm();
                }

                break;

            default:
                // The message parameter names the field holding the unrecognized algorithm type.
                ValidationError(SchedulerRunId, MessageKeys.SchedulerUndefinedOptimizationAlgorithmType, (int)MessageKeys.SchedulerUndefinedOptimizationAlgorithmType, "SchedulerOptimizationAlgorithmType");
                break;
        }

        return geneticAlgorithm;
    }

    /// <summary>
    /// Applies the run's genetic algorithm options. Common options come first; the trial and
    /// non-improvement limits are validated here and then passed to the loader for the algorithm's
    /// family, since both families keep them in their stopping criteria. Invalid values are still
    /// passed on; the load stops only at the final throw.
    /// </summary>
    void LoadGeneticAlgorithmOptions(GeneticAlgorithmBase geneticAlgorithmBase, bool updating)
    {
        LoadCommonGeneticAlgorithmOptions(geneticAlgorithmBase, updating);

        int maximumTrials = GetInt32Value("SchedulerRun", "SchedulerRun_MaximumTrials", SchedulerRunId);

        // At least 100 trials are required; 99 records an error, 100 passes.
        if (maximumTrials < 100)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidMaximumTrials, (int)MessageKeys.SchedulerInvalidMaximumTrials);
        }
        else if (maximumTrials > int.MaxValue)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidMaximumTrials, (int)MessageKeys.SchedulerInvalidMaximumTrials);
        }

        int maximumNonImprovementGenerations = GetInt32Value("SchedulerRun", "SchedulerRun_MaxNonImproveGens", SchedulerRunId);

        // Allowed range is 20 to 1000 inclusive: 20 and 1000 pass, 19 and 1001 record an error.
        if (maximumNonImprovementGenerations < 20)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidMaximumNonImprovementGenerations, (int)MessageKeys.SchedulerInvalidMaximumNonImprovementGenerations);
        }
        else if(maximumNonImprovementGenerations > 1000)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidMaximumNonImprovementGenerations, (int)MessageKeys.SchedulerInvalidMaximumNonImprovementGenerations);
        }

        // Exact type comparison: only SingleObjectiveSimpleGeneticAlgorithm itself takes the
        // simple path; every other type, a subclass of it included, is treated as fast messy.
        if (geneticAlgorithmBase.GetType() == typeof(SingleObjectiveSimpleGeneticAlgorithm))
        {
            LoadSimpleGeneticAlgorithmOptions(geneticAlgorithmBase, maximumTrials, maximumNonImprovementGenerations);
        }
        else
        {
            LoadFastMessyGeneticAlgorithmOptions(geneticAlgorithmBase, maximumTrials, maximumNonImprovementGenerations);
        }
    }

    /// <summary>
    /// Reads the options shared by both algorithm families. Every value is read and validated even
    /// when geneticAlgorithmBase is null, so errors are still collected; values are written only to
    /// a non-null algorithm.
    /// </summary>
    void LoadCommonGeneticAlgorithmOptions(GeneticAlgorithmBase geneticAlgorithmBase, bool updating)
    {
        int randomSeed = GetInt32Value("SchedulerRun", "SchedulerRun_RandomSeed", SchedulerRunId);
        // The seed must be a positive integer; 0 and negatives are reported.
        if (randomSeed <= 0)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidRandomSeed, 
                            (int)MessageKeys.SchedulerInvalidRandomSeed);
        }

        // Number of top solutions kept must be between 1 and 50 inclusive.
        int solutionsToKeep = GetInt32ValueWithinRange("SchedulerRun", "SchedulerRun_SolutionsToKeep", 
                                                       SchedulerRunId, 1, 50, MessageKeys.SchedulerInvalidSolutionsToKeep, 
                                                       (int)MessageKeys.SchedulerInvalidSolutionsToKeep);

        int populationSize = 0;
        int elitePopulationSize = 0;

        // On an update the population sizes stay 0 and are never assigned, so changing them takes
        // a full Load.
        if (!updating)
        {
            // Population between 20 and 10000 and elite population between 2 and 50, both
            // inclusive.
            populationSize = GetInt32ValueWithinRange("SchedulerRun", "SchedulerRun_PopulationSize", 
                                                      SchedulerRunId, 20, 10000, MessageKeys.SchedulerInvalidPopulationSize, 
                                                      (int)MessageKeys.SchedulerInvalidPopulationSize);

            elitePopulationSize = GetInt32ValueWithinRange("SchedulerRun", "SchedulerRun_ElitePopulationSize", 
                                                           SchedulerRunId, 2, 50, MessageKeys.SchedulerInvalidElitePopulationSize, 
                                                           (int)MessageKeys.SchedulerInvalidElitePopulationSize);
        }

        // Rates are compared with a 1e-12 tolerance, so a stored 0.1000000000001 still passes the
        // 0.1 limit while 0.11 does not.
        double probabilityOfMutation = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_MutationRate", SchedulerRunId, 
                                                                 0.0, 0.1, MessageKeys.SchedulerInvalidMutationRate, 
                                                                 (int)MessageKeys.SchedulerInvalidMutationRate);

        // Elite mate rate allows up to 0.2, twice the mutation limit.
        double probabilityOfEliteMate = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_EliteMateRate", SchedulerRunId, 
                                                                  0.0, 0.2, MessageKeys.SchedulerInvalidEliteMateRate, 
                                                                  (int)MessageKeys.SchedulerInvalidEliteMateRate);

        if (geneticAlgorithmBase != null)
        {
            if (geneticAlgorithmBase.RandomSeed != randomSeed)
            {
                geneticAlgorithmBase.RandomSeed = randomSeed;
            }

            geneticAlgorithmBase.TopSolutionsToKeep = solutionsToKeep;
            
            if (!updating)
            {
                geneticAlgorithmBase.PopulationSize = populationSize; 
                geneticAlgorithmBase.ElitePopulationSize = elitePopulationSize;
            }

            geneticAlgorithmBase.ProbabilityOfMutation = probabilityOfMutation;
            geneticAlgorithmBase.ProbabilityOfEliteMate = probabilityOfEliteMate;
        }
    }

    /// <summary>
    /// Reads the simple algorithm's options: 1 to 20 cross-over points, creep rate 0 to 0.1,
    /// creep-down rate 0.3 to 0.7, cross-over rate 0.5 to 1.0, tournament rate 0.7 to 1.0 and 10 to
    /// 5000 generations, all inclusive. Invalid values are still assigned.
    /// </summary>
    void LoadSimpleGeneticAlgorithmOptions(GeneticAlgorithmBase geneticAlgorithmBase, int maximumTrials, int maximumNonImprovementGenerations)
    {
        int numberOfCrossOverPoints = GetInt32ValueWithinRange("SchedulerRun", "SchedulerRun_CrossOverPoints", 
                                                               SchedulerRunId, 1, 20, 
                                                               MessageKeys.SchedulerInvalidCrossOverPoints, (int)MessageKeys.SchedulerInvalidCrossOverPoints);

        double probabilityOfCreepingMutations = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_CreepRate", 
                                                                          SchedulerRunId, 0.0, 0.1, MessageKeys.SchedulerInvalidCreepUpRate, 
                                                                          (int)MessageKeys.SchedulerInvalidCreepUpRate);

        // Unlike the other rates, the creep-down probability has a lower limit above 0; 0.2 is
        // reported.
        double probabilityOfCreepingDown = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_CreepDownRate", 
                                                                     SchedulerRunId, 0.3, 0.7, MessageKeys.SchedulerInvalidCreepDownRate, 
                                                                     (int)MessageKeys.SchedulerInvalidCreepDownRate);

        double probabilityOfCrossOver = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_CrossOverRate", SchedulerRunId, 
                                                                  0.5, 1.0, MessageKeys.SchedulerInvalidCrossOverRate, 
                                                                  (int)MessageKeys.SchedulerInvalidCrossOverRate);

        double probabilityFittestWinsTournament = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_TournamentRate", 
                                                                            SchedulerRunId, 0.7, 1.0, MessageKeys.SchedulerInvalidTournamentRate, 
                                                                            (int)MessageKeys.SchedulerInvalidTournamentRate);

        int maximumGenerations = GetInt32ValueWithinRange("SchedulerRun", "SchedulerRun_MaximumGenerations",
                                                          SchedulerRunId, 10, 5000, MessageKeys.SchedulerInvalidMaximumGenerations, 
                                                          (int)MessageKeys.SchedulerInvalidMaximumGenerations);

        if (geneticAlgorithmBase != null)
        {
            // The cast throws InvalidCastException when the algorithm does not derive from
            // SimpleGeneticAlgorithmBase.
            SimpleGeneticAlgorithmBase simpleGeneticAlgorithmBase = (SimpleGeneticAlgorithmBase)geneticAlgorithmBase;

            simpleGeneticAlgorithmBase.NumberOfCrossOverPoints = numberOfCrossOverPoints;
            simpleGeneticAlgorithmBase.ProbabilityOfCreepingMutations = probabilityOfCreepingMutations;
            simpleGeneticAlgorithmBase.ProbabilityOfCreepingDown = probabilityOfCreepingDown;
            simpleGeneticAlgorithmBase.ProbabilityOfCrossOver = probabilityOfCrossOver;
            simpleGeneticAlgorithmBase.ProbabilityFittestWinsTournament = probabilityFittestWinsTournament;
            // Stopping criteria combine the generation limit read here with the trial and
            // non-improvement limits the caller validated.
            simpleGeneticAlgorithmBase.StoppingCriteria.MaximumGenerations = maximumGenerations;
            simpleGeneticAlgorithmBase.StoppingCriteria.MaximumTrials = maximumTrials;
            simpleGeneticAlgorithmBase.StoppingCriteria.NumberOfNonImprovementGenerations = maximumNonImprovementGenerations;
        }
    }

    /// <summary>
    /// Reads the fast messy options: cut rate 0.005 to 0.2, splice rate 0.3 to 1.0 and 1 to 100
    /// eras, all inclusive; the trial and non-improvement limits come from the caller.
    /// </summary>
    void LoadFastMessyGeneticAlgorithmOptions(GeneticAlgorithmBase geneticAlgorithmBase, int maximumTrials, int maximumNonImprovementGenerations)
    {
        double probabilityOfCut = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_CutRate", SchedulerRunId, 0.005, 0.2, 
                                                            MessageKeys.SchedulerInvalidCutRate, (int)MessageKeys.SchedulerInvalidCutRate);

        double probabilityOfSplice = GetDoubleValueWithinRange("SchedulerRun", "SchedulerRun_SpliceRate", SchedulerRunId, 
                                                               0.3, 1.0, MessageKeys.SchedulerInvalidSpliceRate, 
                                                               (int)MessageKeys.SchedulerInvalidSpliceRate);
        
        int maximumEras = GetInt32Value("SchedulerRun", "SchedulerRun_MaximumEras", SchedulerRunId);

        if (maximumEras < 1)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidMaximumEras, 
                            (int)MessageKeys.SchedulerInvalidMaximumEras);
        }
        else if (maximumEras > 100)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidMaximumEras, 
                            (int)MessageKeys.SchedulerInvalidMaximumEras);
        }

        if (geneticAlgorithmBase != null)
        {
            // The cast throws InvalidCastException when the algorithm does not derive from
            // FastMessyGeneticAlgorithmBase.
            FastMessyGeneticAlgorithmBase fastMessyGeneticAlgorithmBase = (FastMessyGeneticAlgorithmBase)geneticAlgorithmBase;

            fastMessyGeneticAlgorithmBase.ProbabilityOfCut = probabilityOfCut;
            fastMessyGeneticAlgorithmBase.ProbabilityOfSplice = probabilityOfSplice;

            // Eras take the place that generations hold in the simple algorithm's stopping
            // criteria.
            fastMessyGeneticAlgorithmBase.StoppingCriteria.MaximumNumberOfEras = maximumEras;
            fastMessyGeneticAlgorithmBase.StoppingCriteria.MaximumTrials = maximumTrials;
            fastMessyGeneticAlgorithmBase.StoppingCriteria.NumberOfNonImprovementGenerations = maximumNonImprovementGenerations;
        }
    }

    /// <summary>
    /// Loads one decision per included row of the run's pump decision collection. It clears the
    /// pump set shared with LoadPumpStationDecisions, so it must run before that method in every
    /// pass; the parameterized flag only reaches fixed speed decisions.
    /// </summary>
    void LoadPumpDecisions(bool useParameterizedDecision)
    {
        if(m_loadedPumpDecisionElements == null)
        {
            m_loadedPumpDecisionElements = new Dictionary<int, int>();
        }
        
        // Clearing matters on the parameterized reload: without it every pump from the first pass
        // would be reported as a duplicate.
        LoadedPumpDecisionElements.Clear();

        ICollectionFieldListManager runPumpDecisionsCollection = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", "RunPumpDecisionsCollection", SchedulerRunId);

        for (int collectionIndex = 0; collectionIndex < runPumpDecisionsCollection.Count; ++collectionIndex)
        {
            if ((bool)runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_IncludeInOptimization").GetValue(collectionIndex))
            {
                int runPumpDecisionId = SchedulerRunId;
                object pumpDecisionIdValue = runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_PumpDecisionID").GetValue(collectionIndex);

                int pumpDecisionId = 0;

                if (pumpDecisionIdValue != null)
                {
                    pumpDecisionId = (int)pumpDecisionIdValue;

                    // An ID that does not name a valid support element is reset to 0, so the row
                    // adds no decision below.
                    if (!NumericalEngineInput.IsValidElementID(ModelingElementType.Support, pumpDecisionId))
                    {
                        ValidationError((runPumpDecisionId != 0 ? runPumpDecisionId : pumpDecisionId), MessageKeys.SchedulerInvalidPumpDecisionReference, (int)MessageKeys.SchedulerInvalidPumpDecisionReference);

                        pumpDecisionId = 0;
                    }
                }
                else
                {
                    ValidationError(runPumpDecisionId, MessageKeys.SchedulerUndefinedPumpDecisionReference, (int)MessageKeys.SchedulerUndefinedPumpDecisionReference);
                }

                // Rows without a usable decision ID add nothing; their error has already been
                // recorded against the run.
                if (pumpDecisionId != 0)
                {
                    LoadPumpDecision(useParameterizedDecision, runPumpDecisionsCollection, pumpDecisionId, collectionIndex);
                }
            }
        }
    }

    /// <summary>
    /// Loads the decision in one collection row. Timing is converted to seconds and validated
    /// first, but the pump is still registered and checked for constant power when timing fails;
    /// only adding the decision needs valid timing, and an unknown decision type is reported
    /// whatever the timing.
    /// </summary>
    void LoadPumpDecision(bool useParameterizedDecision, ICollectionFieldListManager runPumpDecisionsCollection, int pumpDecisionId, int index)
    {
        object timeFromStartValue = runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_TimeFromStart").GetValue(index);
        int timeFromStart = NumericalEngineInput.GetEngineTimeValueInSeconds(timeFromStartValue);

        object durationValue = runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_Duration").GetValue(index);
        int duration = NumericalEngineInput.GetEngineTimeValueInSeconds(durationValue);

        bool validTiming = ValidateTimeFromStartAndDurationForPumpDecision(pumpDecisionId, timeFromStart, duration);
        
        // A missing pump reference reads as 0; such a decision, or one whose pump is not a valid
        // physical element, adds nothing here.
        int pumpId = SafeGetInt32Value("SchedulerPumpDecision", "SchedulerPumpDecision_PumpID", pumpDecisionId);

        if (pumpId != 0 && NumericalEngineInput.IsValidElementID(ModelingElementType.Physical, pumpId))
        {
            if (m_loadedPumpDecisionElements == null) m_loadedPumpDecisionElements = new System.Collections.Generic.Dictionary<int, int>();

            // A pump already claimed, by an earlier row or by a station decision in a previous
            // call, records a duplicate error against the study; loading of the row continues.
            if (!m_loadedPumpDecisionElements.ContainsKey(pumpId))
            {
                LoadedPumpDecisionElements.Add(pumpId, 0);
            }
            else
            {
                ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicatePumpDecisionReference, (int)MessageKeys.SchedulerDuplicatePumpDecisionReference);
            }

            int domainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(pumpId);
            string pumpLabel = GetDomainElementLabel(pumpId, domainElementTypeId);
            
            // Decisions on pumps whose definition is of constant power type are reported as
            // errors.
            EnsurePumpIsNotConstantPower(pumpId, domainElementTypeId);

            // PumpDecisionType is read per row, so one run can mix fixed and variable speed
            // decisions.
            int pumpDecisionType = (int)runPumpDecisionsCollection.Field("PumpDecisionType").GetValue(index);

            switch (pumpDecisionType)
            {
                case (int)SchedulerPumpDecisionTypeEnum.FixedSpeed:
                    if (validTiming) LoadFixedSpeedPumpDecision(useParameterizedDecision, pumpLabel, domainElementTypeId, pumpId, timeFromStart, duration);
                    break;
                case (int)SchedulerPumpDecisionTypeEnum.VariableSpeed:
                    if (validTiming) LoadVariableSpeedPumpDecision(pumpLabel, domainElementTypeId, pumpId, timeFromStart, duration, runPumpDecisionsCollection, index);
                    break;
                default:
                    ValidationError(m_schedulerRunId, MessageKeys.SchedulerUndefinedPumpDecisionType, (int)MessageKeys.SchedulerUndefinedPumpDecisionType, "PumpDecisionType");
                    break;
            }
        }
    }

    /// <summary>
    /// Standard pumps use the overload without lag pumps; any other element type passes its lag
    /// pump count from GetNumberOfLagPumpsFor.
    /// </summary>
    void LoadFixedSpeedPumpDecision(bool useParameterizedDecision, string pumpLabel, int domainElementTypeId, int pumpId, int timeFromStart, int duration)
    {
        if (domainElementTypeId == StandardPumpElementTypeId)
        {
            ProblemDefinition.AddFixedSpeedPumpDecision(useParameterizedDecision, pumpId, pumpLabel, timeFromStart, duration);
        }
        else
        {
            ProblemDefinition.AddFixedSpeedPumpDecision(useParameterizedDecision, pumpId, GetNumberOfLagPumpsFor(pumpId), 
                                                        pumpLabel, timeFromStart, duration);
        }
    }

    /// <summary>
    /// Reads the row's maximum and minimum speed, increment and allow-off flag, validates them
    /// against the pump, then adds the decision. The decision is added even when the speed settings
    /// failed, since errors only stop the load at the final throw.
    /// </summary>
    void LoadVariableSpeedPumpDecision(string pumpLabel, int domainElementTypeId, int pumpId, int timeFromStart, int duration, ICollectionFieldListManager runPumpDecisionsCollection, int index)
    {
        double maximumSpeed = (double)runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_MaximumSpeed").GetValue(index);
        double minimumSpeed = (double)runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_MinimumSpeed").GetValue(index);
        double speedIncrement = (double)runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_SpeedIncrement").GetValue(index);
        bool allowOff = (bool)runPumpDecisionsCollection.Field("RunPumpDecisionsCollection_AllowOff").GetValue(index);

        SpeedSettings speedSettings = new SpeedSettings(maximumSpeed, minimumSpeed, speedIncrement, allowOff);

        // SpeedSettings is built before validation because the list length check reads its
        // SpeedValueList.
        ValidateSpeedSettings(speedSettings, maximumSpeed, minimumSpeed, pumpId);

        if (domainElementTypeId == StandardPumpElementTypeId)
        {
            ProblemDefinition.AddVariableSpeedPumpDecision(pumpId, pumpLabel, timeFromStart, duration, speedSettings);
        }
        else
        {
            ProblemDefinition.AddVariableSpeedPumpDecision(pumpId, GetNumberOfLagPumpsFor(pumpId), pumpLabel, timeFromStart, 
                                                           duration, speedSettings);
        }
    }

    /// <summary>
    /// Loads the run's included pump station decisions, then checks that at least one pump was
    /// claimed. It does not clear the shared pump set, so pumps claimed by LoadPumpDecisions in the
    /// same pass stay claimed, and a pump named both alone and through its station is a duplicate.
    /// </summary>
    void LoadPumpStationDecisions()
    {
        ICollectionFieldListManager runPumpStationDecisionsCollection = 
            (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", 
                                                                                     "RunPumpStationDecisionsCollection", SchedulerRunId);

        for (int collectionIndex = 0; collectionIndex < runPumpStationDecisionsCollection.Count; ++collectionIndex)
        {
            if ((bool)runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_IncludeInOptimization").GetValue(collectionIndex))
            {
                int runPumpStationDecisionId = SchedulerRunId;

                object pumpStationDecisionIdValue = runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_PumpStationDecisionID").GetValue(collectionIndex);

                int pumpStationDecisionId = 0;

                if (pumpStationDecisionIdValue != null)
                {
                    pumpStationDecisionId = (int)pumpStationDecisionIdValue;

                    if (!NumericalEngineInput.IsValidElementID(ModelingElementType.Support, pumpStationDecisionId))
                    {
                        ValidationError((runPumpStationDecisionId != 0 ? runPumpStationDecisionId : pumpStationDecisionId), 
                                        MessageKeys.SchedulerInvalidPumpStationDecisionReference, (int)MessageKeys.SchedulerInvalidPumpStationDecisionReference);

                        pumpStationDecisionId = 0;
                    }
                }
                else
                {
                    ValidationError(runPumpStationDecisionId, MessageKeys.SchedulerUndefinedPumpStationDecisionReference, 
                                    (int)MessageKeys.SchedulerUndefinedPumpStationDecisionReference);
                }

                if (pumpStationDecisionId != 0)
                {
                    LoadPumpStationDecision(runPumpStationDecisionsCollection, pumpStationDecisionId, collectionIndex);
                }
            }
        }

        if(m_loadedPumpDecisionElements == null) m_loadedPumpDecisionElements = new System.Collections.Generic.Dictionary<int, int>();

        // Counted after both decision loaders have run, so the error is recorded only when neither
        // kind claimed a pump. A run with one station decision over a station of three pumps
        // passes with a count of 3.
        if (m_loadedPumpDecisionElements.Count == 0)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerNoPumpDecisionsDefined, 
                            (int)MessageKeys.SchedulerNoPumpDecisionsDefined);
        }
    }

    /// <summary>
    /// Loads one pump station decision as one group decision per pump definition among the
    /// station's pumps. Every pump is claimed in the shared set and checked for constant power;
    /// decisions are added only when the timing is valid and the decision type is known.
    /// </summary>
    void LoadPumpStationDecision(ICollectionFieldListManager runPumpStationDecisionsCollection, int pumpStationDecisionId, int index)
    {
        object timeFromStartValue = runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_TimeFromStart").GetValue(index);
        int timeFromStart = NumericalEngineInput.GetEngineTimeValueInSeconds(timeFromStartValue);

        object durationValue = runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_Duration").GetValue(index);
        int duration = NumericalEngineInput.GetEngineTimeValueInSeconds(durationValue);

        bool validTiming = ValidateTimeFromStartAndDurationForPumpDecision(pumpStationDecisionId, timeFromStart, duration);

        // Returns early when the station reference is bad; GetPumpStationIdFor has already
        // recorded the error.
        int pumpStationId = GetPumpStationIdFor(pumpStationDecisionId);
        if (pumpStationId == 0)
        {
            return;
        }

        string pumpStationLabel = GetDomainElementLabel(pumpStationId, NumericalEngineInput.GetDomainElementTypeID(pumpStationId));

        HmIDCollection pumpStationPumpIDs = GetPumpIDsForPumpStation(pumpStationId);
        for (int pumpIndex = 0; pumpIndex < pumpStationPumpIDs.Count; ++pumpIndex)
        {
            int pumpId = pumpStationPumpIDs[pumpIndex];

            // Pumps already claimed record a duplicate error against the study; the station
            // decision still goes on.
            if (!LoadedPumpDecisionElements.ContainsKey(pumpId))
            {
                LoadedPumpDecisionElements.Add(pumpId, 0);
            }
            else
            {
                ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicatePumpDecisionReference, (int)MessageKeys.SchedulerDuplicatePumpDecisionReference);
            }

            EnsurePumpIsNotConstantPower(pumpId, NumericalEngineInput.GetDomainElementTypeID(pumpId));
        }

        Dictionary<int, HmIDCollection> pumpDefinitionMap = new Dictionary<int, HmIDCollection>();
        // Pumps 21 and 22 on definition 7 with pump 23 on definition 8 give the groups 7: [21, 22]
        // and 8: [23], which become two group decisions.
        AddPumpIDsByPumpDefinition(pumpDefinitionMap, pumpStationPumpIDs);

        int pumpDecisionType = (int)runPumpStationDecisionsCollection.Field("PumpDecisionType").GetValue(index);

        // The decision type is checked once for the whole station rather than once per group.
        if (pumpDecisionType != (int)SchedulerPumpDecisionTypeEnum.FixedSpeed && pumpDecisionType != (int)SchedulerPumpDecisionTypeEnum.VariableSpeed)
        {
            ValidationError(m_schedulerRunId, MessageKeys.SchedulerUndefinedPumpDecisionType, (int)MessageKeys.SchedulerUndefinedPumpDecisionType, "PumpDecisionType");
        }
        else if (validTiming)
        {
            // Each group gets its own decision with the same start and duration; variable speed
            // groups each re-read the same row's speed settings.
            foreach (KeyValuePair<int, HmIDCollection> pumpDefinitionGroup in pumpDefinitionMap)
            {
                if (pumpDecisionType == (int)SchedulerPumpDecisionTypeEnum.FixedSpeed)
                {
                    LoadFixedSpeedPumpStationDecision(pumpStationId, pumpDefinitionGroup.Key, pumpStationLabel, pumpDefinitionGroup.Value, 
                                                      timeFromStart, duration);
                }
                else
                {
                    LoadVariableSpeedPumpStationDecision(pumpStationId, pumpDefinitionGroup.Key, pumpStationLabel, pumpDefinitionGroup.Value, 
                                                         timeFromStart, duration, runPumpStationDecisionsCollection, index);
                }
            }
        }
    }

    /// <summary>
    /// Fixed speed groups pass null speed settings, which LoadPumpStationDecisionCore takes as the
    /// fixed speed case.
    /// </summary>
    void LoadFixedSpeedPumpStationDecision(int pumpStationID, int pumpDefinitionID, string pumpStationLabel,
                                           HmIDCollection pumpIDs, int startTime, int duration)
    {
        LoadPumpStationDecisionCore(pumpStationID, pumpDefinitionID, pumpStationLabel, pumpIDs, startTime, duration, null);
    }

    /// <summary>
    /// Speed settings are validated against the station ID, not a pump. Since this runs once per
    /// definition group, a bad row records the same errors once for each group of the station.
    /// </summary>
    void LoadVariableSpeedPumpStationDecision(int pumpStationID, int pumpDefinitionID, string pumpStationLabel,
                                              HmIDCollection pumpIDs, int startTime, int duration, 
                                              ICollectionFieldListManager runPumpStationDecisionsCollection, int index)
    {
        double maximumSpeed = (double)runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_MaximumSpeed").GetValue(index);
        double minimumSpeed = (double)runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_MinimumSpeed").GetValue(index);
        double speedIncrement = (double)runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_SpeedIncrement").GetValue(index);
        bool allowOff = (bool)runPumpStationDecisionsCollection.Field("RunPumpStationDecisionsCollection_AllowOff").GetValue(index);

        SpeedSettings speedSettings = new SpeedSettings(maximumSpeed, minimumSpeed, speedIncrement, allowOff);

        ValidateSpeedSettings(speedSettings, maximumSpeed, minimumSpeed, pumpStationID);

        LoadPumpStationDecisionCore(pumpStationID, pumpDefinitionID, pumpStationLabel, pumpIDs, startTime, duration, speedSettings);
    }

    /// <summary>
    /// Adds one group decision for the pumps sharing a definition. Pump batteries in the group are
    /// found by element type and taken out of pumpIDs, which shrinks the collection the caller
    /// passed; the decision gets the remaining pumps plus a battery flag, the battery ID and its
    /// lag pump count.
    /// </summary>
    void LoadPumpStationDecisionCore(int pumpStationID, int pumpDefinitionID, string pumpStationLabel,
                                     HmIDCollection pumpIDs, int startTime, int duration, SpeedSettings speedSettings)
    {
        int pumpBatteryID = 0;
        bool hasPumpBattery = false;
        int numberOfLagPumps = 0;
        string pumpDefinitionLabel = string.Empty;

        List<int> pumpBatteryIDs = new List<int>();

        for (int i = 0; i < pumpIDs.Count; ++i)
        {
            if (NumericalEngineInput.GetDomainElementTypeID(pumpIDs[i]) == VariableSpeedPumpBatteryElementTypeId)
            {
                pumpBatteryID = pumpIDs[i];

                // A second battery in the same group records an error against the station;
                // pumpBatteryID and the lag pump count then hold the values of the last battery
                // found.
                if (hasPumpBattery)
                {
                    ValidationError(pumpStationID, MessageKeys.SchedulerMultipleValidPSPumpDecisions, 
                                    (int)MessageKeys.SchedulerMultipleValidPSPumpDecisions);
                }

                hasPumpBattery = true;
                pumpBatteryIDs.Add(pumpBatteryID);

                numberOfLagPumps = GetNumberOfLagPumpsFor(pumpBatteryID);
            }
        }

        for (int i = 0; i < pumpBatteryIDs.Count; ++i)
        {
            // Removal runs after the scan, because removing while scanning by index would skip the
            // pump that moved into the removed slot.
            pumpIDs.Remove(pumpBatteryIDs[i]);
        }

        pumpDefinitionLabel = GetSupportElementLabel(pumpDefinitionID, 0);

        // The decision label joins the station label and the definition label through the
        // SchedulerPumpGroupDecisionLabel text.
        string pumpStationDecisionLabel = TextManager.Current["SchedulerPumpGroupDecisionLabel", new string[] { pumpStationLabel , pumpDefinitionLabel}];

        // Null speed settings mean a fixed speed group decision.
        if (speedSettings == null)
        {
            ProblemDefinition.AddFixedSpeedPumpGroupDecision(pumpStationID, pumpDefinitionID, pumpStationDecisionLabel, 
                                                             pumpIDs, hasPumpBattery, pumpBatteryID, 
                                                             numberOfLagPumps, startTime, duration);
        }
        else
        {
            ProblemDefinition.AddVariableSpeedPumpGroupDecision(pumpStationID, pumpDefinitionID, pumpStationDecisionLabel, 
                                                                pumpIDs, hasPumpBattery, pumpBatteryID, numberOfLagPumps, 
                                                                startTime, duration, speedSettings);
        }
    }

    /// <summary>
    /// Records an error for each rule broken, so several can fire at once: minimum below maximum,
    /// minimum above 0, maximum below 10, at least two speed values with a nonzero increment, and
    /// at most 50 values, or 1000 during unit tests. Example: minimum 0 and maximum 12 records at
    /// least the minimum and maximum speed errors.
    /// </summary>
    void ValidateSpeedSettings(SpeedSettings speedSettings, double maximumSpeed, double minimumSpeed, int pumpId)
    {
        if (minimumSpeed >= maximumSpeed)
        {
            ValidationError(pumpId, MessageKeys.SchedulerInvalidMinimumToMaximumSpeed, (int)MessageKeys.SchedulerInvalidMinimumToMaximumSpeed);
        }

        if (minimumSpeed <= 0.0)
        {
            ValidationError(pumpId, MessageKeys.SchedulerInvalidMinimumSpeed, 
                            (int)MessageKeys.SchedulerInvalidMinimumSpeed);
        }

        if (maximumSpeed >= 10.0)
        {
            ValidationError(pumpId, MessageKeys.SchedulerInvalidMaximumSpeed, 
                            (int)MessageKeys.SchedulerInvalidMaximumSpeed);
        }

        // A zero increment is reported even when the list holds enough values.
        if ((speedSettings.SpeedValueList.Length < 2) || (speedSettings.SpeedIncrement == 0.0))
        {
            ValidationError(pumpId, MessageKeys.SchedulerInvalidSpeedValueList, 
                            (int)MessageKeys.SchedulerInvalidSpeedValueList);
        }

        const int SpeedValueListCountThreshold = 50;
        // Unit test runs raise the cap on the number of speed values from 50 to 1000.
        int speedValueListCountThreshold = TestUnitPermission.IsTestUnitRunning() ? 1000 : SpeedValueListCountThreshold;

        if (speedSettings.SpeedValueList.Length > speedValueListCountThreshold)
        {
            ValidationError(pumpId, MessageKeys.SchedulerTooManySpeedValues, 
                            (int)MessageKeys.SchedulerTooManySpeedValues);
        }
    }

    /// <summary>
    /// Checks a decision's start and length against the extended period settings and returns false
    /// if any rule fails, recording one error per failure. Start must be 0 or more and duration
    /// above 0, both must be whole multiples of the hydraulic time step, and their sum must not
    /// pass the simulation duration.
    /// </summary>
    bool ValidateTimeFromStartAndDurationForPumpDecision(int pumpDecisionId, int timeFromStart, int duration)
    {
        bool validTiming = true;
        if (timeFromStart < 0)
        {
            ValidationError(pumpDecisionId, MessageKeys.SchedulerInvalidPumpDecisionTimeFromStart, 
                            (int)MessageKeys.SchedulerInvalidPumpDecisionTimeFromStart);

            validTiming = false;
        }

        if (duration <= 0)
        {
            ValidationError(pumpDecisionId, MessageKeys.SchedulerInvalidPumpDecisionDuration, 
                            (int)MessageKeys.SchedulerInvalidPumpDecisionDuration);

            validTiming = false;
        }

        string engineAlternativeType = "EpaNetEngine";

        // Both values are read from the engine again for every decision rather than taken from the
        // schedule definition.
        int eps_duration = NumericalEngineInput.GetEngineTimeValueInSeconds(engineAlternativeType, "EpsType_Duration");
        int eps_hydraulicTimeStep = NumericalEngineInput.GetEngineTimeValueInSeconds(engineAlternativeType, "EpsType_HydraulicTimeStep");

        int modTime = 0;

        // A start of 0 is aligned with any step, so its remainder test is skipped.
        if (timeFromStart != 0)
        {
            // With a 3600 second step a start of 7200 leaves remainder 0 and passes, while a start
            // of 5400 leaves 1800 and fails.
            Math.DivRem(timeFromStart, eps_hydraulicTimeStep, out modTime);

            if (modTime != 0)
            {
                ValidationError(pumpDecisionId, MessageKeys.SchedulerInvalidPumpDecisionTimeFromStart, 
                                (int)MessageKeys.SchedulerInvalidPumpDecisionTimeFromStart);

                validTiming = false;
            }
        }

        // Duration is always tested: 7200 passes with a 3600 second step, 5400 does not.
        Math.DivRem(duration, eps_hydraulicTimeStep, out modTime);
        if (modTime != 0)
        {
            ValidationError(pumpDecisionId, MessageKeys.SchedulerInvalidPumpDecisionDuration, 
                            (int)MessageKeys.SchedulerInvalidPumpDecisionDuration);

            validTiming = false;
        }

        // With an 86400 second simulation, start 82800 plus duration 7200 gives 90000 and fails;
        // start 79200 plus 7200 ends exactly at 86400 and passes.
        if (timeFromStart + duration > eps_duration)
        {
            ValidationError(pumpDecisionId, MessageKeys.SchedulerInvalidPumpDecisionTiming, 
                            (int)MessageKeys.SchedulerInvalidPumpDecisionTiming);

            validTiming = false;
        }

        return validTiming;
    }

    /// <summary>
    /// Records an error when the pump's definition is of constant power type. Standard pumps read
    /// Physical_PumpDefinitionID and every other type is read as a pump battery through
    /// Physical_VspbDefinition; a missing, zero or invalid definition passes without an error here.
    /// </summary>
    void EnsurePumpIsNotConstantPower(int pumpId, int domainElementTypeId)
    {
        if (domainElementTypeId == StandardPumpElementTypeId)
        {
            object pumpDefinitionIdValue = NumericalEngineInput.GetDomainElementValue("Physical", "StandardPump", "Physical_PumpDefinitionID", pumpId);
            int pumpDefinitionID = pumpDefinitionIdValue != null ? (int)pumpDefinitionIdValue : 0;

            if (pumpDefinitionID != 0)
            {
                if (NumericalEngineInput.IsValidElementID(ModelingElementType.Support, pumpDefinitionID))
                {
                    if ((PumpDefinitionTypeEnum)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "PumpDefinitionType", pumpDefinitionID) == PumpDefinitionTypeEnum.ConstantPower)
                    {
                        ValidationError(pumpId, MessageKeys.SchedulerInvalidConstantPowerPumpReference, (int)MessageKeys.SchedulerInvalidConstantPowerPumpReference);
                    }
                }
            }
        }
        else
        {
            object pumpDefinitionIdValue = NumericalEngineInput.GetDomainElementValue("Physical", "VariableSpeedPumpBattery", "Physical_VspbDefinition", pumpId);
            int pumpDefinitionID = pumpDefinitionIdValue != null ? (int)pumpDefinitionIdValue : 0;

            if (pumpDefinitionID != 0)
            {
                if (NumericalEngineInput.IsValidElementID(ModelingElementType.Support, pumpDefinitionID))
                {
                    if ((PumpDefinitionTypeEnum)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "PumpDefinitionType", pumpDefinitionID) == PumpDefinitionTypeEnum.ConstantPower)
                    {
                        ValidationError(pumpId, MessageKeys.SchedulerInvalidConstantPowerPumpReference, (int)MessageKeys.SchedulerInvalidConstantPowerPumpReference);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the four constraint kinds in a fixed order and requires at least one constrained
    /// element of any kind. Each loader sets m_atLeastOneConstraintLoaded when its own set is
    /// non-empty, so the flag is reset first to drop a result from an earlier call.
    /// </summary>
    void LoadConstraints()
    {
        m_atLeastOneConstraintLoaded = false;

        LoadPressureConstraints();
        LoadVelocityConstraints();
        LoadPumpStartConstraints();
        LoadTankConstraints();

        if (!m_atLeastOneConstraintLoaded)
        {
            // Reported against the study, since constraints belong to the study rather than the
            // run.
            ValidationError(m_schedulerStudyId, MessageKeys.SchedulerNoConstraintsDefined, (int)MessageKeys.SchedulerNoConstraintsDefined);
        }  
    }

    /// <summary>
    /// Scans every pressure constraint element in the model, keeps those of this study and adds one
    /// constraint per valid node, with either its own bounds or the study's. Study bounds are read
    /// and checked once, before the loop, even when no constraint uses them.
    /// </summary>
    void LoadPressureConstraints()
    {
        if(m_loadedPressureConstraintElements == null)
        {
            m_loadedPressureConstraintElements = new Dictionary<int, int>();
        }

        LoadedPressureConstraintElements.Clear();

        HmIDCollection schedulerPressureConstraintIDs = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerPressureConstraint");

        double studyMinimumPressure = GetDoubleValue("SchedulerStudy", "SchedulerStudy_MinimumPressure", m_schedulerStudyId, UnitIndex.Pressure);
        double studyMaximumPressure = GetDoubleValue("SchedulerStudy", "SchedulerStudy_MaximumPressure", m_schedulerStudyId, UnitIndex.Pressure);

        // Minimum must be strictly below maximum; equal bounds are reported too.
        if (studyMinimumPressure >= studyMaximumPressure)
        {
            ValidationError(SchedulerRunId, MessageKeys.SchedulerInvalidPressureBoundsNode, (int)MessageKeys.SchedulerInvalidPressureBoundsNode);
        }

        for (int index = 0; index < schedulerPressureConstraintIDs.Count; ++index)
        {
            int schedulerPressureConstraintID = schedulerPressureConstraintIDs[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerPressureConstraint", "SchedulerPressureConstraint_SchedulerStudyID", schedulerPressureConstraintID);
            // A null parent study ID is compared as 0.
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId)
            {
                object nodeIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerPressureConstraint", "SchedulerPressureConstraint_NodeID", schedulerPressureConstraintID);
                int nodeId = ValidateReferencedElement(nodeIdReference, ModelingElementType.Physical, schedulerPressureConstraintID, 
                                                           MessageKeys.SchedulerInvalidPressureConstraintNodeReference,
                                                           (int)MessageKeys.SchedulerInvalidPressureConstraintNodeReference, 
                                                           MessageKeys.SchedulerUndefinedPressureConstraintNodeReference,
                                                           (int)MessageKeys.SchedulerUndefinedPressureConstraintNodeReference);
                // Node 0 means the reference failed and an error was recorded, so no constraint is
                // added.
                if (nodeId != 0)
                {
                    if (!m_loadedPressureConstraintElements.ContainsKey(nodeId))
                    {
                        m_loadedPressureConstraintElements.Add(nodeId, 0);
                    }
                    else
                    {
                        // A duplicate node is reported but still receives another constraint
                        // below.
                        ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicatePressureConstraintReference, (int)MessageKeys.SchedulerDuplicatePressureConstraintReference);
                    }

                    int nodeDomainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(nodeId);

                    string nodeLabel = (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Physical, nodeDomainElementTypeId, nodeId);

                    // With overrides, the constraint's own bounds replace the study bounds and are
                    // checked the same way, with errors owned by the run.
                    if (GetBooleanValue("SchedulerPressureConstraint", "SchedulerPressureConstraint_OverrideDefaults", schedulerPressureConstraintID))
                    {
                        double minimumPressure = GetDoubleValue("SchedulerPressureConstraint", "SchedulerPressureConstraint_MinimumPressure", schedulerPressureConstraintID, UnitIndex.Pressure);
                        double maximumPressure = GetDoubleValue("SchedulerPressureConstraint", "SchedulerPressureConstraint_MaximumPressure", schedulerPressureConstraintID, UnitIndex.Pressure);

                        if (minimumPressure >= maximumPressure)
                        {
                            ValidationError(m_schedulerRunId, MessageKeys.SchedulerInvalidPressureBoundsConstraint, (int)MessageKeys.SchedulerInvalidPressureBoundsConstraint);
                        }

                        ProblemDefinition.AddPressureConstraint(nodeId, nodeLabel, minimumPressure, maximumPressure);
                    }
                    else
                    {
                        ProblemDefinition.AddPressureConstraint(nodeId, nodeLabel, studyMinimumPressure, studyMaximumPressure);
                    }
                }
            }
        }

        if (m_loadedPressureConstraintElements.Count > 0)
        {
            m_atLeastOneConstraintLoaded = true;
        }
    }

    /// <summary>
    /// Works like the pressure loader but validates the pipe reference in place: a null reference
    /// records an undefined error against the constraint, an invalid one an invalid error. The
    /// study maximum velocity must be above zero and is read before the loop, even with no
    /// constraints.
    /// </summary>
    void LoadVelocityConstraints()
    {
        if(m_loadedVelocityConstraintElements == null)
        {
            m_loadedVelocityConstraintElements = new Dictionary<int, int>();
        }

        LoadedVelocityConstraintElements.Clear();

        HmIDCollection schedulerVelocityConstraintIDs = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerVelocityConstraint");

        double studyMaximumVelocity = GetDoubleValueAboveZero("SchedulerStudy", "SchedulerStudy_MaximumVelocity", m_schedulerStudyId, UnitIndex.Velocity, MessageKeys.SchedulerInvalidStudyMaximumVelocity, (int)MessageKeys.SchedulerInvalidStudyMaximumVelocity);

        for (int index = 0; index < schedulerVelocityConstraintIDs.Count; ++index)
        {
            int schedulerVelocityConstraintID = schedulerVelocityConstraintIDs[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerVelocityConstraint", "SchedulerVelocityConstraint_SchedulerStudyID", schedulerVelocityConstraintID);
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId)
            {
                object pipeIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerVelocityConstraint", "SchedulerVelocityConstraint_PipeID", schedulerVelocityConstraintID);
                if (pipeIdReference != null)
                {
                    int pipeId = (int)pipeIdReference;

                    if (NumericalEngineInput.IsValidElementID(ModelingElementType.Physical, pipeId))
                    {
                        int pipeDomainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(pipeId);

                        string pipeLabel = (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Physical, pipeDomainElementTypeId, pipeId);

                        if(pipeId != 0)
                        {
                            if (!m_loadedVelocityConstraintElements.ContainsKey(pipeId))
                            {
                                m_loadedVelocityConstraintElements.Add(pipeId, 0);
                            }
                            else
                            {
                                ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicateVelocityConstraintReference, 
                                                (int)MessageKeys.SchedulerDuplicateVelocityConstraintReference);
                            }
                        
                            // An overridden maximum velocity must also be above zero; its error is
                            // owned by the constraint element.
                            if (GetBooleanValue("SchedulerVelocityConstraint", "SchedulerVelocityConstraint_OverrideDefaults", schedulerVelocityConstraintID))
                            {
                                double maximumVelocity = GetDoubleValueAboveZero("SchedulerVelocityConstraint", "SchedulerVelocityConstraint_MaximumVelocity", schedulerVelocityConstraintID, UnitIndex.Velocity, MessageKeys.SchedulerInvalidMaximumVelocity, (int)MessageKeys.SchedulerInvalidMaximumVelocity);
                                ProblemDefinition.AddVelocityConstraint(pipeId, pipeLabel, maximumVelocity);
                            }
                            else
                            {
                                ProblemDefinition.AddVelocityConstraint(pipeId, pipeLabel, studyMaximumVelocity);
                            }
                        }
                    }
                    else
                    {
                        // The owner falls back to the pipe ID only when the constraint ID is 0.
                        ValidationError(schedulerVelocityConstraintID != 0 ? schedulerVelocityConstraintID : pipeId, MessageKeys.SchedulerInvalidVelocityConstraintPipeReference, (int)MessageKeys.SchedulerInvalidVelocityConstraintPipeReference);
                    }
                }
                else
                {
                    ValidationError(schedulerVelocityConstraintID, MessageKeys.SchedulerUndefinedVelocityConstraintPipeReference, (int)MessageKeys.SchedulerUndefinedVelocityConstraintPipeReference);
                }
            }
        }

        if (m_loadedVelocityConstraintElements.Count > 0)
        {
            m_atLeastOneConstraintLoaded = true;
        }
    }

    /// <summary>
    /// Adds one start-count constraint per valid pump of this study, with the pump's own maximum
    /// when overridden and the study's otherwise. Neither maximum is range checked.
    /// </summary>
    void LoadPumpStartConstraints()
    {
        if(m_loadedPumpStartConstraintElements == null)
        {
            m_loadedPumpStartConstraintElements = new Dictionary<int, int>();
        }
        
        LoadedPumpStartConstraintElements.Clear();

        HmIDCollection schedulerPumpStartConstraintIDs = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerPumpStartConstraint");

        int studyMaximumPumpStarts = GetInt32Value("SchedulerStudy", "SchedulerStudy_MaximumPumpStarts", m_schedulerStudyId);

        for (int index = 0; index < schedulerPumpStartConstraintIDs.Count; ++index)
        {
            int schedulerPumpStartConstraintID = schedulerPumpStartConstraintIDs[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerPumpStartConstraint", "SchedulerPumpStartConstraint_SchedulerStudyID", schedulerPumpStartConstraintID);
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId)
            {
                object pumpIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerPumpStartConstraint", "SchedulerPumpStartConstraint_PumpID", schedulerPumpStartConstraintID);
                int pumpId = ValidateReferencedElement(pumpIdReference, ModelingElementType.Physical, schedulerPumpStartConstraintID, MessageKeys.SchedulerInvalidPumpStartConstraintPumpReference, (int)MessageKeys.SchedulerInvalidPumpStartConstraintPumpReference, MessageKeys.SchedulerUndefinedPumpStartConstraintPumpReference, (int)MessageKeys.SchedulerUndefinedPumpStartConstraintPumpReference);
                if(pumpId != 0)
                {
                    if (!m_loadedPumpStartConstraintElements.ContainsKey(pumpId))
                    {
                        m_loadedPumpStartConstraintElements.Add(pumpId, 0);
                    }
                    else
                    {
                        ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicatePumpStartConstraintReference, (int)MessageKeys.SchedulerDuplicatePumpStartConstraintReference);
                    }

                    // Only pump batteries carry lag pumps; every other pump passes 0.
                    int numberOfLagPumps = 0;

                    int pumpDomainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(pumpId);
                    if (pumpDomainElementTypeId == VariableSpeedPumpBatteryElementTypeId)
                    {
                        numberOfLagPumps = GetNumberOfLagPumpsFor(pumpId);
                    }

                    string pumpLabel = GetDomainElementLabel(pumpId, pumpDomainElementTypeId);

                    if (GetBooleanValue("SchedulerPumpStartConstraint", "SchedulerPumpStartConstraint_OverrideDefaults", schedulerPumpStartConstraintID))
                    {
                        int maximumPumpStarts = GetInt32Value("SchedulerPumpStartConstraint", "SchedulerPumpStartConstraint_MaximumPumpStarts", schedulerPumpStartConstraintID);
                        ProblemDefinition.AddPumpConstraint(pumpId, pumpLabel, maximumPumpStarts, numberOfLagPumps);
                    }
                    else
                    {
                        ProblemDefinition.AddPumpConstraint(pumpId, pumpLabel, studyMaximumPumpStarts, numberOfLagPumps);
                    }
                }
            }
        }

        if (m_loadedPumpStartConstraintElements.Count > 0)
        {
            m_atLeastOneConstraintLoaded = true;
        }
    }

    /// <summary>
    /// Adds one level constraint per valid tank of this study. Tank limits are turned into levels
    /// above the base, the desired end level may be replaced by the initial level, and seven checks
    /// compare the constraint's levels with each other and with the tank's limits, each failure
    /// owned by the tank.
    /// </summary>
    void LoadTankConstraints()
    {
        // Tanks whose operating range type equals this value store their limits as elevations; any
        // other value means they are stored as levels.
        const int ElevationOperatingRangeType = 0;

        if(m_loadedTankConstraintElements == null)
        {
            m_loadedTankConstraintElements = new Dictionary<int, int>();
        }

        LoadedTankConstraintElements.Clear();

        HmIDCollection schedulerTankConstraintIDs = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerTankConstraint");

        for (int index = 0; index < schedulerTankConstraintIDs.Count; ++index)
        {
            int schedulerTankConstraintID = schedulerTankConstraintIDs[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerTankConstraint", "SchedulerTankConstraint_SchedulerStudyID", schedulerTankConstraintID);
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId)
            {
                object tankIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerTankConstraint", "SchedulerTankConstraint_TankID", schedulerTankConstraintID);
                if (tankIdReference != null)
                {
                    int tankId = (int)tankIdReference;

                    if (NumericalEngineInput.IsValidElementID(ModelingElementType.Physical, tankId))
                    {
                        if (tankId != 0)
                        {
                            if (!m_loadedTankConstraintElements.ContainsKey(tankId))
                            {
                                m_loadedTankConstraintElements.Add(tankId, 0);
                            }
                            else
                            {
                                ValidationError(m_schedulerStudyId, 
                                                MessageKeys.SchedulerDuplicateTankConstraintReference, 
                                                (int)MessageKeys.SchedulerDuplicateTankConstraintReference);
                            }

                            int tankDomainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(tankId);

                            string tankLabel = (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Physical, tankDomainElementTypeId, tankId);

                            double minimumDesiredLevelAtEnd = 
                                GetDoubleValue("SchedulerTankConstraint", 
                                               "SchedulerTankConstraint_MinimumFinalLevel", 
                                               schedulerTankConstraintID, UnitIndex.Level);

                            bool useInitialLevel = 
                                GetBooleanValue("SchedulerTankConstraint", 
                                                "SchedulerTankConstraint_UseInitialLevel", 
                                                schedulerTankConstraintID);

                            double minimumTankLevelDuringOptimization = 
                                    GetDoubleValue("SchedulerTankConstraint", 
                                                   "SchedulerTankConstraint_MinimumLevelAllowed", 
                                                   schedulerTankConstraintID, UnitIndex.Level);
                            
                            double maximumTankLevelDuringOptimization = 
                                    GetDoubleValue("SchedulerTankConstraint", 
                                                   "SchedulerTankConstraint_MaximumLevelAllowed",
                                                   schedulerTankConstraintID, UnitIndex.Level);

                            double tankMaxLevel;
                            double tankMinLevel;
                            double tankInitialLevel;

                            int operatingType =  (int)NumericalEngineInput.GetDomainElementValue("Physical", "IdahoTank", "OperatingRangeType", tankId);
                            if (operatingType == ElevationOperatingRangeType)
                            {
                                double tankMaxElevation = NumericalEngineInput.GetDomainElementValue("Physical", "IdahoTank", "Physical_TankMaximumElevation", tankId, UnitIndex.Level);
                                double tankBaseElevation = NumericalEngineInput.GetDomainElementValue("Physical", "IdahoTank", "Physical_TankBaseElevation", tankId, UnitIndex.Level);

                                // Elevations become levels above the base. Maximum 110, minimum
                                // 102, initial 105 and base 100 give levels 10, 2 and 5.
                                tankMaxLevel = tankMaxElevation - tankBaseElevation;
                                tankMinLevel = NumericalEngineInput.GetDomainElementValue("Physical", "IdahoTank", "Physical_TankMinimumElevation", tankId, UnitIndex.Level) - tankBaseElevation;
                                tankInitialLevel = NumericalEngineInput.GetDomainElementValue("InitialSettings", "IdahoTank", "InitialSettings_TankInitialElevation", tankId, UnitIndex.Level) - tankBaseElevation;
                            }
                            else
                            {
                                // Level-based tanks are read directly in level units.
                                tankMaxLevel = NumericalEngineInput.GetDomainElementValue("Physical", "IdahoTank", "Physical_TankMaximumLevel", tankId, UnitIndex.Level);
                                tankMinLevel = NumericalEngineInput.GetDomainElementValue("Physical", "IdahoTank", "Physical_TankMinimumLevel", tankId, UnitIndex.Level);
                                tankInitialLevel = NumericalEngineInput.GetDomainElementValue("InitialSettings", "IdahoTank", "InitialSettings_TankInitialLevel", tankId, UnitIndex.Level);
                            }

                            // When set, the initial level replaces the stored end level before any
                            // check, so the checks below use the initial level.
                            if (useInitialLevel)
                            {
                                minimumDesiredLevelAtEnd = tankInitialLevel;
                            }                            
                            
                            // With tank limits 2 to 10 and initial level 5, an allowed range of 3
                            // to 9 and end level 5 passes every check, while an allowed range of 6
                            // to 9 fails only the initial-below-minimum check.
                            if (maximumTankLevelDuringOptimization < minimumDesiredLevelAtEnd)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidMaxTankLevelBelowMinDesiredTankLevel, (int)MessageKeys.SchedulerInvalidMaxTankLevelBelowMinDesiredTankLevel);
                            }

                            if (tankInitialLevel < minimumTankLevelDuringOptimization)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidInitialTankLevelBelowMinAllowableTankLevel, (int)MessageKeys.SchedulerInvalidInitialTankLevelBelowMinAllowableTankLevel);
                            }

                            if (tankInitialLevel > maximumTankLevelDuringOptimization)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidInitialTankLevelAboveMaxAllowableTankLevel, (int)MessageKeys.SchedulerInvalidInitialTankLevelAboveMaxAllowableTankLevel);
                            }

                            // The desired end level must lie within the tank's own limits, both
                            // ends included.
                            if (minimumDesiredLevelAtEnd < tankMinLevel || minimumDesiredLevelAtEnd > tankMaxLevel)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidTankLevelsAtEnd, (int)MessageKeys.SchedulerInvalidTankLevelsAtEnd);
                            }

                            if (minimumTankLevelDuringOptimization < tankMinLevel)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidMinTankLevelBelowActualMinTankLevel, (int)MessageKeys.SchedulerInvalidMinTankLevelBelowActualMinTankLevel);
                            }

                            if (maximumTankLevelDuringOptimization > tankMaxLevel)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidMaxTankLevelAboveActualMaxTankLevel, (int)MessageKeys.SchedulerInvalidMaxTankLevelAboveActualMaxTankLevel);
                            }

                            // Equal minimum and maximum allowed levels are reported as well.
                            if (minimumTankLevelDuringOptimization >= maximumTankLevelDuringOptimization)
                            {
                                ValidationError(tankId, MessageKeys.SchedulerInvalidMinToMaxTankLevels, (int)MessageKeys.SchedulerInvalidMinToMaxTankLevels);
                            }

                            // The constraint is added even when checks failed; the load stops only
                            // at the final throw.
                            ProblemDefinition.AddTankConstraint(tankId, tankLabel, minimumDesiredLevelAtEnd, 
                                                                minimumTankLevelDuringOptimization, maximumTankLevelDuringOptimization);
                        }
                    }
                    else
                    {
                        ValidationError(schedulerTankConstraintID != 0 ? schedulerTankConstraintID : tankId, MessageKeys.SchedulerInvalidPumpStartConstraintPumpReference, (int)MessageKeys.SchedulerInvalidPumpStartConstraintPumpReference);
                    }
                }
                else
                {
                    ValidationError(schedulerTankConstraintID, MessageKeys.SchedulerUndefinedPumpStartConstraintPumpReference, (int)MessageKeys.SchedulerUndefinedPumpStartConstraintPumpReference);
                }
            }
        }

        if (m_loadedTankConstraintElements.Count > 0)
        {
            m_atLeastOneConstraintLoaded = true;
        }
    }

    /// <summary>
    /// The include map must be built first, since each loader admits only objective IDs that the
    /// map marks true.
    /// </summary>
    private void LoadObjectiveElements()
    {
        BuildObjectiveElementIncludeInCalculationMap();

        LoadPumpObjectiveElements();
        LoadPumpBatteryObjectiveElements();
        LoadTankObjectiveElements();
    }

    /// <summary>
    /// Reads the run's three objective collections into one map keyed by objective support element
    /// ID, with its capacity preset to the total row count. Dictionary.Add throws ArgumentException
    /// when the same ID appears twice anywhere across the collections.
    /// </summary>
    private void BuildObjectiveElementIncludeInCalculationMap()
    {
        ICollectionFieldListManager runObjectivePumpsCollection = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", "RunObjectivePumpsCollection", SchedulerRunId);
        ICollectionFieldListManager runObjectivePumpBatteriesCollection = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", "RunObjectivePumpBatteriesCollection", SchedulerRunId);
        ICollectionFieldListManager runObjectiveTanksCollection = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("SchedulerRun", "RunObjectiveTanksCollection", SchedulerRunId);

        int totalCount = runObjectivePumpsCollection.Count + runObjectiveTanksCollection.Count + runObjectivePumpBatteriesCollection.Count;
        m_objectiveElementIncludeInCalculationMap = new Dictionary<int,bool>(totalCount);

        for (int index = 0; index < runObjectivePumpsCollection.Count; ++index)
        {
            bool includeInCalculation = (bool)runObjectivePumpsCollection.Field("RunObjectivePumpsCollection_IncludeInCalculation").GetValue(index);
            int pumpObjectiveId = (int)runObjectivePumpsCollection.Field("RunObjectivePumpsCollection_PumpObjectiveID").GetValue(index);

            m_objectiveElementIncludeInCalculationMap.Add(pumpObjectiveId, includeInCalculation);
        }

        for (int index = 0; index < runObjectivePumpBatteriesCollection.Count; ++index)
        {
            bool includeInCalculation = (bool)runObjectivePumpBatteriesCollection.Field("RunObjectivePumpBatteriesCollection_IncludeInCalculation").GetValue(index);
            int pumpBatteryObjectiveId = (int)runObjectivePumpBatteriesCollection.Field("RunObjectivePumpBatteriesCollection_PumpBatteryObjectiveID").GetValue(index);

            m_objectiveElementIncludeInCalculationMap.Add(pumpBatteryObjectiveId, includeInCalculation);
        }


        for (int index = 0; index < runObjectiveTanksCollection.Count; ++index)
        {
            bool includeInCalculation = (bool)runObjectiveTanksCollection.Field("RunObjectiveTanksCollection_IncludeInCalculation").GetValue(index);
            int tankObjectiveId = (int)runObjectiveTanksCollection.Field("RunObjectiveTanksCollection_TankObjectiveID").GetValue(index);

            m_objectiveElementIncludeInCalculationMap.Add(tankObjectiveId, includeInCalculation);
        }
    }

    /// <summary>
    /// Adds a pump objective for each pump objective element of this study that the run includes.
    /// Efficiency data come from the pump's standard pump definition; the minimize-cost definition
    /// also needs an energy pricing pattern, and the pump is left out when that reference fails.
    /// </summary>
    private void LoadPumpObjectiveElements()
    {
        if(m_loadedPumpObjectiveElements == null)
        {
            m_loadedPumpObjectiveElements = new Dictionary<int, int>();
        }

        LoadedPumpObjectiveElements.Clear();

        HmIDCollection schedulerPumpObjectiveIDCollection = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerPumpObjective");

        for (int index = 0; index < schedulerPumpObjectiveIDCollection.Count; ++index)
        {
            int schedulerPumpObjectiveID = schedulerPumpObjectiveIDCollection[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerPumpObjective", "SchedulerPumpObjective_SchedulerStudyID", schedulerPumpObjectiveID);
            // An objective missing from the run's collections is treated as excluded.
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId
                && m_objectiveElementIncludeInCalculationMap.ContainsKey(schedulerPumpObjectiveID)
                && m_objectiveElementIncludeInCalculationMap[schedulerPumpObjectiveID] == true)
            {
                object pumpIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerPumpObjective", "SchedulerPumpObjective_PumpID", schedulerPumpObjectiveID);
                int pumpId = ValidateReferencedElement(pumpIdReference, ModelingElementType.Physical, schedulerPumpObjectiveID, MessageKeys.SchedulerInvalidPumpObjectivePumpReference, (int)MessageKeys.SchedulerInvalidPumpObjectivePumpReference, MessageKeys.SchedulerUndefinedPumpObjectivePumpReference, (int)MessageKeys.SchedulerUndefinedPumpObjectivePumpReference);

                if (pumpId != 0)
                {
                    if (!m_loadedPumpObjectiveElements.ContainsKey(pumpId))
                    {
                        LoadedPumpObjectiveElements.Add(pumpId, 0);
                    }
                    else
                    {
                        ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicatePumpObjectiveReference, (int)MessageKeys.SchedulerDuplicatePumpObjectiveReference);
                    }

                    // The pump is read as a StandardPump to find its definition.
                    int pumpDefinitionId = (int)NumericalEngineInput.GetDomainElementValue("Physical", "StandardPump", "Physical_PumpDefinitionID", pumpId);
                    
                    double motorMaxFlow = 0.0;

                    // Also writes the definition's maximum best-efficiency flow into motorMaxFlow
                    // through the ref parameter.
                    IEfficiencyCurveCalculator efficiencyCalculator = NewValidatedEfficiencyCurveCalculator(pumpDefinitionId, ref motorMaxFlow);

                    MotorEfficiencyCurve motorEfficiencyCurve = NewValidatedMotorEfficiencyCurve(pumpDefinitionId);

                    int domainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(pumpId);
                    string pumpLabel = GetDomainElementLabel(pumpId, domainElementTypeId);

                    // Exact type match: a subclass of either definition class would reach the
                    // exception below.
                    if (ProblemDefinition.GetType() == typeof(SchedulerMinimizeEnergyProblemDefinition))
                    {
                        ((SchedulerMinimizeEnergyProblemDefinition)ProblemDefinition).AddPumpObjectiveElement(pumpId, 
                                                                                                              pumpLabel, 
                                                                                                              efficiencyCalculator,
                                                                                                              pumpDefinitionId, 
                                                                                                              motorMaxFlow, 
                                                                                                              motorEfficiencyCurve);
                    }
                    else if (ProblemDefinition.GetType() == typeof(SchedulerMinimizeCostProblemDefinition))
                    {
                        object energyPricingIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerPumpObjective", "SchedulerPumpObjective_EnergyPricingID", schedulerPumpObjectiveID);

                        // Pricing reference errors are owned by the pump rather than the objective
                        // element.
                        int energyPricingId = ValidateReferencedElement(energyPricingIdReference, 
                                                                        ModelingElementType.Support, pumpId, 
                                                                        MessageKeys.SchedulerInvalidPumpEnergyPricingReference, 
                                                                        (int)MessageKeys.SchedulerInvalidPumpEnergyPricingReference, 
                                                                        MessageKeys.SchedulerUndefinedPumpEnergyPricingReference, 
                                                                        (int)MessageKeys.SchedulerUndefinedPumpEnergyPricingReference);

                        if (energyPricingId != 0)
                        {
                            EnergyPricePattern energyPricePattern = NewValidatedEnergyPricePattern(energyPricingId);

                            ((SchedulerMinimizeCostProblemDefinition)ProblemDefinition).AddPumpObjectiveElement(pumpId, 
                                                                                                                pumpLabel, 
                                                                                                                efficiencyCalculator, 
                                                                                                                pumpDefinitionId, 
                                                                                                                motorMaxFlow, 
                                                                                                                motorEfficiencyCurve, 
                                                                                                                energyPricePattern);
                        }
                    }
                    else
                    {
                        throw new System.Exception("Unexpected ProblemDefinition instance type in ProblemDefinition::LoadPumpObjectiveElements().");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the pump objective pattern for pump batteries: the definition comes from
    /// Physical_VspbDefinition, and the lag pump count is passed to both objective kinds.
    /// </summary>
    private void LoadPumpBatteryObjectiveElements()
    {
        if(m_loadedPumpBatteryObjectiveElements == null)
        {
            m_loadedPumpBatteryObjectiveElements = new Dictionary<int, int>();
        }

        LoadedPumpBatteryObjectiveElements.Clear();

        HmIDCollection schedulerPumpBatteryObjectiveIDCollection = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerPumpBatteryObjective");

        for (int index = 0; index < schedulerPumpBatteryObjectiveIDCollection.Count; ++index)
        {
            int schedulerPumpBatteryObjectiveID = schedulerPumpBatteryObjectiveIDCollection[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerPumpBatteryObjective", "SchedulerPumpBatteryObjective_SchedulerStudyID", schedulerPumpBatteryObjectiveID);
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId && m_objectiveElementIncludeInCalculationMap.ContainsKey(schedulerPumpBatteryObjectiveID) && m_objectiveElementIncludeInCalculationMap[schedulerPumpBatteryObjectiveID] == true)
            {
                object pumpIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerPumpBatteryObjective", "SchedulerPumpBatteryObjective_PumpBatteryID", schedulerPumpBatteryObjectiveID);
                int pumpBatteryId = ValidateReferencedElement(pumpIdReference, ModelingElementType.Physical, schedulerPumpBatteryObjectiveID, MessageKeys.SchedulerInvalidPumpBatteryObjectiveReference, (int)MessageKeys.SchedulerInvalidPumpBatteryObjectiveReference, MessageKeys.SchedulerUndefinedPumpBatteryObjectiveReference, (int)MessageKeys.SchedulerUndefinedPumpBatteryObjectiveReference);

                if (pumpBatteryId != 0)
                {
                    if (!m_loadedPumpBatteryObjectiveElements.ContainsKey(pumpBatteryId))
                    {
                        LoadedPumpBatteryObjectiveElements.Add(pumpBatteryId, 0);
                    }
                    else
                    {
                        ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicatePumpBatteryObjectiveReference, (int)MessageKeys.SchedulerDuplicatePumpBatteryObjectiveReference);
                    }

                    // The battery's definition is read from the battery field, not the standard
                    // pump field used for single pumps.
                    int pumpDefinitionId = (int)NumericalEngineInput.GetDomainElementValue("Physical", "VariableSpeedPumpBattery", "Physical_VspbDefinition", pumpBatteryId);

                    double motorMaxFlow = 0.0;

                    IEfficiencyCurveCalculator efficiencyCalculator = NewValidatedEfficiencyCurveCalculator(pumpDefinitionId, ref motorMaxFlow);

                    MotorEfficiencyCurve motorEfficiencyCurve = NewValidatedMotorEfficiencyCurve(pumpDefinitionId);

                    int lagPumps = GetNumberOfLagPumpsFor(pumpBatteryId);
                    int domainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(pumpBatteryId);
                    
                    string pumpLabel = GetDomainElementLabel(pumpBatteryId, domainElementTypeId);

                    if (ProblemDefinition.GetType() == typeof(SchedulerMinimizeEnergyProblemDefinition))
                    {
                        ((SchedulerMinimizeEnergyProblemDefinition)ProblemDefinition).AddPumpBatteryObjectiveElement(pumpBatteryId, 
                                                                                                                     pumpLabel, 
                                                                                                                     efficiencyCalculator, 
                                                                                                                     pumpDefinitionId, 
                                                                                                                     motorMaxFlow, 
                                                                                                                     motorEfficiencyCurve, 
                                                                                                                     lagPumps);
                    }
                    else if (ProblemDefinition.GetType() == typeof(SchedulerMinimizeCostProblemDefinition))
                    {
                        object energyPricingIDReference = NumericalEngineInput.GetSupportElementValue("SchedulerPumpBatteryObjective", 
                                                                                                    "SchedulerPumpBatteryObjective_EnergyPricingID", 
                                                                                                    schedulerPumpBatteryObjectiveID);

                        int energyPricingID = ValidateReferencedElement(energyPricingIDReference, ModelingElementType.Support, pumpBatteryId, MessageKeys.SchedulerInvalidPumpBatteryEnergyPricingReference, (int)MessageKeys.SchedulerInvalidPumpBatteryEnergyPricingReference, MessageKeys.SchedulerUndefinedPumpBatteryEnergyPricingReference, (int)MessageKeys.SchedulerUndefinedPumpBatteryEnergyPricingReference);

                        if (energyPricingID != 0)
                        {
                            EnergyPricePattern energyPricePattern = NewValidatedEnergyPricePattern(energyPricingID);
                            ((SchedulerMinimizeCostProblemDefinition)ProblemDefinition).AddPumpBatteryObjectiveElement(pumpBatteryId,
                                                                                                                       pumpLabel,
                                                                                                                       efficiencyCalculator,
                                                                                                                       pumpDefinitionId,
                                                                                                                       motorMaxFlow,
                                                                                                                       motorEfficiencyCurve,
                                                                                                                       energyPricePattern,
                                                                                                                       lagPumps);
                        }
                    }
                    else
                    {
                        throw new System.Exception("Unexpected ProblemDefinition instance type in ProblemDefinition::LoadPumpBatteryObjectiveElements().");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tank objectives need only the tank ID and label; both definition classes take the same
    /// arguments.
    /// </summary>
    private void LoadTankObjectiveElements()
    {
        if(m_loadedTankObjectiveElements == null)
        {
            m_loadedTankObjectiveElements = new Dictionary<int, int>();
        }

        LoadedTankObjectiveElements.Clear();

        HmIDCollection schedulerTankObjectiveIDs = NumericalEngineInput.GetSupportElementIDs(ModelingElementType.Support, "SchedulerTankObjective");

        for (int index = 0; index < schedulerTankObjectiveIDs.Count; ++index)
        {
            int schedulerTankObjectiveID = schedulerTankObjectiveIDs[index];

            object parentStudyID = NumericalEngineInput.GetSupportElementValue("SchedulerTankObjective", "SchedulerTankObjective_SchedulerStudyID", schedulerTankObjectiveID);
            if ((parentStudyID != null ? (int)parentStudyID : 0) == m_schedulerStudyId && m_objectiveElementIncludeInCalculationMap.ContainsKey(schedulerTankObjectiveID) && m_objectiveElementIncludeInCalculationMap[schedulerTankObjectiveID] == true)
            {
                object tankIdReference = NumericalEngineInput.GetSupportElementValue("SchedulerTankObjective", "SchedulerTankObjective_TankID", schedulerTankObjectiveID);
                int tankId = ValidateReferencedElement(tankIdReference, ModelingElementType.Physical, schedulerTankObjectiveID, MessageKeys.SchedulerInvalidTankObjectiveReference, (int)MessageKeys.SchedulerInvalidTankObjectiveReference, MessageKeys.SchedulerUndefinedTankObjectiveReference, (int)MessageKeys.SchedulerUndefinedTankObjectiveReference);

                if (tankId != 0)
                {
                    if (!m_loadedTankObjectiveElements.ContainsKey(tankId))
                    {
                        LoadedTankObjectiveElements.Add(tankId, 0);
                    }
                    else
                    {
                        ValidationError(m_schedulerStudyId, MessageKeys.SchedulerDuplicateTankObjectiveReference, (int)MessageKeys.SchedulerDuplicateTankObjectiveReference);
                    }

                    int domainElementTypeId = NumericalEngineInput.GetDomainElementTypeID(tankId);
                    string tankLabel = GetDomainElementLabel(tankId, domainElementTypeId);
                    
                    if (ProblemDefinition.GetType() == typeof(SchedulerMinimizeEnergyProblemDefinition))
                    {
                        ((SchedulerMinimizeEnergyProblemDefinition)ProblemDefinition).AddTankObjectiveElement(tankId, tankLabel);
                    }
                    else if (ProblemDefinition.GetType() == typeof(SchedulerMinimizeCostProblemDefinition))
                    {
                        ((SchedulerMinimizeCostProblemDefinition)ProblemDefinition).AddTankObjectiveElement(tankId, tankLabel);
                    }
                    else
                    {
                        throw new System.Exception("Unexpected ProblemDefinition instance type in ProblemDefinition::LoadTankObjectiveElements().");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks the user to confirm a problem with more than 200 decisions, recording an error against
    /// the study on refusal. Skipped when there is no callback or a unit test is running; 250
    /// decisions triggers the question, 200 does not.
    /// </summary>
    private void CheckProblemDimensionality(IUserWarningCallback userWarningCallback)
    {
        const int ProblemLengthThreshold = 200;

        if(    (userWarningCallback != null) 
            && (!TestUnitPermission.IsTestUnitRunning()))
        {
            int totalGADecisionCount = ProblemDefinition.GetTotalGADecisionCount();

            if (    (totalGADecisionCount > ProblemLengthThreshold) 
                && (!userWarningCallback.OnProblemLengthExceedsReasonableThreshold(totalGADecisionCount)) )
            {
                ValidationError(m_schedulerStudyId, MessageKeys.SchedulerCancelledDueToOversizedProblem, (int)MessageKeys.SchedulerCancelledDueToOversizedProblem);
            }
        }
    }

    /// <summary>
    /// True only when the total decision count is above ParameterizedDecisionCountThreshold and
    /// ProblemDefinition reports at least one single fixed speed decision.
    /// </summary>
    private bool GetShouldReloadDecisions()
    {
        return    (ProblemDefinition.GetTotalGADecisionCount() > SchedulerInternalSettings.Instance().ParameterizedDecisionCountThreshold) 
               && (ProblemDefinition.GetHasSingleFixedSpeedPumpDecisions());
    }

    /// <summary>
    /// When no representative scenario results were supplied, asks the user whether to continue and
    /// records an error against the study on refusal. Skipped without a callback or during unit
    /// tests.
    /// </summary>
    private void CheckRepresentativeScenarioHasBeenCalculated(IUserWarningCallback userWarningCallback, Dictionary<int, Dictionary<int, PumpSpeedStatusPair>> representativeScenarioPumpResults)
    {
        if(    (userWarningCallback != null) 
            && (!TestUnitPermission.IsTestUnitRunning())
            && (representativeScenarioPumpResults == null)
            && (!userWarningCallback.OnRepresentativeScenarioNotCalculated()) )
        {
            ValidationError(m_schedulerStudyId, MessageKeys.SchedulerCancelledDueToOversizedProblem, (int)MessageKeys.SchedulerCancelledDueToOversizedProblem);
        }
    }

    /// <summary>
    /// Maps a definition type to its calculator. DesignPoint and DesignPointOneToThreeNormal share
    /// one calculator, and the two extended types share a class set to three or four points. An
    /// unlisted type throws at once rather than recording a validation error.
    /// </summary>
    IPumpDefinitionCalculator NewPumpDefinitionCalculator(PumpDefinitionTypeEnum pumpDefinitionType, ISupportElementManager pumpDefinitionManager)
    {
        switch (pumpDefinitionType)
        {
            case PumpDefinitionTypeEnum.ConstantPower:
                return new PumpDefinitionConstantPowerCalculator(pumpDefinitionManager);
            case PumpDefinitionTypeEnum.DesignPoint:
            case PumpDefinitionTypeEnum.DesignPointOneToThreeNormal:
                return new PumpDefinitionDesignPointCalculator(pumpDefinitionManager);
            case PumpDefinitionTypeEnum.DesignPointExtended:
                return new PumpDefinitionDesignPointExtendedCalculator(pumpDefinitionManager, ExtendedPumpDefinitionType.ThreePoint);
            case PumpDefinitionTypeEnum.DesignPointExtended_4Point:
                return new PumpDefinitionDesignPointExtendedCalculator(pumpDefinitionManager, ExtendedPumpDefinitionType.FourPoint);
            case PumpDefinitionTypeEnum.MultiplePoint:
                return new PumpDefinitionMultiplePointCalculator(pumpDefinitionManager);
            default:
                throw new Exception("Unknown pumpDefinitionType in ProblemDefinitionLoader::NewPumpDefinitionCalculator()");
        }
    }

    /// <summary>
    /// Builds the efficiency calculator for a definition and computes it over flows from 0 to the
    /// maximum best-efficiency flow. That flow is returned through maximumFlow, and the calculator
    /// is returned even when Compute failed, with the error owned by the run.
    /// </summary>
    IEfficiencyCurveCalculator NewValidatedEfficiencyCurveCalculator(int pumpDefinitionID, ref double maximumFlow)
    {
        ISupportElementManager pumpDefinitionManager = NumericalEngineInput.DomainDataSet.SupportElementManager("IdahoPumpDefinition");

        int pumpDefinitionTypeValue = (int)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "PumpDefinitionType", pumpDefinitionID);

        IPumpDefinitionCalculator pumpDefinitionCalculator = NewPumpDefinitionCalculator((PumpDefinitionTypeEnum)pumpDefinitionTypeValue, pumpDefinitionManager);
        maximumFlow = pumpDefinitionCalculator.ComputeMaximumBEPFlow(pumpDefinitionID);

        int efficiencyTypeValue = (int)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "PumpEfficiencyType", pumpDefinitionID);

        IEfficiencyCurveCalculator efficiencyCalculator = EfficiencyCurveCalculatorBase.NewEfficiencyCalculator((PumpEfficiencyTypeEnum)efficiencyTypeValue, pumpDefinitionManager);

        if (!efficiencyCalculator.Compute(pumpDefinitionID, 0.0, maximumFlow))
        {
            ValidationError(m_schedulerRunId, MessageKeys.SchedulerInvalidPumpDefinitionEfficiency, (int)MessageKeys.SchedulerInvalidPumpDefinitionEfficiency);
        }

        return efficiencyCalculator;
    }

    /// <summary>
    /// Builds a definition's motor efficiency curve. Without a variable speed drive, the single
    /// motor efficiency must lie between 0.001 and 1.0 within 1e-12; with one, the speed efficiency
    /// rows decide: none give a constant 1.0, one gives that row's efficiency as a constant, more
    /// give a curve over speed.
    /// </summary>
    MotorEfficiencyCurve NewValidatedMotorEfficiencyCurve(int pumpDefinitionID)
    {
        bool isVariableSpeedDrive = (bool)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "IdahoPumpDefinition_IsVariableSpeedDrive", pumpDefinitionID);
    
        if(!isVariableSpeedDrive)
        {
            double motorEfficiency = (double)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "IdahoPumpDefinition_MotorEfficiency", pumpDefinitionID,  UnitIndex.Efficiency);

            // 0.95 passes, while 0.0005 and 1.2 are reported; the curve is still built from the
            // value read.
            if (motorEfficiency + 1e-12 < 0.001)
            {
                ValidationError(pumpDefinitionID, MessageKeys.SchedulerInvalidPumpDefinitionMotorEfficiency, (int)MessageKeys.SchedulerInvalidPumpDefinitionMotorEfficiency);
            }
            else if(motorEfficiency - 1e-12 > 1.0)
            {
                ValidationError(pumpDefinitionID, MessageKeys.SchedulerInvalidPumpDefinitionMotorEfficiency, (int)MessageKeys.SchedulerInvalidPumpDefinitionMotorEfficiency);
            }

            return new MotorEfficiencyCurve(motorEfficiency);
        }

        int curveCount = (int)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "SpeedEfficiencyCurveCount", pumpDefinitionID);

        if (curveCount < 1)
        {
            return new MotorEfficiencyCurve(1.0);
        }

        ICollectionFieldListManager speedEfficiencyCurveGroup = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("IdahoPumpDefinition", "SpeedEfficiencyCurve", pumpDefinitionID);

        IUnitizedField speedCurveGroupSpeedField = (IUnitizedField)speedEfficiencyCurveGroup.Field("SpeedEfficiencyCurve_Speed");
        // Working units are set before any value is read, so speeds and efficiencies come back in
        // pump speed and efficiency units.
        speedCurveGroupSpeedField.WorkingUnitIndex = UnitIndex.PumpSpeed;

        IUnitizedField speedCurveGroupEfficiencyField = (IUnitizedField)speedEfficiencyCurveGroup.Field("SpeedEfficiencyCurve_Efficiency");
        speedCurveGroupEfficiencyField.WorkingUnitIndex = UnitIndex.Efficiency;

        // A single row gives a constant efficiency, whatever speed that row lists.
        if (curveCount == 1)
        {
            double efficiency = speedCurveGroupEfficiencyField.GetDoubleValue(0);
            return new MotorEfficiencyCurve(efficiency);
        }

        return new MotorEfficiencyCurve(curveCount, speedCurveGroupSpeedField, speedCurveGroupEfficiencyField);
    }

    /// <summary>
    /// Builds a price pattern starting at time 0 with the start energy price, which must be above
    /// zero, then adds each curve row with a time after 0, in seconds. Start price 0.10 and rows at
    /// 0, 21600 and 86400 seconds priced 0.12, 0.20 and 0.10 give (0, 0.10), (21600, 0.20), (86400,
    /// 0.10).
    /// </summary>
    EnergyPricePattern NewValidatedEnergyPricePattern(int pricePatternID)
    {
        EnergyPricePattern energyPricePattern = new EnergyPricePattern();
        double multiplier = GetDoubleValueAboveZero("EnergyPricing", "EnergyPricing_StartEnergyPrice", pricePatternID, UnitIndex.Currency, MessageKeys.SchedulerInvalidPricingStartEnergyPrice, (int)MessageKeys.SchedulerInvalidPricingStartEnergyPrice);      
        energyPricePattern.AddPoint(0, multiplier);

        ICollectionFieldListManager energyPriceCurve = (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue("EnergyPricing", "EnergyPriceCurve", pricePatternID);

        // Working units are set before reading, so times and prices come back in time and currency
        // units.
        IUnitizedField timeField = (IUnitizedField)energyPriceCurve.Field("EnergyPriceCurve_TimeFromStart");
        timeField.WorkingUnitIndex = UnitIndex.Time;

        IUnitizedField multiplierField = (IUnitizedField)energyPriceCurve.Field("EnergyPriceCurve_EnergyPrice");
        multiplierField.WorkingUnitIndex = UnitIndex.Currency;

        for (int index = 0; index < energyPriceCurve.Count; ++index)
        {
            int timeInSeconds = NumericalEngineInput.GetEngineTimeValueInSeconds(timeField.GetValue(index));
            // Rows at time 0 or earlier are dropped, leaving the start price as the only point at
            // time 0.
            if (timeInSeconds > 0)
            {
                energyPricePattern.AddPoint(timeInSeconds, (double)multiplierField.GetValue(index));
            }
        }

        // Each failure the pattern reports maps to its own message owned by the pricing element;
        // any other result records nothing, and the pattern is returned in every case.
        switch (energyPricePattern.GetIsValid())
        {
            case PatternValidationFailureType.NotEnoughPoints:
                ValidationError(pricePatternID, MessageKeys.SchedulerPricingBoundsUnspecified, (int)MessageKeys.SchedulerPricingBoundsUnspecified);
                break;
            case PatternValidationFailureType.DuplicateTimes:
                ValidationError(pricePatternID, MessageKeys.SchedulerPricingDuplicateTimes, (int)MessageKeys.SchedulerPricingDuplicateTimes);
                break;
            case PatternValidationFailureType.FirstTimeIsZero:
                ValidationError(pricePatternID, MessageKeys.SchedulerPricingFirstMultiplierMustNotBeZero, (int)MessageKeys.SchedulerPricingFirstMultiplierMustNotBeZero);
                break;
            case PatternValidationFailureType.LastMultiplierMustMatchStartMultiplier:
                ValidationError(pricePatternID, MessageKeys.SchedulerPricingLastMultiplierMustMatchStartMultiplier, (int)MessageKeys.SchedulerPricingLastMultiplierMustMatchStartMultiplier);
                break;
            case PatternValidationFailureType.PatternPointsOutOfOrder:
                ValidationError(pricePatternID, MessageKeys.SchedulerPricingPatternPointsAreOutOfOrder, (int)MessageKeys.SchedulerPricingPatternPointsAreOutOfOrder);
                break;
        }

        return energyPricePattern;
    }

    /// <summary>
    /// Returns a pump battery's lag pump count: a battery whose VSBPType equals the named
    /// VariableSpeedPumpBatteryType constant has none; otherwise the stored
    /// Physical_NumberOfLagPumps is returned.
    /// </summary>
    private int GetNumberOfLagPumpsFor(int pumpId)
    {
        const int VariableSpeedPumpBatteryType = 2;

        int vspbType = (int)NumericalEngineInput.GetDomainElementValue("Physical", "VariableSpeedPumpBattery", "VSBPType", pumpId);

        if (vspbType == VariableSpeedPumpBatteryType)
        {
            return 0; 
        }

        return (int)NumericalEngineInput.GetDomainElementValue("Physical", "VariableSpeedPumpBattery", "Physical_NumberOfLagPumps", pumpId);
    }
    #endregion

    #region Support Element Conversion Helpers

    /// <summary>
    /// Reads a support element value converted to the given unit and unboxes it as double, so the
    /// stored value must be a boxed double.
    /// </summary>
    private double GetDoubleValue(string supportElementName, string fieldName, int supportElementId, UnitIndex unitIndex)
    {
        return (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId, unitIndex);    
    }

    private double GetDoubleValue(string supportElementName, string fieldName, int supportElementId)
    {
        return (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
    }

    /// <summary>
    /// Returns the value as read, recording an error when it is zero within 12 digits or at most
    /// -1e-12; the value is never replaced. Example: 0 and -3 are reported, 0.5 passes.
    /// </summary>
    private double GetDoubleValueAboveZero(string supportElementName, string fieldName, int supportElementId, UnitIndex unitIndex, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        double value = (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId,  unitIndex);
        if (MathLibrary.EqualsWithinPrecision(value, 0.0, 12))
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        if (value + 1e-12 <= 0.0)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        return value;
    }

    /// <summary>
    /// Same tests without unit conversion; used for the run penalties.
    /// </summary>
    private double GetDoubleValueAboveZero(string supportElementName, string fieldName, int supportElementId, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        double value = (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
        if (MathLibrary.EqualsWithinPrecision(value, 0.0, 12))
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        if (value + 1e-12 <= 0.0)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        return value;
    }

    /// <summary>
    /// Returns the value as read, recording one error when it lies below minimumValue or above
    /// maximumValue by more than 1e-12.
    /// </summary>
    private double GetDoubleValueWithinRange(string supportElementName, string fieldName, int supportElementId, double minimumValue, double maximumValue, UnitIndex unitIndex, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        double value = (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId, unitIndex);
        if (value + 1e-12 < minimumValue)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }
        else if (value - 1e-12 > maximumValue)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        return value;
    }

    /// <summary>
    /// Unconverted variant used for the algorithm rates; with a range of 0.5 to 1.0, 0.49 is
    /// reported and 1.0 passes.
    /// </summary>
    private double GetDoubleValueWithinRange(string supportElementName, string fieldName, int supportElementId, double minimumValue, double maximumValue, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        double value = (double)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
        if (value + 1e-12 < minimumValue)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }
        else if (value - 1e-12 > maximumValue)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        return value;
    }

    /// <summary>
    /// Unboxes directly, so a null or non-int stored value throws instead of recording an error.
    /// </summary>
    private int GetInt32Value(string supportElementName, string fieldName, int supportElementId)
    {
        return (int)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
    }

    /// <summary>
    /// Null becomes 0, so a missing reference can be compared with IDs or used as a dictionary key
    /// without throwing.
    /// </summary>
    private int SafeGetInt32Value(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId)
    {
        object value = NumericalEngineInput.GetDomainElementValue(alternativeTypeName, domainElementTypeName, fieldName, domainElementId);
        return value == null ? 0 : (int)value;
    }

    private int SafeGetInt32Value(string supportElementName, string fieldName, int supportElementId)
    {
        object value = NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
        return value == null ? 0 : (int)value;
    }

    /// <summary>
    /// Integer variant: 0 and negatives are reported and the value is returned unchanged.
    /// </summary>
    private int GetInt32ValueAboveZero(string supportElementName, string fieldName, int supportElementId, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        int value = (int)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
        if (value <= 0)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        return value;
    }

    /// <summary>
    /// Inclusive integer range recording at most one error; with a range of 1 to 50, 0 and 51 are
    /// reported while 1 and 50 pass.
    /// </summary>
    private int GetInt32ValueWithinRange(string supportElementName, string fieldName, int supportElementId, int minimumValue, int maximumValue, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        int value = (int)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
        if (value < minimumValue)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }
        else if (value > maximumValue)
        {
            ValidationError(supportElementId, errorMessageKey, errorMessageKeyMapId);
        }

        return value;
    }

    private bool GetBooleanValue(string supportElementName, string fieldName, int supportElementId)
    {
        return (bool)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
    }

    private ICollectionFieldListManager GetCollection(string supportElementName, string fieldName, int supportElementId)
    {
        return (ICollectionFieldListManager)NumericalEngineInput.GetSupportElementValue(supportElementName, fieldName, supportElementId);
    }

    private object GetValueFromCollection(ICollectionFieldListManager collection, string fieldName, int index)
    {
        return collection.Field(fieldName).GetValue(index);
    }

    /// <summary>
    /// Reads one collection cell and validates it as an element reference, returning 0 with an
    /// error recorded when it is missing or invalid.
    /// </summary>
    private int GetReferencedValueFromCollection(ICollectionFieldListManager collection, string fieldName, int index, ModelingElementType modelingElementType, int ownerElementId, MessageKeys invalidMessageKey, int invalidMessageKeyMapId, MessageKeys undefinedMessageKey, int undefinedMessageKeyMapId)
    {
        IField field = collection.Field(fieldName);
        return ValidateReferencedElement(field.GetValue(index), modelingElementType, ownerElementId, invalidMessageKey, invalidMessageKeyMapId, undefinedMessageKey, undefinedMessageKeyMapId);
    }

    /// <summary>
    /// Reads the Label field of a physical element of the given domain element type.
    /// </summary>
    private string GetDomainElementLabel(int elementId, int domainElementTypeId)
    {
        return (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Physical, domainElementTypeId, elementId);
    }

    /// <summary>
    /// Reads the Label field of a support element of the given support element type.
    /// </summary>
    private string GetSupportElementLabel(int elementId, int supportElementTypeId)
    {
        return (string)NumericalEngineInput.GetModelingElementFieldValue("Label", ModelingElementType.Support, supportElementTypeId, elementId);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Engine input set by Load or Update; every reader in the class goes through it.
    /// </summary>
    private INumericalEngineInput NumericalEngineInput
    {
        get { return m_numericalEngineInput; }
    }

    /// <summary>
    /// Null until Load has built the definition.
    /// </summary>
    private SchedulerProblemDefinitionBase ProblemDefinition
    {
        get { return m_schedulerProblemDefinitionBase; }
    }

    private Dictionary<int, bool> ObjectiveElementIncludeInCalculationMap
    {
        get { return m_objectiveElementIncludeInCalculationMap; }
    }

    private int SchedulerRunId
    {
        get { return m_schedulerRunId; }
    }
    
    private int SchedulerStudyId
    {
        get { return m_schedulerStudyId; }
    }

    #endregion

    #region Validation

    /// <summary>
    /// Does nothing when no errors were recorded; otherwise copies them into an array in the order
    /// they were recorded and throws one EngineFatalErrorException carrying all of them.
    /// </summary>
    private void ProcessValidationUserNotifications()
    {
        if (m_validationUserNotifications == null) m_validationUserNotifications = new System.Collections.Generic.List<IUserNotification>();

        if (m_validationUserNotifications.Count > 0)
        {
            IUserNotification[] userNotifications = new IUserNotification[m_validationUserNotifications.Count];
            for (int userNotificationIndex = 0; userNotificationIndex < m_validationUserNotifications.Count; ++userNotificationIndex)
            {
                userNotifications[userNotificationIndex] = m_validationUserNotifications[userNotificationIndex];
            }

            throw new Syrofen.Calculations.Support.EngineFatalErrorException(userNotifications);
        }
    }

    /// <summary>
    /// Wraps the single string parameter with the unit type Unit.None before asking the engine
    /// input for the notification.
    /// </summary>
    private IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys errorMessageKey, int messageKeyMapId, string messageParameter)
    {
        object[] messageParameters = { messageParameter };

        Unit[] messageParameterTypes = { Unit.None };

        return NumericalEngineInput.CreateErrorUserNotification(elementId, errorMessageKey, messageKeyMapId, messageParameters, messageParameterTypes);
    }

    /// <summary>
    /// Records the first notification the engine input creates for the key and parameter; the list
    /// is created on first use.
    /// </summary>
    private void ValidationError(int ownerElementID, MessageKeys errorMessageKey, int errorMessageKeyMapId, string messageParameter)
    {
        if (m_validationUserNotifications == null) m_validationUserNotifications = new System.Collections.Generic.List<IUserNotification>();

        m_validationUserNotifications.Add(CreateErrorUserNotification(ownerElementID, errorMessageKey, errorMessageKeyMapId, messageParameter)[0]);
    }

    /// <summary>
    /// Variant without a message parameter; it also keeps only the first notification returned.
    /// </summary>
    private void ValidationError(int ownerElementID, MessageKeys errorMessageKey, int errorMessageKeyMapId)
    {
        if (m_validationUserNotifications == null) m_validationUserNotifications = new System.Collections.Generic.List<IUserNotification>();

        m_validationUserNotifications.Add(m_numericalEngineInput.CreateErrorUserNotification(ownerElementID, errorMessageKey, errorMessageKeyMapId)[0]);
    }

    /// <summary>
    /// True only for a non-null reference naming a valid element of the given type; records no
    /// error.
    /// </summary>
    private bool IsValidElement(object referencedElement, ModelingElementType referencedElementType)
    {
        if (referencedElement != null)
        {
            int referencedElementID = (int)referencedElement;
            return NumericalEngineInput.IsValidElementID(referencedElementType, referencedElementID) ? true : false;
        }

        return false;
    }

    /// <summary>
    /// Resolves a boxed reference to an element ID. Null records the undefined message against the
    /// owner and yields 0; an ID that is not a valid element of the given type records the invalid
    /// message and yields 0; otherwise the ID is returned. With owner 0 an invalid reference 42 is
    /// reported against 42, with owner 7 against 7.
    /// </summary>
    private int ValidateReferencedElement(object referencedElement, ModelingElementType referencedElementType, int ownerElementID, MessageKeys invalidMessageKey, int invalidMessageKeyMapId, MessageKeys undefinedMessageKey, int undefinedMessageKeyMapId)
    {
        int referencedElementId = 0;
        if (referencedElement != null)
        {
            referencedElementId = (int)referencedElement;

            if (!NumericalEngineInput.IsValidElementID(referencedElementType, referencedElementId))
            {
                ownerElementID = ownerElementID != 0 ? ownerElementID : referencedElementId;

                ValidationError(ownerElementID, invalidMessageKey, invalidMessageKeyMapId);
                referencedElementId = 0;
            }
        }
        else
        {
            ValidationError(ownerElementID, undefinedMessageKey, undefinedMessageKeyMapId);
        }

        return referencedElementId;
    }

    /// <summary>
    /// Records an error for 0 or negative values.
    /// </summary>
    private void ValidateGreaterThanZero(int value, int ownerId, MessageKeys failedMessageKey, int failedMessageKeyMapId)
    {
        if(value <= 0)
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }
    }

    /// <summary>
    /// Same zero and negative tests as GetDoubleValueAboveZero, for a value already read.
    /// </summary>
    private void ValidateGreaterThanZero(double value, int ownerId, MessageKeys failedMessageKey, int failedMessageKeyMapId)
    {
        if (MathLibrary.EqualsWithinPrecision(value, 0.0, 12))
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }

        if (value + 1e-12 <= 0.0)
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }
    }

    /// <summary>
    /// Inclusive integer range check recording at most one error.
    /// </summary>
    private void ValidateWithinRange(int value, int minimumValue, int maximumValue, int ownerId, MessageKeys failedMessageKey, int failedMessageKeyMapId)
    {
        if (value < minimumValue)
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }
        else if (value > maximumValue)
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }
    }

    /// <summary>
    /// Range check with a 1e-12 tolerance at both ends, recording at most one error.
    /// </summary>
    private void ValidateWithinRange(double value, double minimumValue, double maximumValue, int ownerId, MessageKeys failedMessageKey, int failedMessageKeyMapId)
    {
        if (value + 1e-12 < minimumValue)
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }
        else if (value - 1e-12 > maximumValue)
        {
            ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
        }
    }

    /// <summary>
    /// Notification list, created on first read.
    /// </summary>
    private List<IUserNotification> ValidationUserNotifications
    {
        get
        {
            if (m_validationUserNotifications == null) m_validationUserNotifications = new System.Collections.Generic.List<IUserNotification>();

            return m_validationUserNotifications;
        }

    }

    #endregion

    #region Defensive Loading Helpers

    /// <summary>
    /// Each accessor creates its set on first use, so the loaders can call Clear and Add through
    /// them before the field was ever assigned.
    /// </summary>
    private Dictionary<int, int> LoadedPumpDecisionElements
    {
        get
        {
            if(m_loadedPumpDecisionElements == null)
            {
                m_loadedPumpDecisionElements = new Dictionary<int, int>();
            }

            return m_loadedPumpDecisionElements;
        }
    }

    private Dictionary<int, int> LoadedPressureConstraintElements
    {
        get
        {
            if(m_loadedPressureConstraintElements == null)
            {
                m_loadedPressureConstraintElements = new Dictionary<int, int>();
            }

            return m_loadedPressureConstraintElements;
        }
    }

    private Dictionary<int, int> LoadedVelocityConstraintElements
    {
        get
        {
            if(m_loadedVelocityConstraintElements == null)
            {
                m_loadedVelocityConstraintElements = new Dictionary<int, int>();
            }

            return m_loadedVelocityConstraintElements;
        }
    }

    private Dictionary<int, int> LoadedPumpStartConstraintElements
    {

        get
        {
            if(m_loadedPumpStartConstraintElements == null)
            {
                m_loadedPumpStartConstraintElements = new Dictionary<int, int>();
            }

            return m_loadedPumpStartConstraintElements;
        }
    }

    private Dictionary<int, int> LoadedTankConstraintElements
    {
        get
        {
            if(m_loadedTankConstraintElements == null)
            {
                m_loadedTankConstraintElements = new Dictionary<int, int>();
            }

            return m_loadedTankConstraintElements;
        }
    }

    private Dictionary<int, int> LoadedPumpObjectiveElements
    {
        get
        {
            if(m_loadedPumpObjectiveElements == null)
            {
                m_loadedPumpObjectiveElements = new Dictionary<int, int>();
            }

            return m_loadedPumpObjectiveElements;
        }
    }

    private Dictionary<int, int> LoadedPumpBatteryObjectiveElements
    {
        get
        {
            if(m_loadedPumpBatteryObjectiveElements == null)
            {
                m_loadedPumpBatteryObjectiveElements = new Dictionary<int, int>();
            }

            return m_loadedPumpBatteryObjectiveElements;
        }
    }

    private Dictionary<int, int> LoadedTankObjectiveElements
    {
        get
        {
            if(m_loadedTankObjectiveElements == null)
            {
                m_loadedTankObjectiveElements = new Dictionary<int, int>();
            }

            return m_loadedTankObjectiveElements;
        }
    }

    /// <summary>
    /// Read-only view of the flag set by the constraint loaders.
    /// </summary>
    private bool AtLeastOneConstraintLoaded
    {
        get { return m_atLeastOneConstraintLoaded; }
    }

    #endregion
}
}
