/*
 * List of objective elements that requires tank objectives to come after all others, and records
 * where the first tank objective sits.
 */
using System;
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class ObjectiveElementList : GenericList<ObjectiveElementBase>
	{
		#region CtorDtor
		public ObjectiveElementList()
		{
			m_tankObjectiveAdded = false;
		}
		#endregion

		#region GenericList override methods
		public override void Add(ObjectiveElementBase item)
		{
			TankObjectiveElement tankObjective = item as TankObjectiveElement;

			// Example: after two other objectives the index is 2, and adding a tank keeps it at 2.
			// Any later non-tank objective throws before it is added. Until a tank arrives the
			// index equals the count, so an empty list reports 0.
			if ((m_tankObjectiveAdded == false) && 
				(tankObjective != null))
			{
				m_firstTankObjectiveIndex = ListInternal.Count;
				m_tankObjectiveAdded = true;
			}

			if ((m_tankObjectiveAdded) && 
				(tankObjective == null))
			{
				throw (new Exception("Must add tank objectives after all other objective types."));
			}

			ListInternal.Add(item);

			if (m_tankObjectiveAdded == false)
			{
				m_firstTankObjectiveIndex = ListInternal.Count;
			}
		}
		#endregion
		
		#region Properties
		public int FirstTankObjectiveIndex
		{
			get{return m_firstTankObjectiveIndex;}
		}

		private bool TankObjectiveAdded
		{
			get{return m_tankObjectiveAdded;}
		}
		#endregion

		#region Member variables
		private int m_firstTankObjectiveIndex;
		private bool m_tankObjectiveAdded;
		#endregion
	}
}
