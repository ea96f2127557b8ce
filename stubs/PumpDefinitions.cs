// Stand-in for the host modeling program's pump definition calculators: the head curve of a pump
// definition (used by the scheduler for the maximum flow and by the hydraulic engine stand-in for the
// operating point) and its efficiency at a relative speed and flow (affinity laws).
//
// Pump definition fields (support table IdahoPumpDefinition, SI working units):
//   PumpDefinitionType (int, PumpDefinitionTypeEnum) and the head curve as the collection PumpCurve with
//   rows { PumpCurve_Flow, PumpCurve_Head }:
//     DesignPoint / DesignPointOneToThreeNormal: 1 row, the design point (Q, H); the curve is
//       H(q) = 4/3 H - (H / 3) (q / Q)^2, shutoff 4/3 H, zero head at 2 Q;
//     DesignPointExtended: 3 rows (shutoff, design, maximum operating point), the parabola through them;
//     DesignPointExtended_4Point and MultiplePoint: 4 or at least 2 rows, flows rising and heads falling,
//       straight lines between them (the last row is the largest flow the pump delivers);
//     ConstantPower: PumpDefinition_Power (kW of water power), H(q) = 1000 P / (rho g q); its largest flow
//       is the one lifted 1 m.
//   PumpEfficiencyType (int, PumpEfficiencyTypeEnum):
//     ConstantEfficiency: PumpDefinition_ConstantEfficiency;
//     BestEfficiencyPoint: PumpDefinition_BEPFlow, PumpDefinition_BEPEfficiency; eta(q) = eta_b (2x - x^2), x = q / q_b;
//     MultipleEfficiencyPoints: collection EfficiencyCurve, rows { EfficiencyCurve_Flow, EfficiencyCurve_Efficiency }.
//   Motor: IdahoPumpDefinition_IsVariableSpeedDrive (bool), IdahoPumpDefinition_MotorEfficiency (double),
//   SpeedEfficiencyCurve rows { SpeedEfficiencyCurve_Speed, SpeedEfficiencyCurve_Efficiency } (read by the engine).
// At relative speed s a pump follows the affinity laws: H_s(Q) = s^2 H(Q / s), eta_s(Q) = eta(Q / s).

#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;

using Syrofen.Domain;

#endregion

namespace Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions
{
	/// <summary>
	/// Stored values of IdahoPumpDefinition.PumpDefinitionType.
	/// </summary>
	public enum PumpDefinitionTypeEnum
	{
		ConstantPower = 0,
		DesignPoint = 1,
		DesignPointOneToThreeNormal = 2,
		DesignPointExtended = 3,
		DesignPointExtended_4Point = 4,
		MultiplePoint = 5
	}

	/// <summary>
	/// The number of points of an extended design point definition.
	/// </summary>
	public enum ExtendedPumpDefinitionType
	{
		ThreePoint,
		FourPoint
	}

	/// <summary>
	/// Stored values of IdahoPumpDefinition.PumpEfficiencyType.
	/// </summary>
	public enum PumpEfficiencyTypeEnum
	{
		ConstantEfficiency = 0,
		BestEfficiencyPoint = 1,
		MultipleEfficiencyPoints = 2
	}

	/// <summary>
	/// Computes figures of a pump definition's head curve.
	/// </summary>
	public interface IPumpDefinitionCalculator
	{
		/// <summary>The largest flow of the definition's head curve at full speed; 0 when its data are unusable.</summary>
		double ComputeMaximumBEPFlow(int pumpDefinitionId);
	}

	/// <summary>
	/// Base of the pump definition calculators: reads a definition's head curve.
	/// </summary>
	public abstract class PumpDefinitionCalculatorBase : IPumpDefinitionCalculator
	{
		#region Construction

		/// <summary>Creates a calculator reading definitions from their support table.</summary>
		protected PumpDefinitionCalculatorBase(ISupportElementManager pumpDefinitionManager)
		{
			m_pumpDefinitionManager = pumpDefinitionManager;
		}

