// Stand-in for the host's hydraulic (pressure) engine: an extended period simulation of a simple
// network read from the host model stand-in (HostModel.cs lists the element types and fields). Tanks
// hold water between a minimum and a maximum level and lose a demand per hour of the day; pumps lift
// from a reservoir or tank to a tank along their definition's head curve scaled by the relative speed
// (affinity laws; no pipe losses); lag pumps of a variable speed pump battery are links of their own,
// (ID + 6000000) * 50 + i; pipes carry the flow of a pump or pump station; junctions take the head of
// the tank that feeds them. SI units: m, m3/s, s, kW. Every figure comes from the model and from the
// statuses and settings applied to the links.

#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;
using Syrofen.LicensingFacade;
using Syrofen.Support.Support;
using Syrofen.Support.User;

#endregion

namespace Syrofen.Calculations.Pressure.NumericalEngine
{
	/// <summary>
	/// A pressure engine.
	/// </summary>
	public interface IPressureEngine
	{
		/// <summary>Releases the engine for good.</summary>
		void Close();
	}

	/// <summary>
	/// Links (pumps, lag pumps, pipes) by index; indices come from GetLinkIndex.
	/// </summary>
	public interface IPressureEngineLinks
	{
		/// <summary>The index of the link with the element ID (as text).</summary>
		int GetLinkIndex(string linkId);

		/// <summary>Status of a link: 1 open, 0 closed.</summary>
		double Status(int linkIndex);

		/// <summary>Sets the status of a link: 1 open, 0 closed.</summary>
		void Status(int linkIndex, double status);

		/// <summary>Setting of a link (a pump's relative speed).</summary>
		double Setting(int linkIndex);

		/// <summary>Sets the setting of a link (a pump's relative speed).</summary>
		void Setting(int linkIndex, double setting);

		/// <summary>Flow, m3/s.</summary>
		double Flow(int linkIndex);

		/// <summary>Velocity, m/s (pipes).</summary>
		double Velocity(int linkIndex);

		/// <summary>Water power of a pump, kW.</summary>
		double PumpEnergy(int linkIndex);

		/// <summary>Calculation flags of a link for the last solved time step.</summary>
		EngineCalculationFlags GetCalculationFlagForLink(int linkIndex);
	}

	/// <summary>
	/// Nodes (reservoirs, tanks, junctions) by index; indices come from GetNodeIndex.
	/// </summary>
	public interface IPressureEngineNodes
	{
		/// <summary>The index of the node with the element ID (as text).</summary>
		int GetNodeIndex(string nodeId);

		/// <summary>Pressure, m of head.</summary>
		double Pressure(int nodeIndex);

		/// <summary>Level of a tank above its base, m.</summary>
		double TankLevel(int nodeIndex);

		/// <summary>Hydraulic grade of a tank (base elevation + level), m.</summary>
		double TankHGL(int nodeIndex);

		/// <summary>Water volume of a tank, m3.</summary>
		double TankVolume(int nodeIndex);
	}

	/// <summary>
	/// Running an extended period simulation step by step.
	/// </summary>
	public interface IPressureEngineHydraulics
	{
		/// <summary>Opens the engine for a run (reads the network).</summary>
		void OpenHydraulicEngine();

		/// <summary>Ends a run; the engine can be opened again.</summary>
		void CloseHydraulicEngine();

		/// <summary>Puts the simulation back to time 0 with the initial tank levels and link settings.</summary>
		void InitializeHydraulicEngineEx(bool initializeFlows, bool saveResults, bool writeBinaryOutput);

		/// <summary>Solves the current time step; 1 when it cannot be met, else 0.</summary>
		int RunSingleHydraulicTimeStepEx();

		/// <summary>Moves to the next time step; its length in s, 0 at the end of the simulation.</summary>
		int GetNextHydraulicTimeStep();
	}

	/// <summary>
	/// Reporting options (the stand-in writes no reports).
	/// </summary>
	public interface IPressureEngineReport
	{
		/// <summary>Which results go to the binary output.</summary>
		void SetBinaryOutputReportingOptions(bool reportNodes, bool reportLinks, bool reportEnergy);

