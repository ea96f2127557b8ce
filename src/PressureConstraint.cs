/*
 * For one node, records at each hydraulic time how far its computed pressure lies outside a
 * minimum–maximum band. It then writes the bounds, the penalty and the recorded series to a binary
 * stream.
 */
using System;

using System.Globalization;
using System.IO;

using Syrofen.Calculations.Pressure.NumericalEngine;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class PressureConstraint : NodeConstraintBase
	{
		double m_minimumPressure;
		double m_maximumPressure;

		public PressureConstraint(
			int elementID,
			string elementLabel,
			double penaltyFactor,
			IPressureEngineNodes pressureEngineNodes,
			double minimumPressure,
			double maximumPressure)
			: base(elementID, elementLabel, penaltyFactor, pressureEngineNodes)
		{
			m_minimumPressure = minimumPressure;
			m_maximumPressure = maximumPressure;
		}

		/// <summary>
		/// Finds the node by the invariant-culture text of ElementID and reads its pressure. It
		/// appends one entry each to Times, Violations and ActualValues, so the three lists stay
		/// index-aligned. The violation is signed: with bounds 20 and 80, a pressure of 85 records
		/// 5, 15 records -5 and 50 records 0.
		/// </summary>
		public override void RecordViolationForHydraulicTime(int hydraulicTime)
		{
			int nodeIndex = PressureEngineNodes.GetNodeIndex(ElementID.ToString(CultureInfo.InvariantCulture));
			double actualValue = PressureEngineNodes.Pressure(nodeIndex);
			Times.Add(hydraulicTime);

			if (actualValue > m_maximumPressure)
			{
				Violations.Add(actualValue - m_maximumPressure);
			}
			else if (actualValue < m_minimumPressure)
			{
				Violations.Add(actualValue - m_minimumPressure);
			}
			else
			{
				Violations.Add(0);
			}
			ActualValues.Add(actualValue);
		}

		public override void Save(BinaryWriter binaryWriter, Type type)
		{
			// Writes only when the runtime type matches exactly, so an instance of a derived type
			// writes nothing for this type; the write order here is the order a reader must
			// follow.
			if (this.GetType() == type)
			{
				binaryWriter.Write(ElementID);
				binaryWriter.Write(m_minimumPressure);
				binaryWriter.Write(m_maximumPressure);
				binaryWriter.Write(GetViolationPenalty());
				binaryWriter.Write(ElementLabel);

				SaveTimesViolationsAndValues(binaryWriter);
			}
		}

		public double MinimumPressure
		{
			get
			{
				return m_minimumPressure;
			}
		}

		public double MaximumPressure
		{
			get
			{
				return m_maximumPressure;
			}
		}
	}
}
