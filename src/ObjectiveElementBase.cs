/*
 * Base for objective elements, identified by an ID and a label that only subclasses can read.
 * Subclasses record a value at each hydraulic time and report a single objective value from those
 * records. They clear the record between uses and write it to a binary stream.
 */
using System;
using Syrofen.Calculations.GeneticAlgorithm;
using System.IO;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public abstract class ObjectiveElementBase
    {
        private int m_elementID;
        private string m_elementLabel;

        public ObjectiveElementBase(int elementID, string elementLabel)
        {
            m_elementID = elementID;
            m_elementLabel = elementLabel;
        } // ObjectiveElement

        protected int ElementID
        {
            get
            {
                return m_elementID;
            }
        } // ElementID

        protected string ElementLabel
        {
            get
            {
                return m_elementLabel;
            }
        } // ElementLabel

        /// <summary>
        /// The derived class decides how recorded values are combined into this result.
        /// </summary>
        public abstract double GetObjectiveValue();
        public abstract void RecordObjectiveValueForHydraulicTime(int hydraulicTime);
        public abstract void ClearObjectiveValueRecord();
        public abstract void Save(BinaryWriter binaryWriter, Type type);
    } // class
} // namespace