		/// <summary>The status report level.</summary>
		void StatusReport(PressureEngineReportFlag reportFlag);

		/// <summary>A report command.</summary>
		void SetReport(string reportCommand);
	}

	/// <summary>
	/// Simulation times.
	/// </summary>
	public interface IPressureEngineTimes
	{
		/// <summary>Simulation duration, s.</summary>
		int SimulationDuration { get; }
	}

	/// <summary>
	/// Hydraulic solver options.
	/// </summary>
	public interface IPressureEngineHydraulicOptions
	{
		/// <summary>Maximum number of solver trials (kept; the stand-in solves directly).</summary>
		int NumberOfTrials { get; set; }
	}

	/// <summary>
	/// The engine's pump facet.
	/// </summary>
	public interface IPressureEnginePumps
	{
	}

	/// <summary>
	/// The engine's inventory facet.
	/// </summary>
	public interface IPressureEngineInventory
	{
	}

	/// <summary>
	/// Calculation flags of a link, one bit each.
	/// </summary>
	[Flags]
	public enum EngineCalculationFlags : uint
	{
		/// <summary>No flag.</summary>
		None = 0,

		/// <summary>Bit 10: the link did not converge at its setting (a pump that cannot lift).</summary>
		ConvergeError = 1u << 10
	}

	/// <summary>
	/// Status of a link.
	/// </summary>
	public enum PressureEngineLinkStatus
	{
		eClosed = 0,
		eOpen = 1
	}

	/// <summary>
	/// Status report levels.
	/// </summary>
	public enum PressureEngineReportFlag
	{
		OFF = 0,
		ON = 1
	}
}

namespace Syrofen.Calculations.Pressure.Domain
{
	/// <summary>
	/// Base of the water engines.
	/// </summary>
	public abstract class WaterNumericalEngineBase
	{
		/// <summary>Takes the licence the engine is given (nothing checks it).</summary>
		public void SetLicensingInfo(License license)
		{
		}
	}

	/// <summary>
	/// The stored results of a model's scenarios.
	/// </summary>
	public abstract class ResultDataConnection
	{
		/// <summary>True when the scenario has stored results.</summary>
		public abstract bool HasResults(int scenarioId);
	}

	/// <summary>
	/// Stored results of the water engine: one results file per scenario beside the model file.
	/// </summary>
	public class WaterResultDataConnection : ResultDataConnection
	{
		/// <summary>Creates the connection for a model.</summary>
		public WaterResultDataConnection(IDomainDataSet domainDataSet)
		{
			m_domainDataSet = domainDataSet;
		}

		/// <summary>True when the scenario's results file exists.</summary>
		public override bool HasResults(int scenarioId)
		{
			return File.Exists(OutputFileName(m_domainDataSet, scenarioId));
		}

		/// <summary>The scenario's results file: "&lt;model file&gt;.&lt;scenario ID&gt;.results".</summary>
		public static string OutputFileName(IDomainDataSet domainDataSet, int scenarioId)
		{
			return domainDataSet.FileName + "." + scenarioId.ToString(CultureInfo.InvariantCulture) + ".results";
		}

		private readonly IDomainDataSet m_domainDataSet;
	}

