using System;
using Syrofen.Calculations.GeneticAlgorithm;
using System.IO;


namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    /// <summary>
    /// Base for one operating decision. Applies chromosome values to the hydraulic model at a given
    /// time and records the resulting operation for penalty and saving.
    /// </summary>
    public abstract class DecisionBase
    {
        private int m_decisionID;
        private String m_decisionLabel;

        public DecisionBase(int decisionID, String decisionLabel)
        {
            m_decisionID = decisionID;
            m_decisionLabel = decisionLabel;
        } // DecisionBase

        public int DecisionID
        {
            get
            {
                return m_decisionID;
            }
        } // DecisionID

        protected String DecisionLabel
        {
            get
            {
                return m_decisionLabel;
            }
        } // DecisionLabel

        public abstract void ApplyDecisionToModel(int hydraulicTime, Chromosome chromosome);

        public abstract double GetOperationPenalty();

        public abstract void RecordOperationForHydraulicTime(int hydraulicTime);

        public abstract void ClearOperationRecord();

        public abstract void Save(BinaryWriter binaryWriter, Chromosome chromosome, 
            Type type);
        /// <summary>
        /// Number of genetic search decisions this object contributes.
        /// </summary>
        public abstract int GetNumberOfGADecisions();

        /// <summary>
        /// Allows derived classes to add decisions for GA to object. or add parameters to an existing decision. s
        /// </summary>
        public abstract void InitializeDecisions(DecisionGrouper decisionGrouper);

        /// <summary>
        /// Allows derived classes to compare what was used during optimization vs
        /// what was exported e.g., Tank Initial Level 
        /// </summary>
        public abstract void AfterDecisionsFinalized(DecisionGrouper decisionGrouper);
    } // class
} // namespace
