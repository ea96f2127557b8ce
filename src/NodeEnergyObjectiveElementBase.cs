/*
 * Energy objective base that keeps the pressure engine's node interface given at construction and
 * exposes it read-only to subclasses. The reference is set once and never replaced.
 */
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public abstract class NodeEnergyObjectiveElementBase : EnergyObjectiveElementBase
	{
		public NodeEnergyObjectiveElementBase(int elementID, string elementLabel, IPressureEngineNodes pressureEngineNodes)
			: base(elementID, elementLabel)
		{
			m_pressureEngineNodes = pressureEngineNodes;
		}

		protected IPressureEngineNodes PressureEngineNodes
		{
			get
			{
				return m_pressureEngineNodes;
			}
		}

		private IPressureEngineNodes m_pressureEngineNodes;
	}
}
