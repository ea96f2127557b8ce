// Stand-in for the host modeling program's shared support libraries: user notifications and their
// message keys, units, small math and text helpers, ID collections, curves, the water model's unit
// factors and the licence holder. Only the members the scheduler engine calls are here.

#region Imported Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace Syrofen.Support.User
{
	/// <summary>
	/// One message for the user about one model element.
	/// </summary>
	public interface IUserNotification
	{
		/// <summary>ID of the element the message is about (0 when it is about no element).</summary>
		int ElementId { get; }

		/// <summary>The message key; 0 (no named key) for messages of the hydraulic engine.</summary>
		MessageKeys MessageKey { get; }

		/// <summary>Readable text of the message.</summary>
		string Message { get; }
	}

	/// <summary>
	/// A plain user notification.
	/// </summary>
	public class UserNotification : IUserNotification
	{
		#region Construction

		/// <summary>
		/// Creates a notification for an element with a message key and its parameters.
		/// </summary>
		public UserNotification(int elementId, MessageKeys messageKey, object[] messageParameters, string message)
		{
			m_elementId = elementId;
			m_messageKey = messageKey;
			m_message = message ?? BuildMessage(elementId, messageKey, messageParameters ?? new object[0]);
		}

		#endregion

		#region Public Properties

		/// <summary>ID of the element the message is about.</summary>
		public int ElementId { get { return m_elementId; } }

		/// <summary>The message key.</summary>
		public MessageKeys MessageKey { get { return m_messageKey; } }

		/// <summary>Readable text of the message.</summary>
		public string Message { get { return m_message; } }

		#endregion

		#region Private Methods

		private static string BuildMessage(int elementId, MessageKeys messageKey, object[] messageParameters)
		{
			string text = string.Format(CultureInfo.InvariantCulture, "Element {0}: {1}", elementId, messageKey);
			if (messageParameters.Length > 0)
			{
				List<string> parameterTexts = new List<string>();
				foreach (object parameter in messageParameters)
				{
					parameterTexts.Add(Convert.ToString(parameter, CultureInfo.InvariantCulture));
				}

				text += " (" + string.Join(", ", parameterTexts) + ")";
			}

			return text;
		}

		#endregion

		#region Private Fields

		private int m_elementId;
		private MessageKeys m_messageKey;
		private string m_message;

		#endregion
	}

	/// <summary>
	/// The keys of the messages the scheduler engine reports.
	/// </summary>
	public enum MessageKeys
	{
		SchedulerCancelledDueToOversizedProblem = 1,
		SchedulerDuplicatePressureConstraintReference = 2,
		SchedulerDuplicatePumpBatteryObjectiveReference = 3,
		SchedulerDuplicatePumpDecisionReference = 4,
		SchedulerDuplicatePumpObjectiveReference = 5,
		SchedulerDuplicatePumpStartConstraintReference = 6,
		SchedulerDuplicateTankConstraintReference = 7,
		SchedulerDuplicateTankObjectiveReference = 8,
		SchedulerDuplicateVelocityConstraintReference = 9,
		SchedulerInvalidConstantPowerPumpReference = 10,
		SchedulerInvalidCreepDownRate = 11,
		SchedulerInvalidCreepUpRate = 12,
		SchedulerInvalidCrossOverPoints = 13,
		SchedulerInvalidCrossOverRate = 14,
		SchedulerInvalidCutRate = 15,
		SchedulerInvalidEliteMateRate = 16,
		SchedulerInvalidElitePopulationSize = 17,
		SchedulerInvalidInitialTankLevelAboveMaxAllowableTankLevel = 18,
		SchedulerInvalidInitialTankLevelBelowMinAllowableTankLevel = 19,
		SchedulerInvalidMaxTankLevelAboveActualMaxTankLevel = 20,
		SchedulerInvalidMaxTankLevelBelowMinDesiredTankLevel = 21,
		SchedulerInvalidMaximumEras = 22,
		SchedulerInvalidMaximumGenerations = 23,
		SchedulerInvalidMaximumNonImprovementGenerations = 24,
		SchedulerInvalidMaximumSpeed = 25,
		SchedulerInvalidMaximumTrials = 26,
		SchedulerInvalidMaximumVelocity = 27,
		SchedulerInvalidMinTankLevelBelowActualMinTankLevel = 28,
		SchedulerInvalidMinToMaxTankLevels = 29,
		SchedulerInvalidMinimumSpeed = 30,
		SchedulerInvalidMinimumToMaximumSpeed = 31,
		SchedulerInvalidMutationRate = 32,
		SchedulerInvalidPenalty = 33,
		SchedulerInvalidPopulationSize = 34,
		SchedulerInvalidPressureBoundsConstraint = 35,
		SchedulerInvalidPressureBoundsNode = 36,
		SchedulerInvalidPressureConstraintNodeReference = 37,
		SchedulerInvalidPricingStartEnergyPrice = 38,
		SchedulerInvalidPumpBatteryEnergyPricingReference = 39,
		SchedulerInvalidPumpBatteryObjectiveReference = 40,
		SchedulerInvalidPumpDecisionDuration = 41,
		SchedulerInvalidPumpDecisionPumpReference = 42,
		SchedulerInvalidPumpDecisionReference = 43,
		SchedulerInvalidPumpDecisionTimeFromStart = 44,
		SchedulerInvalidPumpDecisionTiming = 45,
		SchedulerInvalidPumpDefinitionEfficiency = 46,
		SchedulerInvalidPumpDefinitionMotorEfficiency = 47,
		SchedulerInvalidPumpEnergyPricingReference = 48,
		SchedulerInvalidPumpObjectivePumpReference = 49,
		SchedulerInvalidPumpStartConstraintPumpReference = 50,
		SchedulerInvalidPumpStationDecisionPumpStationReference = 51,
		SchedulerInvalidPumpStationDecisionReference = 52,
		SchedulerInvalidRandomSeed = 53,
		SchedulerInvalidSolutionsToKeep = 54,
		SchedulerInvalidSpeedValueList = 55,
		SchedulerInvalidSpliceRate = 56,
		SchedulerInvalidStudyMaximumVelocity = 57,
		SchedulerInvalidTankLevelsAtEnd = 58,
		SchedulerInvalidTankObjectiveReference = 59,
		SchedulerInvalidTournamentRate = 60,
		SchedulerInvalidVelocityConstraintPipeReference = 61,
		SchedulerMultipleValidPSPumpDecisions = 62,
		SchedulerNoConstraintsDefined = 63,
		SchedulerNoPumpDecisionsDefined = 64,
		SchedulerNotExtendedPeriod = 65,
		SchedulerPricingBoundsUnspecified = 66,
		SchedulerPricingDuplicateTimes = 67,
		SchedulerPricingFirstMultiplierMustNotBeZero = 68,
		SchedulerPricingLastMultiplierMustMatchStartMultiplier = 69,
		SchedulerPricingPatternPointsAreOutOfOrder = 70,
		SchedulerTooManySpeedValues = 71,
		SchedulerUndefinedObjectiveType = 72,
		SchedulerUndefinedOptimizationAlgorithmType = 73,
		SchedulerUndefinedPressureConstraintNodeReference = 74,
		SchedulerUndefinedPumpBatteryEnergyPricingReference = 75,
		SchedulerUndefinedPumpBatteryObjectiveReference = 76,
		SchedulerUndefinedPumpDecisionPumpReference = 77,
		SchedulerUndefinedPumpDecisionReference = 78,
		SchedulerUndefinedPumpDecisionType = 79,
		SchedulerUndefinedPumpEnergyPricingReference = 80,
		SchedulerUndefinedPumpObjectivePumpReference = 81,
		SchedulerUndefinedPumpStartConstraintPumpReference = 82,
		SchedulerUndefinedPumpStationDecisionPumpStationReference = 83,
		SchedulerUndefinedPumpStationDecisionReference = 84,
		SchedulerUndefinedTankObjectiveReference = 85,
		SchedulerUndefinedVelocityConstraintPipeReference = 86
	}
}

