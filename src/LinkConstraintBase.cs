/*
 * Constraint base that keeps the pressure engine's link interface given at construction and
 * exposes it read-only to subclasses. The reference is set once and never replaced.
 */
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public abstract class LinkConstraintBase : ConstraintBase
	{
		public LinkConstraintBase(int elementID, string elementLabel, double penaltyFactor, IPressureEngineLinks pressureEngineLinks)
			: base(elementID, elementLabel, penaltyFactor)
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
