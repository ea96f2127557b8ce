/*
 * Motor efficiency lookup in two modes. One is a curve built from unitized fields and flagged as a
 * variable speed drive. The other is a single fixed efficiency with an empty curve.
 * GetEfficiencyForSpeed returns the fixed value in the second mode and interpolates the curve by
 * speed in the first.
 */
using System;
using Syrofen.Support.Support;
using Syrofen.Math;
using Syrofen.Domain;
using Syrofen.Support.User;
using Syrofen.Calculations.Support;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
	public class MotorEfficiencyCurve : GenericCurve
	{
		public MotorEfficiencyCurve(int count, IUnitizedField xValuesField, IUnitizedField yValuesField)
			: base (count, xValuesField, yValuesField)
		{
			m_isVariableSpeedDrive = true;
		}

		public MotorEfficiencyCurve(double motorEfficiency)
			: base(new Double[]{}, new Double[]{})
		{
			m_isVariableSpeedDrive = false;
			m_motorEfficiency = motorEfficiency;
		}

		public double GetEfficiencyForSpeed(double speed)
		{
			if (!IsVariableSpeedDrive)
			{
				// In fixed mode the speed argument is ignored.
				return MotorEfficiency;
			}

			return InterpolateForKnownX(speed);
		}

		private bool IsVariableSpeedDrive
		{
			get{return m_isVariableSpeedDrive;}
		}

		private double MotorEfficiency
		{
			get{return m_motorEfficiency;}
		}

		private bool m_isVariableSpeedDrive;
		private double m_motorEfficiency;
	}
}
