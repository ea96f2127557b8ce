/*
 * Process-wide scheduler tuning values, read from the application's appSettings with a built-in
 * default for each. Instance creates the single object on its first call, and the constructor
 * reads every key. Later calls return that same object, so configuration changes take effect only
 * after Clear discards it and Instance runs again. Properties return the values captured at that
 * construction.
 */
using System;
using System.Configuration;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class SchedulerInternalSettings
	{
		private SchedulerInternalSettings()
		{
			InitializeSettings();
		}

		/// <summary>
		/// After the first call, every call returns the same object until Clear runs.
		/// </summary>
		public static SchedulerInternalSettings Instance()
		{
            if (m_instance == null)
            {
                m_instance = new SchedulerInternalSettings();
            }

            return m_instance;
		}

        /// <summary>
        /// After Clear, the next Instance call builds a new object and rereads the configuration.
        /// </summary>
        public static void Clear()
        {
            m_instance = null;
        }

        public double RelativePenaltyMultiplier
        {
            get { return m_relativePenaltyMultiplier; }
        }

        public double PumpBadOperationPenaltyMultiplier
        {
            get { return m_pumpBadOperationPenaltyMultiplier; }
        }

        public double RedundantPumpStartFitnessMultiplier
        {
            get { return m_redundantPumpStartFitnessMultiplier; }
        }

        public double RedundantPumpStartFitnessExponent
        {
            get { return m_redundantPumpStartFitnessExponent; }
        }

        public int MaximumPrimordialPopulationSize
        {
            get { return m_maximumPrimordialPopulationSize; }
        }

        // Parameterized decision settings
        public int ParameterizedDecisionCountThreshold
        {
            get { return m_parameterizedDecisionCountThreshold; }
        }

        public int ParameterizedMaximumPumpStarts
        {
            get { return m_parameterizedMaximumPumpStarts; }
        }

        /// <summary>
        /// Each setting has its own key. A missing key, or a value that fails to convert, leaves
        /// the default and raises no error.
        /// </summary>
        private void InitializeSettings()
        {
            // The relative penalty key is spelled "Muliplier" and must match the configuration file
            // exactly, or the default is used.
            m_relativePenaltyMultiplier = ReadDoubleValueFromConfigFile("Scheduler_RelativePenaltyMuliplier", DEFAULT_RELATIVE_PENALTY_MULTIPLIER);
            m_pumpBadOperationPenaltyMultiplier = ReadDoubleValueFromConfigFile("Scheduler_PumpBadOperationPenaltyMultiplier", DEFAULT_PUMP_BAD_OPERATION_PENALTY_MULTIPLIER);
            m_redundantPumpStartFitnessMultiplier = ReadDoubleValueFromConfigFile("Scheduler_RedundantPumpStartFitnessMultiplier", DEFAULT_REDUNDANT_PUMP_START_FITNESS_MULTIPLIER);
            m_redundantPumpStartFitnessExponent = ReadDoubleValueFromConfigFile("Scheduler_RedundantPumpStartFitnessExponent", DEFAULT_REDUNDANT_PUMP_START_FITNESS_EXPONENT);
            m_maximumPrimordialPopulationSize = ReadInt32ValueFromConfigFile("Scheduler_MaximumPrimordialPopulationSize", DEFAULT_MAXIMUM_PRIMORDIAL_POPULATION_SIZE);
            m_parameterizedDecisionCountThreshold = ReadInt32ValueFromConfigFile("Scheduler_ParameterizedDecisionCountThreshold", DEFAULT_PARAMETERIZED_DECISION_COUNT_THRESHOLD);
            m_parameterizedMaximumPumpStarts = ReadInt32ValueFromConfigFile("Scheduler_ParameterizedMaximumPumpStarts", DEFAULT_PARAMETERIZED_DECISION_MAXIMUM_PUMP_STARTS);
        }

        private Double ReadDoubleValueFromConfigFile(string keyName, double defaultValue)
        { 
            Double value;
	
            // A key absent from appSettings gives null here, and the default is used without
            // reading further.
            if (ConfigurationManager.AppSettings.Get(keyName) != null)
            {
                AppSettingsReader reader = new AppSettingsReader();
                // The value is read as a string and converted separately, so a conversion failure
                // is caught below instead of escaping.
                object settingValue = reader.GetValue(keyName, typeof(string));
                try
                {
                    // Parsing follows the current culture's number format. An empty or non-numeric
                    // string throws, and the default is used.
                    value = Convert.ToDouble(settingValue);
                }
                catch(Exception)
                {
                    value = defaultValue;
                }
            }
            else
            {
                value = defaultValue;
            }
            
            return value;
        }

        private int ReadInt32ValueFromConfigFile(string keyName, int defaultValue)
        {
            int value;

            if (ConfigurationManager.AppSettings.Get(keyName) != null)
            {
                AppSettingsReader reader = new AppSettingsReader();
                object settingValue = reader.GetValue(keyName, typeof(string));
                try
                {
                    // Text with decimals, non-numeric text and values outside the int range throw,
                    // and the default is used.
                    value = Convert.ToInt32(settingValue);
                }
                catch(Exception)
                {
                    value = defaultValue;
                }
            }
            else
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Defaults used when a key is missing or unreadable. They are plain static fields, not
        /// constants.
        /// </summary>
        private static int DEFAULT_PARAMETERIZED_DECISION_MAXIMUM_PUMP_STARTS = 8;
        private static int DEFAULT_PARAMETERIZED_DECISION_COUNT_THRESHOLD = 72;
        private static int DEFAULT_MAXIMUM_PRIMORDIAL_POPULATION_SIZE = 5000;

        private static double DEFAULT_RELATIVE_PENALTY_MULTIPLIER = 100000;
        private static double DEFAULT_PUMP_BAD_OPERATION_PENALTY_MULTIPLIER = 10000000;

        private static double DEFAULT_REDUNDANT_PUMP_START_FITNESS_MULTIPLIER = 0.005;
        private static double DEFAULT_REDUNDANT_PUMP_START_FITNESS_EXPONENT = 1.5;

        /// <summary>
        /// Null until the first Instance call, and null again after Clear.
        /// </summary>
        private static SchedulerInternalSettings m_instance;
        private double m_relativePenaltyMultiplier;
        private double m_pumpBadOperationPenaltyMultiplier;
        private double m_redundantPumpStartFitnessMultiplier;
        private double m_redundantPumpStartFitnessExponent;
        private int m_maximumPrimordialPopulationSize;

        // Parameterized decision settings
        private int m_parameterizedDecisionCountThreshold;
        private int m_parameterizedMaximumPumpStarts;
	}
}