namespace Syrofen.Support.Units
{
	/// <summary>
	/// Unit conversion. The stand-in model holds every value in its working unit, so nothing converts.
	/// </summary>
	public static class UnitConversionManager
	{
		/// <summary>
		/// The kinds of unitized values the scheduler engine asks for.
		/// </summary>
		public enum UnitIndex
		{
			Pressure,
			Velocity,
			Level,
			Efficiency,
			PumpSpeed,
			Time,
			Currency
		}
	}

	/// <summary>
	/// The unit of a message parameter.
	/// </summary>
	public enum Unit
	{
		None
	}
}

namespace Syrofen.Support.Library
{
	/// <summary>
	/// Floating point comparisons.
	/// </summary>
	public static class MathLibrary
	{
		/// <summary>
		/// True when the two values agree to the given number of decimal digits, relative to the
		/// larger of 1 and their magnitudes.
		/// </summary>
		public static bool EqualsWithinPrecision(double value1, double value2, int digits)
		{
			double scale = System.Math.Max(1.0, System.Math.Max(System.Math.Abs(value1), System.Math.Abs(value2)));
			return System.Math.Abs(value1 - value2) <= System.Math.Pow(10.0, -digits) * scale;
		}

		/// <summary>
		/// True when the two values differ by no more than the tolerance.
		/// </summary>
		public static bool EqualsWithinAbsoluteTolerance(double value1, double value2, double tolerance)
		{
			return System.Math.Abs(value1 - value2) <= tolerance;
		}
	}

