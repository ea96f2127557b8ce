/*
 * Adds to an objective element a list of recorded hydraulic times, which subclasses fill through
 * Times. Subclasses also report total energy use and cost.
 */
using System.Collections.Generic;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    public abstract class EnergyObjectiveElementBase : ObjectiveElementBase
    {
        private List<int> m_times;

        public EnergyObjectiveElementBase(int elementID, string elementLabel) 
            : base(elementID, elementLabel)
        {
            m_times = new List<int>();
        }

        public abstract double GetTotalEnergyUse();
        public abstract double GetTotalEnergyCost();

        /// <summary>
        /// Only the time list is cleared by this override; any records that subclasses keep are not
        /// touched here.
        /// </summary>
        public override void ClearObjectiveValueRecord()
        {
            m_times.Clear();
        } // ClearObjectiveValueRecord

        protected List<int> Times
        {
            get
            {
                return m_times;
            }
        } // Times
    } // class
} // namespace