		#endregion

		#region Public Methods

		/// <summary>The largest flow of the head curve; 0 when its data are unusable.</summary>
		public double ComputeMaximumBEPFlow(int pumpDefinitionId)
		{
			PumpHeadCurve headCurve = GetHeadCurve(pumpDefinitionId);
			return headCurve == null ? 0.0 : headCurve.MaximumFlow;
		}

		#endregion

		#region Internal Methods

		/// <summary>The calculator for a definition type.</summary>
		internal static PumpDefinitionCalculatorBase NewCalculator(PumpDefinitionTypeEnum pumpDefinitionType, ISupportElementManager pumpDefinitionManager)
		{
			switch (pumpDefinitionType)
			{
				case PumpDefinitionTypeEnum.ConstantPower:
					return new PumpDefinitionConstantPowerCalculator(pumpDefinitionManager);
				case PumpDefinitionTypeEnum.DesignPoint:
				case PumpDefinitionTypeEnum.DesignPointOneToThreeNormal:
					return new PumpDefinitionDesignPointCalculator(pumpDefinitionManager);
				case PumpDefinitionTypeEnum.DesignPointExtended:
					return new PumpDefinitionDesignPointExtendedCalculator(pumpDefinitionManager, ExtendedPumpDefinitionType.ThreePoint);
				case PumpDefinitionTypeEnum.DesignPointExtended_4Point:
					return new PumpDefinitionDesignPointExtendedCalculator(pumpDefinitionManager, ExtendedPumpDefinitionType.FourPoint);
				case PumpDefinitionTypeEnum.MultiplePoint:
					return new PumpDefinitionMultiplePointCalculator(pumpDefinitionManager);
				default:
					throw new ArgumentException("Unknown pump definition type " + pumpDefinitionType.ToString() + ".");
			}
		}

		/// <summary>The definition's head curve at full speed, or null when its data are unusable.</summary>
		internal abstract PumpHeadCurve GetHeadCurve(int pumpDefinitionId);

		#endregion

		#region Protected Methods

		/// <summary>The PumpCurve rows as flows and heads; false without the collection or with an incomplete row.</summary>
		protected bool ReadCurvePoints(int pumpDefinitionId, out double[] flows, out double[] heads)
		{
			return PumpDefinitionData.ReadRows(m_pumpDefinitionManager, pumpDefinitionId, "PumpCurve", "PumpCurve_Flow", "PumpCurve_Head", out flows, out heads);
		}

		/// <summary>A numeric field of the definition, NaN when unset.</summary>
		protected double ReadDouble(int pumpDefinitionId, string fieldName)
		{
			return PumpDefinitionData.ReadDouble(m_pumpDefinitionManager, pumpDefinitionId, fieldName);
		}

		#endregion

		#region Private Fields

		private readonly ISupportElementManager m_pumpDefinitionManager;

		#endregion
	}

	/// <summary>
	/// Constant (water) power definitions.
	/// </summary>
	public class PumpDefinitionConstantPowerCalculator : PumpDefinitionCalculatorBase
	{
		/// <summary>Creates the calculator.</summary>
		public PumpDefinitionConstantPowerCalculator(ISupportElementManager pumpDefinitionManager)
			: base(pumpDefinitionManager)
		{
		}

		internal override PumpHeadCurve GetHeadCurve(int pumpDefinitionId)
		{
			double power = ReadDouble(pumpDefinitionId, "PumpDefinition_Power");
			return power > 0.0 ? PumpHeadCurve.ConstantPower(power) : null;
		}
	}

	/// <summary>
	/// Design point definitions.
	/// </summary>
	public class PumpDefinitionDesignPointCalculator : PumpDefinitionCalculatorBase
	{
		/// <summary>Creates the calculator.</summary>
		public PumpDefinitionDesignPointCalculator(ISupportElementManager pumpDefinitionManager)
			: base(pumpDefinitionManager)
		{
		}

