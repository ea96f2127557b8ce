/*
 * Records one pump's results from the pressure engine links at each hydraulic step, so the base
 * class can turn them into energy, cost and volume totals. Unlike the battery variant, it reads
 * only the pump's own link.
 */
using System.Globalization;

using Syrofen.Calculations.Pressure;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Support.Support;
using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;
using Syrofen.Methods.WaterModel;
using Syrofen.Domain;
using Syrofen.Calculations.Support;
using Syrofen.Domain.Calculations;
using Syrofen.Methods.WaterModel.Analysis;
using Syrofen.Domain.Properties;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
  public class PumpObjectiveElement : PumpObjectiveElementBase
  {
    //***************************
    // constructors
    //***************************
    public PumpObjectiveElement(int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow, MotorEfficiencyCurve motorEfficiencyCurve, EnergyPricePattern pricingPattern, IPressureEngineLinks pressureEngineLinks)
      :
      base(elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow, motorEfficiencyCurve, pricingPattern, pressureEngineLinks)
    { }

    public PumpObjectiveElement(int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow, MotorEfficiencyCurve motorEfficiencyCurve, IPressureEngineLinks pressureEngineLinks)
      :
      base(elementID, elementLabel, efficiencyCurveCalculator, pumpDefinitionID, maximumFlow, motorEfficiencyCurve, pressureEngineLinks)
    { }

    //***************************
    // methods
    //***************************
    public override void RecordObjectiveValueForHydraulicTime(int hydraulicTime)
    {
      int linkIndex;
      
      // The link is found by the element ID formatted with the invariant culture, so the label
      // does not depend on the thread's culture.
      linkIndex = this.PressureEngineLinks.GetLinkIndex(this.ElementID.ToString(CultureInfo.InvariantCulture));
      this.Times.Add(hydraulicTime);
      this.Energies.Add(this.PressureEngineLinks.PumpEnergy(linkIndex));

      // A status of exactly 0 is stored as zero speed and zero flow, so the base totals skip the
      // step's energy, since they count only flows above 0.01. The energy is still added so that
      // all lists keep the same length.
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
  }
}
