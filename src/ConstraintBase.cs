/*
 * Constraint violations are recorded per hydraulic time and turned into a penalty. Subclasses fill
 * three parallel lists, holding times, actual values and violations, through the protected
 * accessors when RecordViolationForHydraulicTime runs. GetViolationPenalty scales the mean
 * absolute violation by the penalty factor. SaveTimesViolationsAndValues writes the same records
 * in index order. ClearViolationRecord empties all three lists so the record can be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public abstract class ConstraintBase
    {
        /// <summary>
        /// The three lists are parallel, so one index is one record. The times count is the loop
        /// bound for both averaging and saving, so the violation and value lists must be at least
        /// as long.
        /// </summary>
        private List<int> m_times;
        private List<double> m_violations;
        private List<double> m_actualValues;
        private int m_elementID;
        private string m_elementLabel;
        private double m_penaltyFactor;

        public ConstraintBase(int elementID, string elementLabel, double penaltyFactor)
        {
            m_elementID = elementID;
            m_elementLabel = elementLabel;
            m_penaltyFactor = penaltyFactor;
            m_times = new List<int>();
            m_violations = new List<double>();
            m_actualValues = new List<double>();
        }

        public virtual void ClearViolationRecord()
        {
            m_times.Clear();
            m_violations.Clear();
            m_actualValues.Clear();
        } // ClearViolationRecord

        public abstract void RecordViolationForHydraulicTime(int hydraulicTime);

        public virtual double GetViolationPenalty()
        {
            // For example, violations of 2 and -4 average to 3 in absolute terms, so a factor of
            // 10 gives a penalty of 30.
            return GetAverageAbsoluteViolation() * PenaltyFactor;
        } // GetViolationPenalty

        public int ElementID
        {
            get
            {
                return m_elementID;
            }
        } // ElementID

        protected double GetAverageAbsoluteViolation()
        {
            int times = m_times.Count;

            // With no records the penalty is zero, and the division below is never reached with a
            // zero count.
            if (times == 0)
            {
                return 0.0;
            }

            double totalViolation = 0.0;

            for (int i = 0; i < times; ++i)
            {
                totalViolation += System.Math.Abs(m_violations[i]);
            } // for loop

            return (totalViolation / times);
        } // GetAverageAbsoluteViolation

        /// <summary>
        /// No record count is written; each record is an int followed by two doubles, in list
        /// order.
        /// </summary>
        protected void SaveTimesViolationsAndValues(BinaryWriter binaryWriter)
        {
            for (int i = 0; i < m_times.Count; ++i)
            {
                binaryWriter.Write(m_times[i]);
                binaryWriter.Write(m_actualValues[i]);
                binaryWriter.Write(m_violations[i]);
            }
        } // SaveTimesViolationsAndValues

        public abstract void Save(BinaryWriter binaryWriter, Type type);


        protected string ElementLabel
        {
            get
            {
                return m_elementLabel;
            }
        } // ElementLabel

        protected List<int> Times
        {
            get
            {
                return m_times;
            }
        } // Times

        protected List<double> Violations
        {
            get
            {
                return m_violations;
            }
        } // Violations

        protected List<double> ActualValues
        {
            get
            {
                return m_actualValues;
            }
        } // ActualValues

        protected double PenaltyFactor
        {
            get
            {
                return m_penaltyFactor;
            }
        } // PenaltyFactor
    } // class
} // namespace
