// Stand-in for the host's reader of a scenario's stored hydraulic results, limited to what the
// scheduler seeds from: each pump's setting (relative speed) and status per time step.
//
// Results file format (plain text, one record per line, fields separated by blanks, # starts a
// comment line; numbers in invariant culture):
//   OLDMODELIDS no|yes           whether the pump IDs below are old model IDs
//   IDMAP <old ID> <new ID>      one line per mapped ID (only with OLDMODELIDS yes)
//   TIMESTEPS <t0> <t1> ...      the time steps, s
//   PUMP <ID> <setting>/<status> ... one line per pump: for each time step its relative speed and
//                                its status (3 = open/running, 2 = closed)
// Example:
//   OLDMODELIDS no
//   TIMESTEPS 0 3600 7200
//   PUMP 20 1/3 1/3 0/2

#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

#endregion

namespace Syrofen.Calculations.Pressure.ResultsReader
{
	/// <summary>
	/// Reads a results file (format at the top of this file).
	/// </summary>
	public class PressureResultsReader
	{
		#region Public Methods

		/// <summary>Reads the file; throws FormatException when it does not follow the format.</summary>
		public void Open(string fileName)
		{
			m_usesOldModelIds = false;
			m_idMap = new Dictionary<int, int>();
			m_timeSteps = new int[0];
			m_pumpIds = new List<string>();
			m_values = new Dictionary<string, double[][]>();

			int lineNumber = 0;
			foreach (string rawLine in File.ReadAllLines(fileName))
			{
				++lineNumber;
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				{
					continue;
				}

				string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				switch (parts[0])
				{
					case "OLDMODELIDS":
						m_usesOldModelIds = parts.Length > 1 && parts[1] == "yes";
						break;
					case "IDMAP":
						m_idMap[ParseInt(parts, 1, lineNumber)] = ParseInt(parts, 2, lineNumber);
						break;
					case "TIMESTEPS":
						m_timeSteps = new int[parts.Length - 1];
						for (int i = 1; i < parts.Length; ++i)
						{
							m_timeSteps[i - 1] = ParseInt(parts, i, lineNumber);
						}
						break;
					case "PUMP":
						ReadPump(parts, lineNumber);
						break;
					default:
						throw new FormatException("Results file line " + lineNumber.ToString(CultureInfo.InvariantCulture) + ": unknown record '" + parts[0] + "'.");
				}
			}

			m_isOpen = true;
		}

		/// <summary>Closes the file (it was read whole by Open).</summary>
		public void Close()
		{
			m_isOpen = false;
		}

		/// <summary>The relative speed of a pump at a time step.</summary>
		public double GetSetting(string pumpId, int timeStep)
		{
			return GetValues(pumpId, timeStep)[0];
		}

		/// <summary>The status of a pump at a time step: 3 open, 2 closed.</summary>
		public double GetStatus(string pumpId, int timeStep)
		{
			return GetValues(pumpId, timeStep)[1];
		}

		#endregion

		#region Public Properties

		/// <summary>The time steps, s.</summary>
		public int[] TimeSteps
		{
			get { return m_timeSteps; }
		}

		/// <summary>The pump IDs as written in the file.</summary>
		public string[] PumpIDs
		{
			get { return m_pumpIds.ToArray(); }
		}

		/// <summary>True when the file holds old model IDs.</summary>
		public bool UsesOldModelIds
		{
			get { return m_usesOldModelIds; }
		}

		/// <summary>The file's old to new ID map.</summary>
		public IDictionary<int, int> OldToNewIdMap
		{
			get { return m_idMap; }
		}

		#endregion

		#region Private Methods

		private void ReadPump(string[] parts, int lineNumber)
		{
			if (parts.Length != m_timeSteps.Length + 2)
			{
				throw new FormatException("Results file line " + lineNumber.ToString(CultureInfo.InvariantCulture) + ": a PUMP line needs its ID and one setting/status pair per time step.");
			}

			double[][] values = new double[m_timeSteps.Length][];
			for (int i = 0; i < m_timeSteps.Length; ++i)
			{
				string[] pair = parts[i + 2].Split('/');
				double setting;
				double status;
				if (pair.Length != 2
					|| !double.TryParse(pair[0], NumberStyles.Float, CultureInfo.InvariantCulture, out setting)
					|| !double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out status))
				{
					throw new FormatException("Results file line " + lineNumber.ToString(CultureInfo.InvariantCulture) + ": '" + parts[i + 2] + "' is no setting/status pair.");
				}

				values[i] = new double[] { setting, status };
			}

			m_pumpIds.Add(parts[1]);
			m_values[parts[1]] = values;
		}

		private double[] GetValues(string pumpId, int timeStep)
		{
			if (!m_isOpen)
			{
				throw new InvalidOperationException("The results file is not open.");
			}

			int index = Array.IndexOf(m_timeSteps, timeStep);
			double[][] values;
			if (index < 0 || !m_values.TryGetValue(pumpId, out values))
			{
				throw new KeyNotFoundException("The results file has no pump " + pumpId + " at time " + timeStep.ToString(CultureInfo.InvariantCulture) + ".");
			}

			return values[index];
		}

		private static int ParseInt(string[] parts, int index, int lineNumber)
		{
			int value;
			if (index >= parts.Length || !int.TryParse(parts[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException("Results file line " + lineNumber.ToString(CultureInfo.InvariantCulture) + ": an integer is missing.");
			}

			return value;
		}

		#endregion

		#region Private Fields

		private bool m_isOpen;
		private bool m_usesOldModelIds;
		private Dictionary<int, int> m_idMap = new Dictionary<int, int>();
		private int[] m_timeSteps = new int[0];
		private List<string> m_pumpIds = new List<string>();
		private Dictionary<string, double[][]> m_values = new Dictionary<string, double[][]>();

		#endregion
	}

	/// <summary>
	/// Which IDs a results file was written with.
	/// </summary>
	public enum FakeIDsType
	{
		/// <summary>The model's current IDs.</summary>
		none,

		/// <summary>Old model IDs, mapped to current ones by the file's ID map.</summary>
		oldModelID
	}

	/// <summary>
	/// Maps the IDs of a results file written with old model IDs to current IDs.
	/// </summary>
	public static class ResultFakeIDMapper
	{
		/// <summary>
		/// Reads the file's header; for an old model ID file it also makes that file's ID map the
		/// one ConvertOldModelIDToNewModelID uses.
		/// </summary>
		public static FakeIDsType GetFakeIDsType(PressureResultsReader resultsReader)
		{
			if (!resultsReader.UsesOldModelIds)
			{
				return FakeIDsType.none;
			}

			s_oldToNewIdMap = new Dictionary<int, int>(resultsReader.OldToNewIdMap);
			return FakeIDsType.oldModelID;
		}

		/// <summary>The current ID of an old model ID (unchanged when the map does not name it).</summary>
		public static int ConvertOldModelIDToNewModelID(int oldModelId)
		{
			int newModelId;
			return s_oldToNewIdMap.TryGetValue(oldModelId, out newModelId) ? newModelId : oldModelId;
		}

		private static Dictionary<int, int> s_oldToNewIdMap = new Dictionary<int, int>();
	}
}