	/// <summary>
	/// The texts shown to the user, looked up by key and filled with arguments.
	/// </summary>
	public class TextManager
	{
		#region Private Fields

		private static readonly TextManager s_current = new TextManager();
		private readonly Dictionary<string, string> m_formats = new Dictionary<string, string>
		{
			{ "SchedulerPumpGroupDecisionLabel", "{0} - {1}" }
		};

		#endregion

		#region Public Properties

		/// <summary>The text manager of the running program.</summary>
		public static TextManager Current
		{
			get { return s_current; }
		}

		/// <summary>
		/// The text for a key, filled with the arguments; an unknown key gives the key followed by
		/// its arguments.
		/// </summary>
		public string this[string key, params string[] arguments]
		{
			get
			{
				string[] values = arguments ?? new string[0];
				string format;
				if (m_formats.TryGetValue(key, out format))
				{
					return string.Format(CultureInfo.InvariantCulture, format, values);
				}

				return values.Length == 0 ? key : key + " " + string.Join(" ", values);
			}
		}

		#endregion
	}

	/// <summary>
	/// Tells code whether it runs under the host's own unit tests.
	/// </summary>
	public static class TestUnitPermission
	{
		/// <summary>Always false: the host's unit test runner is not here.</summary>
		public static bool IsTestUnitRunning()
		{
			return false;
		}
	}
}

namespace Syrofen.Support.Support
{
	/// <summary>
	/// A list of element IDs.
	/// </summary>
	public class HmIDCollection : IEnumerable<int>
	{
		private readonly List<int> m_ids = new List<int>();

		/// <summary>Number of IDs.</summary>
		public int Count
		{
			get { return m_ids.Count; }
		}

		/// <summary>The ID at a position.</summary>
		public int this[int index]
		{
			get { return m_ids[index]; }
		}

		/// <summary>Appends an ID.</summary>
		public void Add(int id)
		{
			m_ids.Add(id);
		}

		/// <summary>True when the ID is in the list.</summary>
		public bool Contains(int id)
		{
			return m_ids.Contains(id);
		}

		/// <summary>Removes the first occurrence of the ID; false when it is not there.</summary>
		public bool Remove(int id)
		{
			return m_ids.Remove(id);
		}

		/// <summary>Enumerates the IDs in order.</summary>
		public IEnumerator<int> GetEnumerator()
		{
			return m_ids.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_ids.GetEnumerator();
		}
	}
}

