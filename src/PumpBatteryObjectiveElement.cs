/*
 * Records, for a pump battery made of one lead pump and a number of lag pumps, each hydraulic
 * step's results from the pressure engine links, and turns them into energy and volume totals.
 * RecordObjectiveValueForHydraulicTime is called once per step. It adds the summed energy of all
 * pumps to the shared Energies list and the summed flow to a battery flow list of its own. The
 * lead pump's speed and flow alone go to the base lists, which drive the efficiency lookups.
 * GetTotalVolumePumped integrates the battery flows over the recorded times, and
 * ClearObjectiveValueRecord empties both this list and the base lists before a new run.
 */
using System.Collections.Generic;
using System.Globalization;

using Syrofen.Calculations.Pressure;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Support.Support;
using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;
using Syrofen.Methods.WaterModel;
using Syrofen.Domain;
using Syrofen.Domain.Calculations;
using Syrofen.Calculations.Support;
using Syrofen.Methods.WaterModel.Analysis;
using Syrofen.Domain.Properties;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
  public class PumpBatteryObjectiveElement : PumpObjectiveElementBase
  {
    /// <summary>
    /// Summed flow of the lead and lag pumps, one entry per recorded step, growing in step with
    /// Times so that entry i belongs to Times[i].
    /// </summary>
    private List<double> m_batteryFlows;
    private int m_numberOfLagPumps;

    //***************************
    // constructors
    //***************************
    public PumpBatteryObjectiveElement(int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, 
      int pumpDefinitionID, double maximumFlow, MotorEfficiencyCurve motorEfficiencyCurve, EnergyPricePattern pricePattern, 
      IPressureEngineLinks pressureEngineLinks, int numberOfLagPumps)
      :
      base(elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow, motorEfficiencyCurve, pricePattern, pressureEngineLinks)
    {
      m_batteryFlows = new List<double>();
      m_numberOfLagPumps = numberOfLagPumps;
    }

    public PumpBatteryObjectiveElement(int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow, MotorEfficiencyCurve motorEfficiencyCurve, IPressureEngineLinks pressureEngineLinks, int numberOfLagPumps)
      :
      base(elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow, motorEfficiencyCurve, pressureEngineLinks)
    {
      m_batteryFlows = new List<double>();
      m_numberOfLagPumps = numberOfLagPumps;
    }

    //***************************
    // methods
    //***************************
    public override void RecordObjectiveValueForHydraulicTime(int hydraulicTime)
    {
      int lagPumpIndex;
      int linkIndex;
      double flow;
      double energy;
      int lagPumpID;      

      linkIndex = this.PressureEngineLinks.GetLinkIndex(this.ElementID.ToString(CultureInfo.InvariantCulture));
      this.Times.Add(hydraulicTime);

      //Need to add energy and flow of other pumps in the battery
      energy = this.PressureEngineLinks.PumpEnergy(linkIndex);
      flow = this.PressureEngineLinks.Flow(linkIndex);
      
      // Lag pump link labels are computed from the element ID, not stored. For ElementID 12 and
      // lag index 1 the label is (12 + 6000000) * 50 + 1 = 300000601, formatted with the invariant
      // culture just like the lead pump's label.
      for (lagPumpIndex = 0; lagPumpIndex < this.NumberOfLagPumps; lagPumpIndex++)
      {
        lagPumpID = (this.ElementID + 6000000) * 50 + lagPumpIndex;
        int lagLinkIndex;

        lagLinkIndex = this.PressureEngineLinks.GetLinkIndex(lagPumpID.ToString(CultureInfo.InvariantCulture));
        energy += this.PressureEngineLinks.PumpEnergy(lagLinkIndex);
        flow += this.PressureEngineLinks.Flow(lagLinkIndex);
      }

      this.Energies.Add(energy);
      this.BatteryFlows.Add(flow);

      // The base energy totals count a step only when this lead flow exceeds 0.01. A zero here
      // therefore drops the whole step from those totals, lag pump energy included.
      if (this.PressureEngineLinks.Status(linkIndex) == 0d)
      {
        this.RelativeSpeeds.Add(0);
        this.Flows.Add(0);
      }
      else
      {
        this.RelativeSpeeds.Add(this.PressureEngineLinks.Setting(linkIndex));
        this.Flows.Add(this.PressureEngineLinks.Flow(linkIndex));
      }
    }

    //-------------------------------------------------------------------
    /// Clears all the data stored in objective element.
    public override void ClearObjectiveValueRecord()
    {
      // Only the battery list is cleared here; the base call empties Energies, RelativeSpeeds,
      // Flows and whatever its own base keeps.
      this.m_batteryFlows.Clear();
      base.ClearObjectiveValueRecord();
    }

    //-------------------------------------------------------------------
    /// Computes the volume pumped by the whole pump battery
    public override double GetTotalVolumePumped()
    {
      int i;
      double volumePumped = 0;

      // Left-rectangle sum: each step's battery flow holds until the next recorded time. The last
      // sample adds nothing, and fewer than two samples give 0. For example, battery flows [2, 3]
      // at times [0, 600] give 2 * Module1.dt * 600.
      for (i = 0; i < this.Times.Count - 1; i++)
      {
        volumePumped = this.m_batteryFlows[i] * Module1.dt * (this.Times[i + 1] - this.Times[i]) + volumePumped;
      }

      return volumePumped;
    }

    //***************************
    // properties
    //***************************
    private List<double> BatteryFlows
    {
      get { return this.m_batteryFlows; }
    }

    //-------------------------------------------------------------------
    /// Determines the number of lag pumps assigned to the battery.    
    private int NumberOfLagPumps
    {
      get { return this.m_numberOfLagPumps; }
    }

  }
}