		internal override PumpHeadCurve GetHeadCurve(int pumpDefinitionId)
		{
			double[] flows;
			double[] heads;
			if (!ReadCurvePoints(pumpDefinitionId, out flows, out heads) || flows.Length != 1 || flows[0] <= 0.0 || heads[0] <= 0.0)
			{
				return null;
			}

			double designFlow = flows[0];
			double designHead = heads[0];
			return PumpHeadCurve.Quadratic(4.0 / 3.0 * designHead, 0.0, -designHead / (3.0 * designFlow * designFlow));
		}
	}

	/// <summary>
	/// Extended design point definitions (three or four points).
	/// </summary>
	public class PumpDefinitionDesignPointExtendedCalculator : PumpDefinitionCalculatorBase
	{
		/// <summary>Creates the calculator for three or four point definitions.</summary>
		public PumpDefinitionDesignPointExtendedCalculator(ISupportElementManager pumpDefinitionManager, ExtendedPumpDefinitionType extendedPumpDefinitionType)
			: base(pumpDefinitionManager)
		{
			m_extendedPumpDefinitionType = extendedPumpDefinitionType;
		}

		internal override PumpHeadCurve GetHeadCurve(int pumpDefinitionId)
		{
			double[] flows;
			double[] heads;
			if (!ReadCurvePoints(pumpDefinitionId, out flows, out heads))
			{
				return null;
			}

			if (m_extendedPumpDefinitionType == ExtendedPumpDefinitionType.FourPoint)
			{
				return flows.Length == 4 ? PumpHeadCurve.Points(flows, heads) : null;
			}

			if (flows.Length != 3 || !PumpHeadCurve.IsFalling(flows, heads))
			{
				return null;
			}

			// The parabola through the three points (Newton's divided differences).
			double slope01 = (heads[1] - heads[0]) / (flows[1] - flows[0]);
			double slope12 = (heads[2] - heads[1]) / (flows[2] - flows[1]);
			double c2 = (slope12 - slope01) / (flows[2] - flows[0]);
			double c1 = slope01 - c2 * (flows[0] + flows[1]);
			double c0 = heads[0] - c1 * flows[0] - c2 * flows[0] * flows[0];
			return PumpHeadCurve.Quadratic(c0, c1, c2);
		}

		private readonly ExtendedPumpDefinitionType m_extendedPumpDefinitionType;
	}

	/// <summary>
	/// Multiple point definitions.
	/// </summary>
	public class PumpDefinitionMultiplePointCalculator : PumpDefinitionCalculatorBase
	{
		/// <summary>Creates the calculator.</summary>
		public PumpDefinitionMultiplePointCalculator(ISupportElementManager pumpDefinitionManager)
			: base(pumpDefinitionManager)
		{
		}

		internal override PumpHeadCurve GetHeadCurve(int pumpDefinitionId)
		{
			double[] flows;
			double[] heads;
			if (!ReadCurvePoints(pumpDefinitionId, out flows, out heads) || flows.Length < 2)
			{
				return null;
			}

			return PumpHeadCurve.Points(flows, heads);
		}
	}

	/// <summary>
	/// A full speed head curve H(q) with falling head; q from 0 to MaximumFlow.
	/// </summary>
	internal sealed class PumpHeadCurve
	{
		#region Construction

		private PumpHeadCurve()
		{
		}

