/*
 * Owns one pressure engine and exposes it through several narrower interfaces by casting the same
 * object, so every property returns that one instance seen through a different interface.
 * Disposing closes the engine and clears the reference, after which every property returns null.
 */
using Syrofen.Calculations.Pressure.NumericalEngine;
using System;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class PressureEngineInterfaceBroker : IDisposable
	{
		IPressureEngine m_pressureEngine;

		public PressureEngineInterfaceBroker(
			IPressureEngine pressureEngine)
		{
			m_pressureEngine = pressureEngine;
		}

		/// <summary>
		/// The null check makes repeated calls harmless, because a second call finds the field
		/// already cleared and does nothing.
		/// </summary>
		private void CloseEngine()
		{
			if (m_pressureEngine != null)
			{
				m_pressureEngine.Close();
				m_pressureEngine = null;
			}
		}

		public IPressureEngine PressureEngine
		{
			get
			{
				return m_pressureEngine;
			}
		}

		public IPressureEngineHydraulics PressureEngineHydraulics
		{
			get
			{
				// Nothing checks these casts at construction, so an engine lacking one of these
				// interfaces fails with InvalidCastException only when that property is read.
				return (IPressureEngineHydraulics)m_pressureEngine;
			}
		}

		public IPressureEngineLinks PressureEngineLinks
		{
			get
			{
				return (IPressureEngineLinks)m_pressureEngine;
			}
		}

		public IPressureEngineNodes PressureEngineNodes
		{
			get
			{
				return (IPressureEngineNodes)m_pressureEngine;
			}
		}

		public IPressureEnginePumps PressureEnginePumps
		{
			get
			{
				return (IPressureEnginePumps)m_pressureEngine;
			}
		}

		public IPressureEngineInventory PressureEngineInventory
		{
			get
			{
				return (IPressureEngineInventory)m_pressureEngine;
			}
		}

		public IPressureEngineReport PressureEngineReport
		{
			get
			{
				return (IPressureEngineReport)m_pressureEngine;
			}
		}

		public IPressureEngineTimes PressureEngineTimes
		{
			get
			{
				return (IPressureEngineTimes)m_pressureEngine;
			}
		}

		public IPressureEngineHydraulicOptions PressureEngineHydraulicOptions
		{
			get
			{
				return (IPressureEngineHydraulicOptions)m_pressureEngine;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// The engine is closed only when disposing is true, which is the path taken through the
		/// public Dispose method.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseEngine();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