namespace Syrofen.Math
{
	using Syrofen.Domain;

	/// <summary>
	/// A curve of points (x ascending) interpolated linearly and held flat past its ends.
	/// </summary>
	public class GenericCurve
	{
		#region Construction

		/// <summary>
		/// Builds the curve from the first count values of two collection fields.
		/// </summary>
		public GenericCurve(int count, IUnitizedField xValuesField, IUnitizedField yValuesField)
		{
			m_xValues = new double[count];
			m_yValues = new double[count];
			for (int i = 0; i < count; ++i)
			{
				m_xValues[i] = xValuesField.GetDoubleValue(i);
				m_yValues[i] = yValuesField.GetDoubleValue(i);
			}
		}

		/// <summary>
		/// Builds the curve from two arrays of the same length.
		/// </summary>
		public GenericCurve(double[] xValues, double[] yValues)
		{
			if (xValues.Length != yValues.Length)
			{
				throw new ArgumentException("A curve needs as many y values as x values.");
			}

			m_xValues = (double[])xValues.Clone();
			m_yValues = (double[])yValues.Clone();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The y value at x; 0 for a curve without points.
		/// </summary>
		public double InterpolateForKnownX(double x)
		{
			return Interpolate(m_xValues, m_yValues, x);
		}

		/// <summary>
		/// Linear interpolation over points with ascending x, held flat past the ends.
		/// </summary>
		public static double Interpolate(double[] xValues, double[] yValues, double x)
		{
			int count = xValues.Length;
			if (count == 0)
			{
				return 0.0;
			}

			if (x <= xValues[0])
			{
				return yValues[0];
			}

			for (int i = 1; i < count; ++i)
			{
				if (x <= xValues[i])
				{
					double span = xValues[i] - xValues[i - 1];
					double fraction = span > 0.0 ? (x - xValues[i - 1]) / span : 1.0;
					return yValues[i - 1] + fraction * (yValues[i] - yValues[i - 1]);
				}
			}

			return yValues[count - 1];
		}

		#endregion

		#region Private Fields

		private readonly double[] m_xValues;
		private readonly double[] m_yValues;

		#endregion
	}
}

namespace Syrofen.Methods.WaterModel
{
	/// <summary>
	/// The water model's unit factors.
	/// </summary>
	public static class Module1
	{
		/// <summary>Flow unit factor: 1, the model holds flows in its working unit (m³/s).</summary>
		public static readonly double dx = 1.0;

		/// <summary>Time unit factor: 1, the model holds times in seconds.</summary>
		public static readonly double dt = 1.0;
	}
}

namespace Syrofen.LicensingFacade
{
	/// <summary>
	/// A licence as the host hands it over; nothing checks it.
	/// </summary>
	public class License
	{
		/// <summary>Creates a licence for a product name.</summary>
		public License(string productName)
		{
		}
	}
}

// Namespaces the engine names in a using directive but takes nothing from. A namespace only exists
// in a referenced assembly through a type in it, hence one anchor type each.

namespace Syrofen.Calculations.Pressure.CommonLanguageRuntimeLibrary.Utilities
{
	/// <summary>Anchors the namespace; nothing in it is used.</summary>
	public static class NamespaceAnchor { }
}

namespace Syrofen.Domain.Calculations
{
	/// <summary>Anchors the namespace; nothing in it is used.</summary>
	public static class NamespaceAnchor { }
}

namespace Syrofen.Domain.Properties
{
	/// <summary>Anchors the namespace; nothing in it is used.</summary>
	public static class NamespaceAnchor { }
}

namespace Syrofen.Methods.WaterModel.Analysis
{
	/// <summary>Anchors the namespace; nothing in it is used.</summary>
	public static class NamespaceAnchor { }
}

namespace Syrofen.Support.Optimization
{
	/// <summary>Anchors the namespace; nothing in it is used.</summary>
	public static class NamespaceAnchor { }
}