		/// <summary>H(q) = c0 + c1 q + c2 q^2 up to its zero; null when it has no falling part above zero head.</summary>
		internal static PumpHeadCurve Quadratic(double c0, double c1, double c2)
		{
			double maximumFlow;
			if (System.Math.Abs(c2) < 1e-12)
			{
				maximumFlow = c1 < 0.0 ? -c0 / c1 : double.NaN;
			}
			else
			{
				double discriminant = c1 * c1 - 4.0 * c2 * c0;
				maximumFlow = (discriminant >= 0.0 && c2 < 0.0) ? (-c1 - System.Math.Sqrt(discriminant)) / (2.0 * c2) : double.NaN;
			}

			if (c0 <= 0.0 || double.IsNaN(maximumFlow) || maximumFlow <= 0.0 || c1 + 2.0 * c2 * maximumFlow >= 0.0)
			{
				return null;
			}

			PumpHeadCurve curve = new PumpHeadCurve();
			curve.m_coefficients = new double[] { c0, c1, c2 };
			curve.m_maximumFlow = maximumFlow;
			return curve;
		}

		/// <summary>Straight lines through points of rising flow and falling head; null otherwise.</summary>
		internal static PumpHeadCurve Points(double[] flows, double[] heads)
		{
			if (!IsFalling(flows, heads) || heads[0] <= 0.0)
			{
				return null;
			}

			PumpHeadCurve curve = new PumpHeadCurve();
			curve.m_flows = flows;
			curve.m_heads = heads;
			curve.m_maximumFlow = flows[flows.Length - 1];
			return curve;
		}

		/// <summary>H(q) = 1000 P / (rho g q); the largest flow is the one lifted 1 m.</summary>
		internal static PumpHeadCurve ConstantPower(double powerInKilowatts)
		{
			PumpHeadCurve curve = new PumpHeadCurve();
			curve.m_power = powerInKilowatts;
			curve.m_maximumFlow = 1000.0 * powerInKilowatts / (WaterDensity * Gravity);
			return curve;
		}

