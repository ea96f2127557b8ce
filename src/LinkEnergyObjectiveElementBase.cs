/*
 * Energy objective base that keeps the pressure engine's link interface given at construction and
 * exposes it read-only to subclasses. The reference is set once and never replaced.
 */
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public abstract class LinkEnergyObjectiveElementBase : EnergyObjectiveElementBase
	{
		public LinkEnergyObjectiveElementBase(int elementID, string elementLabel, IPressureEngineLinks pressureEngineLinks)
			: base(elementID, elementLabel)
		{
			m_pressureEngineLinks = pressureEngineLinks;
		}

		protected IPressureEngineLinks PressureEngineLinks
		{
			get
			{
				return m_pressureEngineLinks;
			}
		}

		private IPressureEngineLinks m_pressureEngineLinks;
	}
}