	/// <summary>
	/// The hydraulic engine of a model (see the top of this file), with all its facets.
	/// </summary>
	public class WaterNumericalEngine : WaterNumericalEngineBase, IPressureEngine, IPressureEngineLinks, IPressureEngineNodes,
		IPressureEngineHydraulics, IPressureEngineReport, IPressureEngineTimes, IPressureEngineHydraulicOptions,
		IPressureEnginePumps, IPressureEngineInventory
	{
		#region Construction

		/// <summary>Creates the engine of a model; the network is read when it is first needed.</summary>
		public WaterNumericalEngine(INumericalEngineInput model)
		{
			m_model = model;
			m_resultDataConnection = new WaterResultDataConnection(model.DomainDataSet);
			m_numberOfTrials = 40;
		}

		#endregion

		#region Public Properties

		/// <summary>The stored results of the model's scenarios.</summary>
		public ResultDataConnection ResultDataConnection
		{
			get { return m_resultDataConnection; }
		}

		#endregion

		#region Public Methods

		/// <summary>Keeps the callback to tell when the host takes the engine back.</summary>
		public void SetEngineUseNotificationCallBack(IEngineUseNotificationCallBack engineUseNotificationCallBack)
		{
			m_engineUseNotificationCallBack = engineUseNotificationCallBack;
		}

		/// <summary>
		/// The host takes the engine for a calculation of its own: the kept callback (the scheduler
		/// problem that holds the engine) is told first, so it can release the engine.
		/// </summary>
		public void TakeForHostCalculation()
		{
			CheckNotClosed();
			if (m_engineUseNotificationCallBack != null)
			{
				m_engineUseNotificationCallBack.OnPressureEngineUse();
			}
		}

		#endregion

		#region Internal Properties

		/// <summary>True once Close released the engine.</summary>
		internal bool IsClosed
		{
			get { return m_isClosed; }
		}

		#endregion

		#region IPressureEngine

		/// <summary>Releases the engine for good; any later use throws EngineFatalErrorException.</summary>
		public void Close()
		{
			m_isClosed = true;
			m_isOpen = false;
			m_network = null;
		}

		#endregion

		#region IPressureEngineHydraulics

		/// <summary>Reads the network from the model (active scenario) and puts it at time 0.</summary>
		public void OpenHydraulicEngine()
		{
			CheckNotClosed();
			m_network = new Network(m_model);
			m_isOpen = true;
			Initialize();
		}

		/// <summary>Ends the run; OpenHydraulicEngine may start another.</summary>
		public void CloseHydraulicEngine()
		{
			m_isOpen = false;
		}

		/// <summary>Time 0, every tank at its initial level, every link at its initial status and setting.</summary>
		public void InitializeHydraulicEngineEx(bool initializeFlows, bool saveResults, bool writeBinaryOutput)
		{
			CheckOpen();
			Initialize();
		}

		/// <summary>
		/// Solves the current time with the links' statuses and settings; 1 when a tank is empty while
		/// more water leaves it than enters, else 0.
		/// </summary>
		public int RunSingleHydraulicTimeStepEx()
		{
			CheckOpen();
			return Solve() ? 1 : 0;
		}

		/// <summary>
		/// Moves every tank by (inflow - outflow) over one hydraulic step, kept between its minimum and
		/// maximum level; returns the step, or 0 once the simulation duration is reached.
		/// </summary>
		public int GetNextHydraulicTimeStep()
		{
			CheckOpen();
			if (!m_solved)
			{
				Solve();
			}

			if (m_time >= m_network.Duration)
			{
				return 0;
			}

			int step = System.Math.Min(m_network.HydraulicTimeStep, m_network.Duration - m_time);
			foreach (Node tank in m_network.Tanks)
			{
				double level = tank.Level + tank.NetInflow * step / tank.Area;
				tank.Level = System.Math.Max(tank.MinimumLevel, System.Math.Min(tank.MaximumLevel, level));
			}

			m_time += step;
			m_solved = false;
			return step;
		}

		#endregion

		#region IPressureEngineLinks

		/// <summary>The index (from 1) of a pump, lag pump or pipe; throws EngineFatalErrorException for an unknown ID.</summary>
		public int GetLinkIndex(string linkId)
		{
			int index;
			if (!Current.LinkIndices.TryGetValue(linkId, out index))
			{
				throw Fatal(0, "The network has no link '" + linkId + "'.");
			}

			return index;
		}

		/// <summary>Status of a link: 1 open, 0 closed.</summary>
		public double Status(int linkIndex)
		{
			return GetLink(linkIndex).Status;
		}

		/// <summary>Sets the status of a link: 1 open, 0 closed.</summary>
		public void Status(int linkIndex, double status)
		{
			GetLink(linkIndex).Status = status;
			m_solved = false;
		}

		/// <summary>Setting (relative speed) of a link.</summary>
		public double Setting(int linkIndex)
		{
			return GetLink(linkIndex).Setting;
		}

		/// <summary>Sets the setting (relative speed) of a link.</summary>
		public void Setting(int linkIndex, double setting)
		{
			GetLink(linkIndex).Setting = setting;
			m_solved = false;
		}

		/// <summary>Flow of the last solved step, m3/s.</summary>
		public double Flow(int linkIndex)
		{
			return GetLink(linkIndex).Flow;
		}

		/// <summary>Velocity of a pipe (flow / area), m/s; 0 for pumps.</summary>
		public double Velocity(int linkIndex)
		{
			Link link = GetLink(linkIndex);
			return link.IsPump ? 0.0 : link.Flow / (System.Math.PI * link.Diameter * link.Diameter / 4.0);
		}

		/// <summary>Water power rho g Q H of a pump, kW; 0 for pipes.</summary>
		public double PumpEnergy(int linkIndex)
		{
			return GetLink(linkIndex).Power;
		}

		/// <summary>Calculation flags of the last solved step (bit 10: a pump that cannot lift).</summary>
		public EngineCalculationFlags GetCalculationFlagForLink(int linkIndex)
		{
			return GetLink(linkIndex).Flags;
		}

		#endregion

		#region IPressureEngineNodes

		/// <summary>The index (from 1) of a reservoir, tank or junction; throws EngineFatalErrorException for an unknown ID.</summary>
		public int GetNodeIndex(string nodeId)
		{
			int index;
			if (!Current.NodeIndices.TryGetValue(nodeId, out index))
			{
				throw Fatal(0, "The network has no node '" + nodeId + "'.");
			}

			return index;
		}

		/// <summary>Pressure, m: a junction's feeding tank HGL less its elevation; a tank's level; 0 at a reservoir.</summary>
		public double Pressure(int nodeIndex)
		{
			Node node = GetNode(nodeIndex);
			switch (node.Kind)
			{
				case NodeKind.Junction:
					return node.SupplyTank.Hgl - node.Elevation;
				case NodeKind.Tank:
					return node.Level;
				default:
					return 0.0;
			}
		}

		/// <summary>Level of a tank above its base, m (0 for other nodes).</summary>
		public double TankLevel(int nodeIndex)
		{
			Node node = GetNode(nodeIndex);
			return node.Kind == NodeKind.Tank ? node.Level : 0.0;
		}

		/// <summary>Hydraulic grade of a tank or reservoir, m (0 for junctions).</summary>
		public double TankHGL(int nodeIndex)
		{
			Node node = GetNode(nodeIndex);
			return node.Kind == NodeKind.Junction ? 0.0 : node.Hgl;
		}

		/// <summary>Water volume of a tank (area x level), m3 (0 for other nodes).</summary>
		public double TankVolume(int nodeIndex)
		{
			Node node = GetNode(nodeIndex);
			return node.Kind == NodeKind.Tank ? node.Area * node.Level : 0.0;
		}

		#endregion

		#region IPressureEngineReport

		/// <summary>Accepted; the stand-in writes no binary output.</summary>
		public void SetBinaryOutputReportingOptions(bool reportNodes, bool reportLinks, bool reportEnergy)
		{
		}

		/// <summary>Accepted; the stand-in writes no status report.</summary>
		public void StatusReport(PressureEngineReportFlag reportFlag)
		{
		}

		/// <summary>Accepted; the stand-in writes no report.</summary>
		public void SetReport(string reportCommand)
		{
		}

		#endregion

		#region IPressureEngineTimes and IPressureEngineHydraulicOptions

		/// <summary>The EPS duration of the active scenario, s (0 for a steady state analysis).</summary>
		public int SimulationDuration
		{
			get { return Current.Duration; }
		}

		/// <summary>Maximum solver trials; kept, not used.</summary>
		public int NumberOfTrials
		{
			get { return m_numberOfTrials; }
			set { m_numberOfTrials = value; }
		}

		#endregion

		#region Simulation

		private void Initialize()
		{
			m_time = 0;
			m_solved = false;
			foreach (Node tank in m_network.Tanks)
			{
				tank.Level = tank.InitialLevel;
			}

			foreach (Link link in m_network.Links)
			{
				link.Status = link.InitialStatus;
				link.Setting = link.InitialSetting;
				link.Flow = 0.0;
				link.Power = 0.0;
				link.Flags = EngineCalculationFlags.None;
			}
		}

		/// <summary>Solves pumps, tanks and pipes at the current time; true when the step fails.</summary>
		private bool Solve()
		{
			foreach (Node tank in m_network.Tanks)
			{
				tank.NetInflow = -tank.GetDemand(m_time);
			}

			foreach (Link pump in m_network.Pumps)
			{
				SolvePump(pump);
				pump.DischargeTank.NetInflow += pump.Flow;
				if (pump.SuctionNode.Kind == NodeKind.Tank)
				{
					pump.SuctionNode.NetInflow -= pump.Flow;
				}
			}

			foreach (Link pipe in m_network.Pipes)
			{
				pipe.Flow = 0.0;
				foreach (Link source in pipe.Sources)
				{
					pipe.Flow += source.Flow;
				}
			}

			bool failed = false;
			foreach (Node tank in m_network.Tanks)
			{
				if (tank.Level <= tank.MinimumLevel + 1e-9 && tank.NetInflow < -1e-12)
				{
					failed = true;
				}
			}

			m_solved = true;
			return failed;
		}

		/// <summary>
		/// The operating point of a running pump: s^2 H(Q / s) equals the lift from suction to tank.
		/// A pump that cannot reach the lift at its speed delivers nothing and gets bit 10.
		/// </summary>
		private static void SolvePump(Link pump)
		{
			pump.Flow = 0.0;
			pump.Power = 0.0;
			pump.Flags = EngineCalculationFlags.None;

			double speed = pump.Setting;
			if (pump.Status < 0.5 || speed <= 0.0)
			{
				return;
			}

			double lift = pump.DischargeTank.Hgl - pump.SuctionNode.Hgl;
			double fullSpeedFlow = pump.HeadCurve.FlowAtHead(lift / (speed * speed));
			if (fullSpeedFlow < 0.0)
			{
				pump.Flags = EngineCalculationFlags.ConvergeError;
				return;
			}

			double head = speed * speed * pump.HeadCurve.Head(fullSpeedFlow);
			pump.Flow = speed * fullSpeedFlow;
			pump.Power = PumpHeadCurve.WaterDensity * PumpHeadCurve.Gravity * pump.Flow * head / 1000.0;
		}

		#endregion

		#region Private Helpers

		private Network Current
		{
			get
			{
				CheckNotClosed();
				if (m_network == null)
				{
					m_network = new Network(m_model);
				}

				return m_network;
			}
		}

		private Link GetLink(int linkIndex)
		{
			Network network = Current;
			if (linkIndex < 1 || linkIndex > network.Links.Count)
			{
				throw Fatal(0, "The network has no link index " + linkIndex.ToString(CultureInfo.InvariantCulture) + ".");
			}

			return network.Links[linkIndex - 1];
		}

		private Node GetNode(int nodeIndex)
		{
			Network network = Current;
			if (nodeIndex < 1 || nodeIndex > network.Nodes.Count)
			{
				throw Fatal(0, "The network has no node index " + nodeIndex.ToString(CultureInfo.InvariantCulture) + ".");
			}

			return network.Nodes[nodeIndex - 1];
		}

		private void CheckNotClosed()
		{
			if (m_isClosed)
			{
				throw Fatal(0, "The hydraulic engine was closed.");
			}
		}

		private void CheckOpen()
		{
			CheckNotClosed();
			if (!m_isOpen)
			{
				throw Fatal(0, "The hydraulic engine is not open.");
			}
		}

		/// <summary>An EngineFatalErrorException with one notification (no message key).</summary>
		internal static EngineFatalErrorException Fatal(int elementId, string message)
		{
			return new EngineFatalErrorException(new IUserNotification[] { new UserNotification(elementId, (MessageKeys)0, null, message) });
		}

		#endregion

		#region Network

		private enum NodeKind
		{
			Reservoir,
			Tank,
			Junction
		}

		private sealed class Node
		{
			internal NodeKind Kind;
			internal double Elevation;
			internal double MinimumLevel;
			internal double MaximumLevel;
			internal double InitialLevel;
			internal double Area;
			internal double[] HourlyDemand;
			internal Node SupplyTank;
			internal double Level;
			internal double NetInflow;

			/// <summary>Hydraulic grade: a reservoir's elevation, a tank's base elevation + level.</summary>
			internal double Hgl
			{
				get { return Kind == NodeKind.Tank ? Elevation + Level : Elevation; }
			}

			internal double GetDemand(int time)
			{
				return HourlyDemand.Length == 0 ? 0.0 : HourlyDemand[(time / 3600) % HourlyDemand.Length];
			}
		}

		private sealed class Link
		{
			internal bool IsPump;
			internal int PumpStationId;
			internal PumpHeadCurve HeadCurve;
			internal Node SuctionNode;
			internal Node DischargeTank;
			internal double Diameter;
			internal List<Link> Sources = new List<Link>();
			internal double InitialStatus;
			internal double InitialSetting;
			internal double Status;
			internal double Setting;
			internal double Flow;
			internal double Power;
			internal EngineCalculationFlags Flags;
		}

		/// <summary>
		/// The network as read from the model.
		/// </summary>
		private sealed class Network
		{
			internal readonly List<Node> Nodes = new List<Node>();
			internal readonly List<Node> Tanks = new List<Node>();
			internal readonly List<Link> Links = new List<Link>();
			internal readonly List<Link> Pumps = new List<Link>();
			internal readonly List<Link> Pipes = new List<Link>();
			internal readonly Dictionary<string, int> NodeIndices = new Dictionary<string, int>();
			internal readonly Dictionary<string, int> LinkIndices = new Dictionary<string, int>();
			internal readonly int Duration;
			internal readonly int HydraulicTimeStep;

			internal Network(INumericalEngineInput model)
			{
				m_model = model;

				object analysisType = model.GetCalculationOptionsValue(EngineName, "TimeAnalysisType");
				bool extendedPeriod = analysisType != null && Convert.ToInt32(analysisType, CultureInfo.InvariantCulture) == (int)TimeAnalysisType.ExtendedPeriod;
				Duration = extendedPeriod ? model.GetEngineTimeValueInSeconds(EngineName, "EpsType_Duration") : 0;
				HydraulicTimeStep = extendedPeriod ? model.GetEngineTimeValueInSeconds(EngineName, "EpsType_HydraulicTimeStep") : 3600;
				if (HydraulicTimeStep <= 0)
				{
					throw Fatal(0, "The hydraulic time step must be above 0 s.");
				}

				foreach (int id in model.GetElementIDs(ModelingElementType.Physical, ElementTypeIds.Reservoir))
				{
					Node reservoir = new Node();
					reservoir.Kind = NodeKind.Reservoir;
					reservoir.Elevation = RequiredDouble("Physical", "Physical_Elevation", id);
					AddNode(id, reservoir);
				}

				foreach (int id in model.GetElementIDs(ModelingElementType.Physical, ElementTypeIds.Tank))
				{
					AddNode(id, ReadTank(id));
				}

				foreach (int id in model.GetElementIDs(ModelingElementType.Physical, ElementTypeIds.Junction))
				{
					Node junction = new Node();
					junction.Kind = NodeKind.Junction;
					junction.Elevation = RequiredDouble("Physical", "Physical_Elevation", id);
					junction.SupplyTank = FindNode(RequiredInt("Physical_SupplyTankID", id), id, NodeKind.Tank);
					AddNode(id, junction);
				}

				foreach (int id in model.GetElementIDs(ModelingElementType.Physical, ElementTypeIds.Pump))
				{
					ReadPump(id);
				}

				foreach (int id in model.GetElementIDs(ModelingElementType.Physical, ElementTypeIds.Pipe))
				{
					ReadPipe(id);
				}
			}

			private Node ReadTank(int id)
			{
				Node tank = new Node();
				tank.Kind = NodeKind.Tank;
				tank.Elevation = RequiredDouble("Physical", "Physical_TankBaseElevation", id);
				if (RequiredInt("OperatingRangeType", id) == 0)
				{
					tank.MinimumLevel = RequiredDouble("Physical", "Physical_TankMinimumElevation", id) - tank.Elevation;
					tank.MaximumLevel = RequiredDouble("Physical", "Physical_TankMaximumElevation", id) - tank.Elevation;
					tank.InitialLevel = RequiredDouble("InitialSettings", "InitialSettings_TankInitialElevation", id) - tank.Elevation;
				}
				else
				{
					tank.MinimumLevel = RequiredDouble("Physical", "Physical_TankMinimumLevel", id);
					tank.MaximumLevel = RequiredDouble("Physical", "Physical_TankMaximumLevel", id);
					tank.InitialLevel = RequiredDouble("InitialSettings", "InitialSettings_TankInitialLevel", id);
				}

				tank.Area = RequiredDouble("Physical", "Physical_TankCrossSectionalArea", id);
				tank.HourlyDemand = m_model.GetDomainElementValue("Physical", "IdahoTank", "Physical_TankHourlyDemand", id) as double[] ?? new double[0];
				if (tank.Area <= 0.0 || tank.MinimumLevel < 0.0 || tank.MaximumLevel <= tank.MinimumLevel)
				{
					throw Fatal(id, "Tank " + Text(id) + " needs an area above 0 and 0 <= minimum level < maximum level.");
				}

				tank.InitialLevel = System.Math.Max(tank.MinimumLevel, System.Math.Min(tank.MaximumLevel, tank.InitialLevel));
				Tanks.Add(tank);
				return tank;
			}

			private void ReadPump(int id)
			{
				bool isBattery = m_model.GetDomainElementTypeID(id) == ElementTypeIds.VariableSpeedPumpBattery;
				int pumpDefinitionId = RequiredInt(isBattery ? "Physical_VspbDefinition" : "Physical_PumpDefinitionID", id);
				ISupportElementManager pumpDefinitions = m_model.DomainDataSet.SupportElementManager("IdahoPumpDefinition");
				object definitionType = pumpDefinitions.GetFieldValue("PumpDefinitionType", pumpDefinitionId);
				PumpHeadCurve headCurve = definitionType == null ? null
					: PumpDefinitionCalculatorBase.NewCalculator((PumpDefinitionTypeEnum)Convert.ToInt32(definitionType, CultureInfo.InvariantCulture), pumpDefinitions).GetHeadCurve(pumpDefinitionId);
				if (headCurve == null)
				{
					throw Fatal(id, "Pump " + Text(id) + ": pump definition " + Text(pumpDefinitionId) + " has no usable head curve.");
				}

				object stationValue = m_model.GetDomainElementValue("Physical", "BasePump", "Physical_PumpStation", id);
				object statusValue = m_model.GetDomainElementValue("InitialSettings", "BasePump", "InitialSettings_PumpStatus", id);
				object speedValue = m_model.GetDomainElementValue("InitialSettings", "BasePump", "InitialSettings_RelativeSpeed", id);

				Link pump = new Link();
				pump.IsPump = true;
				pump.HeadCurve = headCurve;
				pump.PumpStationId = stationValue == null ? 0 : Convert.ToInt32(stationValue, CultureInfo.InvariantCulture);
				pump.SuctionNode = FindNode(RequiredInt("Physical_SuctionElementID", id), id, NodeKind.Reservoir);
				pump.DischargeTank = FindNode(RequiredInt("Physical_DischargeTankID", id), id, NodeKind.Tank);
				pump.InitialStatus = statusValue == null ? 0.0 : Convert.ToDouble(statusValue, CultureInfo.InvariantCulture);
				pump.InitialSetting = speedValue == null ? 1.0 : Convert.ToDouble(speedValue, CultureInfo.InvariantCulture);
				AddLink(id, pump);

				int lagPumpCount = 0;
				if (isBattery && RequiredInt("VSBPType", id) != 2)
				{
					lagPumpCount = RequiredInt("Physical_NumberOfLagPumps", id);
				}

				List<Link> lagPumps = new List<Link>();
				for (int i = 0; i < lagPumpCount; ++i)
				{
					Link lagPump = new Link();
					lagPump.IsPump = true;
					lagPump.HeadCurve = pump.HeadCurve;
					lagPump.PumpStationId = pump.PumpStationId;
					lagPump.SuctionNode = pump.SuctionNode;
					lagPump.DischargeTank = pump.DischargeTank;
					lagPump.InitialSetting = pump.InitialSetting;
					AddLink((id + 6000000) * 50 + i, lagPump);
					lagPumps.Add(lagPump);
				}

				m_pumpsById.Add(id, pump);
				m_lagPumps.Add(id, lagPumps);
			}

			private void ReadPipe(int id)
			{
				Link pipe = new Link();
				pipe.Diameter = RequiredDouble("Physical", "Physical_Diameter", id);
				pipe.InitialStatus = 1.0;
				if (pipe.Diameter <= 0.0)
				{
					throw Fatal(id, "Pipe " + Text(id) + " needs a diameter above 0.");
				}

				int sourceId = RequiredInt("Physical_FlowSourceID", id);
				foreach (KeyValuePair<int, Link> pump in m_pumpsById)
				{
					if (pump.Key == sourceId || pump.Value.PumpStationId == sourceId)
					{
						pipe.Sources.Add(pump.Value);
						pipe.Sources.AddRange(m_lagPumps[pump.Key]);
					}
				}

				if (pipe.Sources.Count == 0)
				{
					throw Fatal(id, "Pipe " + Text(id) + ": its flow source " + Text(sourceId) + " is no pump or pump station with pumps.");
				}

				AddLink(id, pipe);
				Pipes.Add(pipe);
			}

			private void AddNode(int id, Node node)
			{
				Nodes.Add(node);
				NodeIndices.Add(Text(id), Nodes.Count);
				m_nodesById.Add(id, node);
			}

			private void AddLink(int id, Link link)
			{
				Links.Add(link);
				LinkIndices.Add(Text(id), Links.Count);
				if (link.IsPump)
				{
					Pumps.Add(link);
				}
			}

			/// <summary>The node with the ID; a reservoir may be a tank too (suction), a tank must be a tank.</summary>
			private Node FindNode(int nodeId, int ownerId, NodeKind kind)
			{
				Node node;
				if (!m_nodesById.TryGetValue(nodeId, out node) || (node.Kind != kind && !(kind == NodeKind.Reservoir && node.Kind == NodeKind.Tank)))
				{
					throw Fatal(ownerId, "Element " + Text(ownerId) + " refers to " + Text(nodeId) + ", which is no " + (kind == NodeKind.Tank ? "tank" : "reservoir or tank") + ".");
				}

				return node;
			}

			private double RequiredDouble(string alternativeName, string fieldName, int id)
			{
				object value = m_model.GetDomainElementValue(alternativeName, string.Empty, fieldName, id);
				if (value == null || value is string)
				{
					throw Fatal(id, "Element " + Text(id) + " needs a number in " + alternativeName + " field " + fieldName + ".");
				}

				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}

			private int RequiredInt(string fieldName, int id)
			{
				return (int)System.Math.Round(RequiredDouble("Physical", fieldName, id));
			}

			private static string Text(int id)
			{
				return id.ToString(CultureInfo.InvariantCulture);
			}

			private readonly INumericalEngineInput m_model;
			private readonly Dictionary<int, Node> m_nodesById = new Dictionary<int, Node>();
			private readonly Dictionary<int, Link> m_pumpsById = new Dictionary<int, Link>();
			private readonly Dictionary<int, List<Link>> m_lagPumps = new Dictionary<int, List<Link>>();
		}

		#endregion

		#region Private Fields

		private const string EngineName = "EpaNetEngine";

		private readonly INumericalEngineInput m_model;
		private readonly WaterResultDataConnection m_resultDataConnection;
		private IEngineUseNotificationCallBack m_engineUseNotificationCallBack;
		private Network m_network;
		private bool m_isOpen;
		private bool m_isClosed;
		private bool m_solved;
		private int m_time;
		private int m_numberOfTrials;

		#endregion
	}
}
