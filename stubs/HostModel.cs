// Stand-in for the host modeling program's model: an in-memory model loaded from one JSON model file
// (ModelFile.Load), serving INumericalEngineInput and IDomainDataSet to the scheduler engine and the
// network to the hydraulic engine stand-in.
//
// Model file format (JSON; // comments and trailing commas allowed). Units: SI working units
// throughout - lengths, levels, elevations and heads in m, pressures in m of head, flows in m3/s,
// velocities in m/s, areas in m2, times in s, power in kW, efficiencies and speeds as fractions.
// {
//   "SupportElements": {                      table name -> its elements
//     "SchedulerStudy": [ { "ID": 200, "Label": "Cost study", "SchedulerObjectiveType": 1, ... } ],
//     "EnergyPricing": [ { "ID": 310, "Label": "Tariff", "EnergyPricing_StartEnergyPrice": 0.08,
//                          "EnergyPriceCurve": [ { "EnergyPriceCurve_TimeFromStart": 25200,
//                                                  "EnergyPriceCurve_EnergyPrice": 0.2 } ] } ]
//   },
//   "PhysicalElements": [                      alternative name -> its fields
//     { "ID": 10, "TypeID": 52, "Label": "T-1",
//       "Physical": { "Physical_TankBaseElevation": 130.0, ... },
//       "InitialSettings": { "InitialSettings_TankInitialLevel": 3.0 } } ],
//   "Scenarios": [ { "ID": 1, "Label": "Base",
//                    "CalculationOptions": { "TimeAnalysisType": 1 },
//                    "EngineTimes": { "EpsType_Duration": 86400, "EpsType_HydraulicTimeStep": 3600 } } ]
// }
// Values keep the type they are written with: true/false -> bool, "text" -> string, a number with a
// decimal point or exponent (3.0, 1e-3) -> double, a number without (3) -> int, an array of numbers
// -> double[], an array of objects -> a collection field (one row per object, ICollectionFieldListManager).
// So write every field the scheduler reads as a double with a decimal point. Enumerated fields hold
// the enum's int. A field an element does not set reads as null; an unset "<X>Count" field reads as
// the row count of the element's collection field "<X>". Element IDs are unique across the model.
// Stored enum values: SchedulerObjectiveType 1 = minimum cost, 0 = minimum energy;
// SchedulerOptimizationAlgorithmType 0 = simple GA, 1 = fast messy GA; PumpDecisionType 0 = fixed,
// 1 = variable speed; TimeAnalysisType 0 = steady state, 1 = extended period. The first scenario is
// active until SetActiveScenario; engine times and all other times are in seconds.
//
// Physical element types (TypeID) and the fields the hydraulic engine stand-in reads:
//   53 reservoir     Physical: Physical_Elevation (hydraulic grade)
//   52 tank          Physical: OperatingRangeType (0 = by elevation, 1 = by level), Physical_TankBaseElevation,
//                    Physical_TankMinimumLevel/Physical_TankMaximumLevel (or ..._TankMinimumElevation/
//                    ..._TankMaximumElevation), Physical_TankCrossSectionalArea,
//                    Physical_TankHourlyDemand (double[]: outflow per hour of the day, repeating);
//                    InitialSettings: InitialSettings_TankInitialLevel (or ..._TankInitialElevation)
//   68 standard pump Physical: Physical_PumpDefinitionID, Physical_SuctionElementID (reservoir or tank),
//                    Physical_DischargeTankID, Physical_PumpStation (optional);
//                    InitialSettings: InitialSettings_PumpStatus (1 on, 0 off; default 0),
//                    InitialSettings_RelativeSpeed (default 1.0)
//   72 variable speed pump battery: as 68 with Physical_VspbDefinition instead of Physical_PumpDefinitionID,
//                    plus VSBPType (2 = no lag pumps) and Physical_NumberOfLagPumps; lag pump i is the link
//                    (ID + 6000000) * 50 + i with the battery's definition, suction and tank
//   74 pump station  (label only; pumps name it in Physical_PumpStation)
//   55 junction      Physical: Physical_Elevation, Physical_SupplyTankID (pressure = tank HGL - elevation)
//   69 pipe          Physical: Physical_Diameter, Physical_FlowSourceID (a pump - a battery with its lag
//                    pumps - or a pump station - all its pumps; the pipe carries their flow)
// GetElementIDs(Physical, 59) lists every pump (68 and 72). Pump definitions (IdahoPumpDefinition) are
// described in PumpDefinitions.cs.

