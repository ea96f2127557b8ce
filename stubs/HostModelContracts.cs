// Stand-in for the host modeling program's model API as the scheduler engine sees it: the numerical
// engine input (field values of support and physical elements, calculation options, engine times,
// user notifications), the domain data set, scenarios, collection fields, and the stored values of
// the scheduler's enumerated fields. HostModel.cs implements it from a model file.

#region Imported Namespaces

using System;

using Syrofen.Domain;
using Syrofen.Support.Support;
using Syrofen.Support.Units;
using Syrofen.Support.User;

using UnitIndex = Syrofen.Support.Units.UnitConversionManager.UnitIndex;

#endregion

namespace Syrofen.Calculations.Support
{
	/// <summary>
	/// The model data a numerical engine (here: the scheduler) reads.
	/// </summary>
	public interface INumericalEngineInput
	{
		/// <summary>A field of a support element; null when the element does not set it.</summary>
		object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId);

		/// <summary>A field of a support element in the given working unit.</summary>
		object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId, UnitIndex unitIndex);

		/// <summary>A field of a physical element in one alternative; null when the element does not set it.</summary>
		object GetDomainElementValue(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId);

		/// <summary>A numeric field of a physical element in one alternative, in the given working unit.</summary>
		double GetDomainElementValue(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId, UnitIndex unitIndex);

		/// <summary>A field ("Label", ...) of any modeling element.</summary>
		object GetModelingElementFieldValue(string fieldName, ModelingElementType modelingElementType, int elementTypeId, int elementId);

		/// <summary>True when an element of that kind has the ID.</summary>
		bool IsValidElementID(ModelingElementType modelingElementType, int elementId);

		/// <summary>The domain element type ID of a physical element (0 for others).</summary>
		int GetDomainElementTypeID(int elementId);

		/// <summary>The IDs of the elements of one type (59 = every pump).</summary>
		HmIDCollection GetElementIDs(ModelingElementType modelingElementType, int elementTypeId);

		/// <summary>The IDs of the elements of one support element table.</summary>
		HmIDCollection GetSupportElementIDs(ModelingElementType modelingElementType, string supportElementTypeName);

		/// <summary>Makes a scenario the one whose options and times are read.</summary>
		void SetActiveScenario(int scenarioId, object progressIndicator);

		/// <summary>A calculation option of the active scenario.</summary>
		object GetCalculationOptionsValue(string engineAlternativeTypeName, string fieldName);

		/// <summary>An engine time of the active scenario in whole seconds.</summary>
		int GetEngineTimeValueInSeconds(string engineAlternativeTypeName, string fieldName);

		/// <summary>A stored time value in whole seconds.</summary>
		int GetEngineTimeValueInSeconds(object timeValue);

		/// <summary>The domain data set the input comes from.</summary>
		IDomainDataSet DomainDataSet { get; }

		/// <summary>One error notification for an element.</summary>
		IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId);

		/// <summary>One error notification for an element, with message parameters.</summary>
		IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId, object[] messageParameters, Unit[] messageParameterUnits);
	}

	/// <summary>
	/// Told when the host needs the pressure engine for something else.
	/// </summary>
	public interface IEngineUseNotificationCallBack
	{
		/// <summary>The host is about to use the pressure engine.</summary>
		void OnPressureEngineUse();
	}

	/// <summary>
	/// A numerical engine cannot go on; the notifications say why.
	/// </summary>
	public class EngineFatalErrorException : Exception
	{
		/// <summary>Creates the exception from its notifications.</summary>
		public EngineFatalErrorException(IUserNotification[] userNotifications)
			: base(BuildMessage(userNotifications))
		{
			m_userNotifications = userNotifications ?? new IUserNotification[0];
		}

		/// <summary>The notifications, one per problem.</summary>
		public IUserNotification[] UserNotifications
		{
			get { return m_userNotifications; }
		}

		private static string BuildMessage(IUserNotification[] userNotifications)
		{
			if (userNotifications == null || userNotifications.Length == 0)
			{
				return "Fatal engine error.";
			}

			string[] messages = new string[userNotifications.Length];
			for (int i = 0; i < userNotifications.Length; ++i)
			{
				messages[i] = userNotifications[i].Message;
			}

			return string.Join(Environment.NewLine, messages);
		}

		private readonly IUserNotification[] m_userNotifications;
	}

	/// <summary>
	/// Steady state or extended period simulation.
	/// </summary>
	public enum TimeAnalysisType
	{
		SteadyState = 0,
		ExtendedPeriod = 1
	}
}

namespace Syrofen.Domain
{
	/// <summary>
	/// A whole model: scenarios, numerical engines and support element tables.
	/// </summary>
	public interface IDomainDataSet
	{
		/// <summary>The model's scenarios.</summary>
		IScenarioManager ScenarioManager { get; }

		/// <summary>The numerical engine registered under a name ("EpaNetEngine": the hydraulic engine).</summary>
		object NumericalEngine(string numericalEngineTypeName);

		/// <summary>The elements of one support element table.</summary>
		ISupportElementManager SupportElementManager(string supportElementTypeName);

		/// <summary>Full path of the file the model was loaded from.</summary>
		string FileName { get; }
	}

	/// <summary>
	/// The model's scenarios by ID.
	/// </summary>
	public interface IScenarioManager
	{
		/// <summary>The scenario with the ID, or null.</summary>
		IScenario Element(int scenarioId);
	}

	/// <summary>
	/// A scenario.
	/// </summary>
	public interface IScenario
	{
		/// <summary>The scenario's ID.</summary>
		int Id { get; }
	}

	/// <summary>
	/// The kinds of modeling elements.
	/// </summary>
	public enum ModelingElementType
	{
		Support,
		Physical
	}

	/// <summary>
	/// The elements of one support element table.
	/// </summary>
	public interface ISupportElementManager
	{
		/// <summary>A field of an element of the table; null when unset or not in the table.</summary>
		object GetFieldValue(string fieldName, int supportElementId);
	}

	/// <summary>
	/// A column of a collection field.
	/// </summary>
	public interface IField
	{
		/// <summary>The value in a row; null when the row does not set it.</summary>
		object GetValue(int index);
	}

	/// <summary>
	/// A numeric column of a collection field.
	/// </summary>
	public interface IUnitizedField : IField
	{
		/// <summary>The unit values are returned in.</summary>
		UnitIndex WorkingUnitIndex { get; set; }

		/// <summary>The value in a row as a double.</summary>
		double GetDoubleValue(int index);
	}

	/// <summary>
	/// A collection field: rows of named values.
	/// </summary>
	public interface ICollectionFieldListManager
	{
		/// <summary>Number of rows.</summary>
		int Count { get; }

		/// <summary>One column by name.</summary>
		IField Field(string fieldName);
	}
}

namespace Syrofen.Domain.ModelingObjects
{
	/// <summary>
	/// Stored values of SchedulerRun.SchedulerOptimizationAlgorithmType.
	/// </summary>
	public enum SchedulerOptimizationAlgorithm
	{
		SimpleGeneticAlgorithm = 0,
		FastMessyGeneticAlgorithm = 1
	}

	/// <summary>
	/// Stored values of a pump decision row's PumpDecisionType.
	/// </summary>
	public enum SchedulerPumpDecisionTypeEnum
	{
		FixedSpeed = 0,
		VariableSpeed = 1
	}
}