		/// <summary>True for flows rising from 0 or more and heads not rising.</summary>
		internal static bool IsFalling(double[] flows, double[] heads)
		{
			if (flows.Length == 0 || flows[0] < 0.0)
			{
				return false;
			}

			for (int i = 1; i < flows.Length; ++i)
			{
				if (flows[i] <= flows[i - 1] || heads[i] > heads[i - 1])
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region Internal Members

		/// <summary>Density of water, kg/m3.</summary>
		internal const double WaterDensity = 1000.0;

		/// <summary>Gravity, m/s2.</summary>
		internal const double Gravity = 9.81;

		/// <summary>The largest flow the curve delivers.</summary>
		internal double MaximumFlow
		{
			get { return m_maximumFlow; }
		}

		/// <summary>The head at a full speed flow (flow clamped to 0..MaximumFlow).</summary>
		internal double Head(double flow)
		{
			double q = System.Math.Max(0.0, System.Math.Min(flow, m_maximumFlow));
			if (m_coefficients != null)
			{
				return m_coefficients[0] + m_coefficients[1] * q + m_coefficients[2] * q * q;
			}

			if (m_flows != null)
			{
				return Syrofen.Math.GenericCurve.Interpolate(m_flows, m_heads, q);
			}

			return q > 0.0 ? 1000.0 * m_power / (WaterDensity * Gravity * q) : double.PositiveInfinity;
		}

		/// <summary>
		/// The full speed flow delivering the head: -1 when the head is at or above shutoff (the pump
		/// cannot lift it), MaximumFlow when it is at or below the curve's end.
		/// </summary>
		internal double FlowAtHead(double head)
		{
			if (head >= Head(0.0))
			{
				return -1.0;
			}

			if (head <= Head(m_maximumFlow))
			{
				return m_maximumFlow;
			}

			double low = 0.0;
			double high = m_maximumFlow;
			for (int iteration = 0; iteration < 60; ++iteration)
			{
				double middle = 0.5 * (low + high);
				if (Head(middle) > head)
				{
					low = middle;
				}
				else
				{
					high = middle;
				}
			}

			return 0.5 * (low + high);
		}

		#endregion

		#region Private Fields

		private double[] m_coefficients;
		private double[] m_flows;
		private double[] m_heads;
		private double m_power;
		private double m_maximumFlow;

		#endregion
	}

	/// <summary>
	/// Reads pump definition fields leniently (int or double).
	/// </summary>
	internal static class PumpDefinitionData
	{
		internal static double ReadDouble(ISupportElementManager manager, int pumpDefinitionId, string fieldName)
		{
			object value = manager.GetFieldValue(fieldName, pumpDefinitionId);
			return value == null || value is string ? double.NaN : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		internal static bool ReadRows(ISupportElementManager manager, int pumpDefinitionId, string collectionName, string xFieldName, string yFieldName, out double[] xValues, out double[] yValues)
		{
			xValues = null;
			yValues = null;
			ICollectionFieldListManager rows = manager.GetFieldValue(collectionName, pumpDefinitionId) as ICollectionFieldListManager;
			if (rows == null)
			{
				return false;
			}

			IUnitizedField xField = (IUnitizedField)rows.Field(xFieldName);
			IUnitizedField yField = (IUnitizedField)rows.Field(yFieldName);
			xValues = new double[rows.Count];
			yValues = new double[rows.Count];
			for (int i = 0; i < rows.Count; ++i)
			{
				if (xField.GetValue(i) == null || yField.GetValue(i) == null)
				{
					return false;
				}

				xValues[i] = xField.GetDoubleValue(i);
				yValues[i] = yField.GetDoubleValue(i);
			}

			return true;
		}
	}

	/// <summary>
	/// The efficiencies computed for a series of operating points.
	/// </summary>
	public class PumpCurveEfficiencyField
	{
		internal PumpCurveEfficiencyField(double[] efficiencies)
		{
			m_efficiencies = efficiencies;
		}

		/// <summary>One efficiency (fraction) per operating point.</summary>
		public double[] GetEfficiency()
		{
			return m_efficiencies;
		}

		private readonly double[] m_efficiencies;
	}

	/// <summary>
	/// Computes a pump definition's efficiency.
	/// </summary>
	public interface IEfficiencyCurveCalculator
	{
		/// <summary>True when the definition's efficiency data are usable for flows in the range.</summary>
		bool Compute(int pumpDefinitionId, double minimumFlow, double maximumFlow);

		/// <summary>Computes the efficiency at each (relative speed, flow) pair.</summary>
		void ComputePumpCurveEfficiency(int pumpDefinitionId, double[] relativeSpeeds, double[] flows, double minimumFlow, double maximumFlow);

		/// <summary>True when the last ComputePumpCurveEfficiency succeeded.</summary>
		bool PumpCurveEfficiencyComputed { get; }

		/// <summary>The efficiencies of the last ComputePumpCurveEfficiency.</summary>
		PumpCurveEfficiencyField GetPumpCurveEfficiencyField();
	}

	/// <summary>
	/// Base of the efficiency calculators: the full speed efficiency curve eta(q) moved along the
	/// affinity laws.
	/// </summary>
	public abstract class EfficiencyCurveCalculatorBase : IEfficiencyCurveCalculator
	{
		#region Construction

		/// <summary>Creates a calculator reading definitions from their support table.</summary>
		protected EfficiencyCurveCalculatorBase(ISupportElementManager pumpDefinitionManager)
		{
			m_pumpDefinitionManager = pumpDefinitionManager;
		}

		/// <summary>The calculator for an efficiency type.</summary>
		public static IEfficiencyCurveCalculator NewEfficiencyCalculator(PumpEfficiencyTypeEnum pumpEfficiencyType, ISupportElementManager pumpDefinitionManager)
		{
			switch (pumpEfficiencyType)
			{
				case PumpEfficiencyTypeEnum.ConstantEfficiency:
					return new ConstantEfficiencyCurveCalculator(pumpDefinitionManager);
				case PumpEfficiencyTypeEnum.BestEfficiencyPoint:
					return new BestEfficiencyPointCurveCalculator(pumpDefinitionManager);
				case PumpEfficiencyTypeEnum.MultipleEfficiencyPoints:
					return new MultipleEfficiencyPointsCurveCalculator(pumpDefinitionManager);
				default:
					throw new ArgumentException("Unknown pump efficiency type " + pumpEfficiencyType.ToString() + ".");
			}
		}

		#endregion

		#region IEfficiencyCurveCalculator

		/// <summary>
		/// True when the data are complete and the efficiency stays within 0..1 and is above 0
		/// somewhere for flows from minimumFlow to maximumFlow (which must be above minimumFlow).
		/// </summary>
		public bool Compute(int pumpDefinitionId, double minimumFlow, double maximumFlow)
		{
			if (!(maximumFlow > minimumFlow) || !HasUsableData(pumpDefinitionId, minimumFlow, maximumFlow))
			{
				return false;
			}

			const int Samples = 20;
			bool anyPositive = false;
			for (int i = 0; i <= Samples; ++i)
			{
				double efficiency = GetFullSpeedEfficiency(pumpDefinitionId, minimumFlow + (maximumFlow - minimumFlow) * i / Samples);
				if (double.IsNaN(efficiency) || efficiency < 0.0 || efficiency > 1.0)
				{
					return false;
				}

				anyPositive |= efficiency > 0.0;
			}

			return anyPositive;
		}

		/// <summary>
		/// Efficiency at relative speed s and flow Q is eta(Q / s), kept within 0..1; 0 for a stopped pump.
		/// Fails (PumpCurveEfficiencyComputed false) when the data are unusable for the flow range.
		/// </summary>
		public void ComputePumpCurveEfficiency(int pumpDefinitionId, double[] relativeSpeeds, double[] flows, double minimumFlow, double maximumFlow)
		{
			m_computed = false;
			m_efficiencyField = new PumpCurveEfficiencyField(new double[0]);
			if (relativeSpeeds.Length != flows.Length || !Compute(pumpDefinitionId, minimumFlow, maximumFlow))
			{
				return;
			}

			double[] efficiencies = new double[flows.Length];
			for (int i = 0; i < flows.Length; ++i)
			{
				if (relativeSpeeds[i] > 0.0 && flows[i] > 0.0)
				{
					double efficiency = GetFullSpeedEfficiency(pumpDefinitionId, flows[i] / relativeSpeeds[i]);
					efficiencies[i] = System.Math.Max(0.0, System.Math.Min(1.0, efficiency));
				}
			}

			m_efficiencyField = new PumpCurveEfficiencyField(efficiencies);
			m_computed = true;
		}

		/// <summary>True when the last ComputePumpCurveEfficiency succeeded.</summary>
		public bool PumpCurveEfficiencyComputed
		{
			get { return m_computed; }
		}

		/// <summary>The efficiencies of the last ComputePumpCurveEfficiency.</summary>
		public PumpCurveEfficiencyField GetPumpCurveEfficiencyField()
		{
			return m_efficiencyField ?? new PumpCurveEfficiencyField(new double[0]);
		}

		#endregion

		#region Protected Members

		/// <summary>The full speed efficiency at a flow; NaN when data are missing.</summary>
		protected abstract double GetFullSpeedEfficiency(int pumpDefinitionId, double flow);

		/// <summary>True when the data are complete for the flow range.</summary>
		protected abstract bool HasUsableData(int pumpDefinitionId, double minimumFlow, double maximumFlow);

		/// <summary>The definitions' support table.</summary>
		protected ISupportElementManager PumpDefinitionManager
		{
			get { return m_pumpDefinitionManager; }
		}

		#endregion

		#region Private Fields

		private readonly ISupportElementManager m_pumpDefinitionManager;
		private bool m_computed;
		private PumpCurveEfficiencyField m_efficiencyField;

		#endregion
	}

	/// <summary>
	/// One efficiency for every flow.
	/// </summary>
	internal sealed class ConstantEfficiencyCurveCalculator : EfficiencyCurveCalculatorBase
	{
		internal ConstantEfficiencyCurveCalculator(ISupportElementManager pumpDefinitionManager)
			: base(pumpDefinitionManager)
		{
		}

		protected override double GetFullSpeedEfficiency(int pumpDefinitionId, double flow)
		{
			return PumpDefinitionData.ReadDouble(PumpDefinitionManager, pumpDefinitionId, "PumpDefinition_ConstantEfficiency");
		}

		protected override bool HasUsableData(int pumpDefinitionId, double minimumFlow, double maximumFlow)
		{
			double efficiency = GetFullSpeedEfficiency(pumpDefinitionId, 0.0);
			return efficiency > 0.0 && efficiency <= 1.0;
		}
	}

	/// <summary>
	/// A parabola through the best efficiency point, zero at no flow and at twice the BEP flow.
	/// </summary>
	internal sealed class BestEfficiencyPointCurveCalculator : EfficiencyCurveCalculatorBase
	{
		internal BestEfficiencyPointCurveCalculator(ISupportElementManager pumpDefinitionManager)
			: base(pumpDefinitionManager)
		{
		}

		protected override double GetFullSpeedEfficiency(int pumpDefinitionId, double flow)
		{
			double bestFlow = PumpDefinitionData.ReadDouble(PumpDefinitionManager, pumpDefinitionId, "PumpDefinition_BEPFlow");
			double bestEfficiency = PumpDefinitionData.ReadDouble(PumpDefinitionManager, pumpDefinitionId, "PumpDefinition_BEPEfficiency");
			double x = flow / bestFlow;
			return System.Math.Max(0.0, bestEfficiency * (2.0 * x - x * x));
		}

		protected override bool HasUsableData(int pumpDefinitionId, double minimumFlow, double maximumFlow)
		{
			double bestFlow = PumpDefinitionData.ReadDouble(PumpDefinitionManager, pumpDefinitionId, "PumpDefinition_BEPFlow");
			double bestEfficiency = PumpDefinitionData.ReadDouble(PumpDefinitionManager, pumpDefinitionId, "PumpDefinition_BEPEfficiency");
			return bestFlow > minimumFlow && bestFlow <= maximumFlow && bestEfficiency > 0.0 && bestEfficiency <= 1.0;
		}
	}

	/// <summary>
	/// Straight lines between efficiency points, held flat past the ends.
	/// </summary>
	internal sealed class MultipleEfficiencyPointsCurveCalculator : EfficiencyCurveCalculatorBase
	{
		internal MultipleEfficiencyPointsCurveCalculator(ISupportElementManager pumpDefinitionManager)
			: base(pumpDefinitionManager)
		{
		}

		protected override double GetFullSpeedEfficiency(int pumpDefinitionId, double flow)
		{
			double[] flows;
			double[] efficiencies;
			if (!ReadPoints(pumpDefinitionId, out flows, out efficiencies))
			{
				return double.NaN;
			}

			return Syrofen.Math.GenericCurve.Interpolate(flows, efficiencies, flow);
		}

		protected override bool HasUsableData(int pumpDefinitionId, double minimumFlow, double maximumFlow)
		{
			double[] flows;
			double[] efficiencies;
			if (!ReadPoints(pumpDefinitionId, out flows, out efficiencies) || flows.Length == 0)
			{
				return false;
			}

			for (int i = 1; i < flows.Length; ++i)
			{
				if (flows[i] <= flows[i - 1])
				{
					return false;
				}
			}

			return true;
		}

		private bool ReadPoints(int pumpDefinitionId, out double[] flows, out double[] efficiencies)
		{
			return PumpDefinitionData.ReadRows(PumpDefinitionManager, pumpDefinitionId, "EfficiencyCurve", "EfficiencyCurve_Flow", "EfficiencyCurve_Efficiency", out flows, out efficiencies);
		}
	}
}