#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Support;
using Syrofen.Support.Support;
using Syrofen.Support.Units;
using Syrofen.Support.User;

using UnitIndex = Syrofen.Support.Units.UnitConversionManager.UnitIndex;

#endregion

namespace Syrofen.Domain
{
	/// <summary>
	/// The domain element type IDs of the stand-in model.
	/// </summary>
	public static class ElementTypeIds
	{
		/// <summary>Every pump (standard pumps and variable speed pump batteries).</summary>
		public const int Pump = 59;
		/// <summary>Tank.</summary>
		public const int Tank = 52;
		/// <summary>Reservoir.</summary>
		public const int Reservoir = 53;
		/// <summary>Junction.</summary>
		public const int Junction = 55;
		/// <summary>Standard pump.</summary>
		public const int StandardPump = 68;
		/// <summary>Pipe.</summary>
		public const int Pipe = 69;
		/// <summary>Variable speed pump battery.</summary>
		public const int VariableSpeedPumpBattery = 72;
		/// <summary>Pump station.</summary>
		public const int PumpStation = 74;
	}

	/// <summary>
	/// Loads model files.
	/// </summary>
	public static class ModelFile
	{
		/// <summary>
		/// Reads a model file (format at the top of this file). Throws FormatException for a file
		/// that does not follow the format.
		/// </summary>
		public static HostModel Load(string fileName)
		{
			string fullName = Path.GetFullPath(fileName);
			JsonDocumentOptions options = new JsonDocumentOptions();
			options.CommentHandling = JsonCommentHandling.Skip;
			options.AllowTrailingCommas = true;

			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(fullName), options))
			{
				return new HostModel(fullName, document.RootElement);
			}
		}
	}

	/// <summary>
	/// A model loaded from a model file: the numerical engine input and the domain data set in one.
	/// </summary>
	public class HostModel : INumericalEngineInput, IDomainDataSet
	{
		#region Construction

		internal HostModel(string fileName, JsonElement root)
		{
			m_fileName = fileName;

			foreach (JsonProperty section in root.EnumerateObject())
			{
				switch (section.Name)
				{
					case "SupportElements":
						foreach (JsonProperty table in section.Value.EnumerateObject())
						{
							ReadSupportTable(table.Name, table.Value);
						}
						break;
					case "PhysicalElements":
						foreach (JsonElement element in section.Value.EnumerateArray())
						{
							ReadPhysicalElement(element);
						}
						break;
					case "Scenarios":
						foreach (JsonElement scenario in section.Value.EnumerateArray())
						{
							ModelScenario modelScenario = new ModelScenario(scenario);
							m_scenarios.Add(modelScenario.Id, modelScenario);
							if (m_activeScenario == null)
							{
								m_activeScenario = modelScenario;
							}
						}
						break;
					default:
						throw new FormatException("Unknown model file section '" + section.Name + "'.");
				}
			}

			if (m_activeScenario == null)
			{
				throw new FormatException("The model file has no scenario.");
			}
		}

		#endregion

		#region INumericalEngineInput

		/// <summary>A field of a support element; null when unset or when the element is not in the table.</summary>
		public object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId)
		{
			ModelElement element = FindElement(ModelingElementType.Support, supportElementId);
			if (element == null || element.TableName != supportElementTypeName)
			{
				return null;
			}

			return element.GetValue(SupportAlternative, fieldName);
		}

		/// <summary>A field of a support element; the file holds working units, so the unit changes nothing.</summary>
		public object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId, UnitIndex unitIndex)
		{
			return GetSupportElementValue(supportElementTypeName, fieldName, supportElementId);
		}

		/// <summary>A field of a physical element in one alternative (the element type name is not checked).</summary>
		public object GetDomainElementValue(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId)
		{
			ModelElement element = FindElement(ModelingElementType.Physical, domainElementId);
			return element == null ? null : element.GetValue(alternativeTypeName, fieldName);
		}

		/// <summary>A numeric field of a physical element; throws when the element does not set it.</summary>
		public double GetDomainElementValue(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId, UnitIndex unitIndex)
		{
			object value = GetDomainElementValue(alternativeTypeName, domainElementTypeName, fieldName, domainElementId);
			if (value == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
					"Element {0} sets no {1} field {2}.", domainElementId, alternativeTypeName, fieldName));
			}

			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		/// <summary>"Label" or a field of a support element or of a physical element's Physical alternative.</summary>
		public object GetModelingElementFieldValue(string fieldName, ModelingElementType modelingElementType, int elementTypeId, int elementId)
		{
			ModelElement element = FindElement(modelingElementType, elementId);
			if (element == null)
			{
				return null;
			}

			if (fieldName == "Label")
			{
				return element.Label;
			}

			return element.GetValue(modelingElementType == ModelingElementType.Support ? SupportAlternative : PhysicalAlternative, fieldName);
		}

		/// <summary>True when an element of that kind has the ID.</summary>
		public bool IsValidElementID(ModelingElementType modelingElementType, int elementId)
		{
			return FindElement(modelingElementType, elementId) != null;
		}

		/// <summary>The domain element type ID of a physical element, 0 for any other ID.</summary>
		public int GetDomainElementTypeID(int elementId)
		{
			ModelElement element = FindElement(ModelingElementType.Physical, elementId);
			return element == null ? 0 : element.TypeId;
		}

		/// <summary>The physical elements of a type in file order (59: every pump); empty for support elements.</summary>
		public HmIDCollection GetElementIDs(ModelingElementType modelingElementType, int elementTypeId)
		{
			HmIDCollection ids = new HmIDCollection();
			if (modelingElementType != ModelingElementType.Physical)
			{
				return ids;
			}

			foreach (ModelElement element in m_physicalElements)
			{
				bool isPump = element.TypeId == ElementTypeIds.StandardPump || element.TypeId == ElementTypeIds.VariableSpeedPumpBattery;
				if (element.TypeId == elementTypeId || (elementTypeId == ElementTypeIds.Pump && isPump))
				{
					ids.Add(element.Id);
				}
			}

			return ids;
		}

		/// <summary>The IDs of a support table's elements in file order (empty for an unknown table).</summary>
		public HmIDCollection GetSupportElementIDs(ModelingElementType modelingElementType, string supportElementTypeName)
		{
			HmIDCollection ids = new HmIDCollection();
			SupportElementTable table;
			if (modelingElementType == ModelingElementType.Support && m_tables.TryGetValue(supportElementTypeName, out table))
			{
				foreach (ModelElement element in table.Elements)
				{
					ids.Add(element.Id);
				}
			}

			return ids;
		}

		/// <summary>Makes a scenario active; throws ArgumentException for an unknown ID.</summary>
		public void SetActiveScenario(int scenarioId, object progressIndicator)
		{
			ModelScenario scenario;
			if (!m_scenarios.TryGetValue(scenarioId, out scenario))
			{
				throw new ArgumentException("The model has no scenario " + scenarioId.ToString(CultureInfo.InvariantCulture) + ".");
			}

			m_activeScenario = scenario;
		}

		/// <summary>A calculation option of the active scenario, or null.</summary>
		public object GetCalculationOptionsValue(string engineAlternativeTypeName, string fieldName)
		{
			return m_activeScenario.GetCalculationOption(fieldName);
		}

		/// <summary>An engine time of the active scenario in whole seconds; throws when it is not set.</summary>
		public int GetEngineTimeValueInSeconds(string engineAlternativeTypeName, string fieldName)
		{
			object value = m_activeScenario.GetEngineTime(fieldName);
			if (value == null)
			{
				throw new InvalidOperationException("Scenario " + m_activeScenario.Id.ToString(CultureInfo.InvariantCulture) + " sets no engine time " + fieldName + ".");
			}

			return GetEngineTimeValueInSeconds(value);
		}

		/// <summary>A stored time (seconds) rounded to whole seconds; null gives 0.</summary>
		public int GetEngineTimeValueInSeconds(object timeValue)
		{
			if (timeValue == null)
			{
				return 0;
			}

			return (int)System.Math.Round(Convert.ToDouble(timeValue, CultureInfo.InvariantCulture));
		}

		/// <summary>This model.</summary>
		public IDomainDataSet DomainDataSet
		{
			get { return this; }
		}

		/// <summary>One error notification holding the element ID and the key.</summary>
		public IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId)
		{
			return new IUserNotification[] { new UserNotification(elementId, messageKey, null, null) };
		}

		/// <summary>One error notification holding the element ID, the key and the parameters.</summary>
		public IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId, object[] messageParameters, Unit[] messageParameterUnits)
		{
			return new IUserNotification[] { new UserNotification(elementId, messageKey, messageParameters, null) };
		}

		#endregion

		#region IDomainDataSet

		/// <summary>The model's scenarios.</summary>
		public IScenarioManager ScenarioManager
		{
			get { return m_scenarioManager ?? (m_scenarioManager = new ScenarioList(m_scenarios)); }
		}

		/// <summary>
		/// "EpaNetEngine": this model's hydraulic engine (a new one once the last was closed); null
		/// for any other name.
		/// </summary>
		public object NumericalEngine(string numericalEngineTypeName)
		{
			if (numericalEngineTypeName != HydraulicEngineName)
			{
				return null;
			}

			if (m_hydraulicEngine == null || m_hydraulicEngine.IsClosed)
			{
				m_hydraulicEngine = new WaterNumericalEngine(this);
			}

			return m_hydraulicEngine;
		}

		/// <summary>The elements of one support table (an empty table for an unknown name).</summary>
		public ISupportElementManager SupportElementManager(string supportElementTypeName)
		{
			SupportElementTable table;
			if (!m_tables.TryGetValue(supportElementTypeName, out table))
			{
				table = new SupportElementTable();
			}

			return table;
		}

		/// <summary>Full path of the model file.</summary>
		public string FileName
		{
			get { return m_fileName; }
		}

		#endregion

		#region Reading

		private void ReadSupportTable(string tableName, JsonElement elements)
		{
			SupportElementTable table;
			if (!m_tables.TryGetValue(tableName, out table))
			{
				table = new SupportElementTable();
				m_tables.Add(tableName, table);
			}

			foreach (JsonElement json in elements.EnumerateArray())
			{
				ModelElement element = new ModelElement(ReadInt(json, "ID"), 0, ReadLabel(json), tableName);
				Dictionary<string, object> fields = ReadFields(json, tableName + " " + element.Id.ToString(CultureInfo.InvariantCulture));
				fields.Remove("ID");
				fields.Remove("Label");
				element.Alternatives.Add(SupportAlternative, fields);
				AddElement(element);
				table.Elements.Add(element);
			}
		}

		private void ReadPhysicalElement(JsonElement json)
		{
			ModelElement element = new ModelElement(ReadInt(json, "ID"), ReadInt(json, "TypeID"), ReadLabel(json), null);
			foreach (JsonProperty alternative in json.EnumerateObject())
			{
				if (alternative.Name == "ID" || alternative.Name == "TypeID" || alternative.Name == "Label")
				{
					continue;
				}

				element.Alternatives.Add(alternative.Name, ReadFields(alternative.Value, "element " + element.Id.ToString(CultureInfo.InvariantCulture)));
			}

			AddElement(element);
			m_physicalElements.Add(element);
		}

		private void AddElement(ModelElement element)
		{
			if (m_elements.ContainsKey(element.Id))
			{
				throw new FormatException("Element ID " + element.Id.ToString(CultureInfo.InvariantCulture) + " is used twice.");
			}

			m_elements.Add(element.Id, element);
		}

		private ModelElement FindElement(ModelingElementType modelingElementType, int elementId)
		{
			ModelElement element;
			if (m_elements.TryGetValue(elementId, out element) && element.IsSupport == (modelingElementType == ModelingElementType.Support))
			{
				return element;
			}

			return null;
		}

		internal static Dictionary<string, object> ReadFields(JsonElement json, string context)
		{
			if (json.ValueKind != JsonValueKind.Object)
			{
				throw new FormatException("Expected an object of fields for " + context + ".");
			}

			Dictionary<string, object> fields = new Dictionary<string, object>();
			foreach (JsonProperty property in json.EnumerateObject())
			{
				fields[property.Name] = ReadValue(property.Value, context + " " + property.Name);
			}

			return fields;
		}

		/// <summary>Converts one JSON value to the boxed value the model returns (see the format).</summary>
		internal static object ReadValue(JsonElement json, string context)
		{
			switch (json.ValueKind)
			{
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				case JsonValueKind.String:
					return json.GetString();
				case JsonValueKind.Number:
					string text = json.GetRawText();
					int intValue;
					if (text.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && json.TryGetInt32(out intValue))
					{
						return intValue;
					}

					return json.GetDouble();
				case JsonValueKind.Array:
					return ReadArray(json, context);
				default:
					throw new FormatException("Unsupported value for " + context + ".");
			}
		}

		private static object ReadArray(JsonElement json, string context)
		{
			List<double> numbers = new List<double>();
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			foreach (JsonElement item in json.EnumerateArray())
			{
				if (item.ValueKind == JsonValueKind.Number && rows.Count == 0)
				{
					numbers.Add(item.GetDouble());
				}
				else if (item.ValueKind == JsonValueKind.Object && numbers.Count == 0)
				{
					rows.Add(ReadFields(item, context));
				}
				else
				{
					throw new FormatException("An array must hold only numbers or only objects (" + context + ").");
				}
			}

			if (numbers.Count > 0)
			{
				return numbers.ToArray();
			}

			return new CollectionFieldList(rows);
		}

		private static int ReadInt(JsonElement json, string propertyName)
		{
			JsonElement value;
			int result;
			if (!json.TryGetProperty(propertyName, out value) || value.ValueKind != JsonValueKind.Number || !value.TryGetInt32(out result))
			{
				throw new FormatException("An element needs an integer " + propertyName + ": " + json.GetRawText());
			}

			return result;
		}

		private static string ReadLabel(JsonElement json)
		{
			JsonElement value;
			return json.TryGetProperty("Label", out value) ? value.GetString() : string.Empty;
		}

		#endregion

		#region Private Fields

		private const string HydraulicEngineName = "EpaNetEngine";
		private const string SupportAlternative = "";
		private const string PhysicalAlternative = "Physical";

		private readonly string m_fileName;
		private readonly Dictionary<int, ModelElement> m_elements = new Dictionary<int, ModelElement>();
		private readonly List<ModelElement> m_physicalElements = new List<ModelElement>();
		private readonly Dictionary<string, SupportElementTable> m_tables = new Dictionary<string, SupportElementTable>();
		private readonly Dictionary<int, ModelScenario> m_scenarios = new Dictionary<int, ModelScenario>();
		private ModelScenario m_activeScenario;
		private ScenarioList m_scenarioManager;
		private WaterNumericalEngine m_hydraulicEngine;

		#endregion
	}

	/// <summary>
	/// One element of the model with its field values per alternative (support elements: one, "").
	/// </summary>
	internal class ModelElement
	{
		internal ModelElement(int id, int typeId, string label, string tableName)
		{
			Id = id;
			TypeId = typeId;
			Label = label;
			TableName = tableName;
			Alternatives = new Dictionary<string, Dictionary<string, object>>();
		}

		internal readonly int Id;
		internal readonly int TypeId;
		internal readonly string Label;
		internal readonly string TableName;
		internal readonly Dictionary<string, Dictionary<string, object>> Alternatives;

		internal bool IsSupport
		{
			get { return TableName != null; }
		}

		/// <summary>The value, null when unset; an unset "XCount" is the row count of collection "X".</summary>
		internal object GetValue(string alternativeName, string fieldName)
		{
			Dictionary<string, object> fields;
			if (!Alternatives.TryGetValue(alternativeName, out fields))
			{
				return null;
			}

			object value;
			if (fields.TryGetValue(fieldName, out value))
			{
				return value;
			}

			const string CountSuffix = "Count";
			if (fieldName.EndsWith(CountSuffix, StringComparison.Ordinal)
				&& fields.TryGetValue(fieldName.Substring(0, fieldName.Length - CountSuffix.Length), out value)
				&& value is CollectionFieldList)
			{
				return ((CollectionFieldList)value).Count;
			}

			return null;
		}
	}

	/// <summary>
	/// The elements of one support table.
	/// </summary>
	internal class SupportElementTable : ISupportElementManager
	{
		internal readonly List<ModelElement> Elements = new List<ModelElement>();

		public object GetFieldValue(string fieldName, int supportElementId)
		{
			foreach (ModelElement element in Elements)
			{
				if (element.Id == supportElementId)
				{
					return element.GetValue(string.Empty, fieldName);
				}
			}

			return null;
		}
	}

	/// <summary>
	/// A scenario with its calculation options and engine times.
	/// </summary>
	internal class ModelScenario : IScenario
	{
		internal ModelScenario(JsonElement json)
		{
			m_options = new Dictionary<string, object>();
			m_engineTimes = new Dictionary<string, object>();
			foreach (JsonProperty property in json.EnumerateObject())
			{
				switch (property.Name)
				{
					case "ID":
						m_id = property.Value.GetInt32();
						break;
					case "Label":
						// A scenario's label is for the file's reader; nothing asks for it.
						break;
					case "CalculationOptions":
						m_options = HostModel.ReadFields(property.Value, "scenario options");
						break;
					case "EngineTimes":
						m_engineTimes = HostModel.ReadFields(property.Value, "scenario engine times");
						break;
					default:
						throw new FormatException("Unknown scenario property '" + property.Name + "'.");
				}
			}
		}

		public int Id
		{
			get { return m_id; }
		}

		internal object GetCalculationOption(string fieldName)
		{
			object value;
			return m_options.TryGetValue(fieldName, out value) ? value : null;
		}

		internal object GetEngineTime(string fieldName)
		{
			object value;
			return m_engineTimes.TryGetValue(fieldName, out value) ? value : null;
		}

		private readonly int m_id;
		private readonly Dictionary<string, object> m_options;
		private readonly Dictionary<string, object> m_engineTimes;
	}

	/// <summary>
	/// The scenarios by ID.
	/// </summary>
	internal class ScenarioList : IScenarioManager
	{
		internal ScenarioList(Dictionary<int, ModelScenario> scenarios)
		{
			m_scenarios = scenarios;
		}

		public IScenario Element(int scenarioId)
		{
			ModelScenario scenario;
			return m_scenarios.TryGetValue(scenarioId, out scenario) ? scenario : null;
		}

		private readonly Dictionary<int, ModelScenario> m_scenarios;
	}

	/// <summary>
	/// A collection field: rows of named values.
	/// </summary>
	internal class CollectionFieldList : ICollectionFieldListManager
	{
		internal CollectionFieldList(List<Dictionary<string, object>> rows)
		{
			m_rows = rows;
		}

		public int Count
		{
			get { return m_rows.Count; }
		}

		public IField Field(string fieldName)
		{
			return new CollectionField(m_rows, fieldName);
		}

		private readonly List<Dictionary<string, object>> m_rows;
	}

	/// <summary>
	/// One column of a collection field.
	/// </summary>
	internal class CollectionField : IUnitizedField
	{
		internal CollectionField(List<Dictionary<string, object>> rows, string fieldName)
		{
			m_rows = rows;
			m_fieldName = fieldName;
		}

		public UnitIndex WorkingUnitIndex { get; set; }

		public object GetValue(int index)
		{
			object value;
			return m_rows[index].TryGetValue(m_fieldName, out value) ? value : null;
		}

		public double GetDoubleValue(int index)
		{
			object value = GetValue(index);
			if (value == null)
			{
				throw new InvalidOperationException("Row " + index.ToString(CultureInfo.InvariantCulture) + " sets no " + m_fieldName + ".");
			}

			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		private readonly List<Dictionary<string, object>> m_rows;
		private readonly string m_fieldName;
	}
}
