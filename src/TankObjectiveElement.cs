/*
 * Turns the change in a tank's stored volume over a run into an objective value, counted as energy
 * use or as cost depending on a flag fixed at construction. RecordObjectiveValueForHydraulicTime
 * is called once per step and adds the tank's HGL and volume from the pressure engine nodes
 * alongside the inherited Times list. The totals need only the first and last volume, scaled by
 * AverageObjectiveValuePerUnitVolume, and GetObjectiveValue returns the result negated. At least
 * one step must be recorded before the totals or Save are called, since they index the lists
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using Syrofen.Calculations.Pressure;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Domain;
using Syrofen.Domain.Calculations;
using Syrofen.Support.Support;
using Syrofen.Domain.ModelingObjects.Water.Support.PumpDefinitions;
using Syrofen.Methods.WaterModel;
using Syrofen.Calculations.Support;
using Syrofen.Methods.WaterModel.Analysis;
using Syrofen.Domain.Properties;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
  public class TankObjectiveElement : NodeEnergyObjectiveElementBase
  {
    /// <summary>
    /// Value per unit of volume applied to the volume change; starts at 1.0 and can be set through
    /// the public property.
    /// </summary>
    private double m_averageObjectiveValuePerUnitVolume;
    private List<double> m_volumes;
    private List<double> m_hgls;
    /// <summary>
    /// Decides which of the two totals returns a number; the other returns NaN.
    /// </summary>
    private bool m_isEnergyCost;
    //***************************
    // constructors
    //***************************
    public TankObjectiveElement(int elementID, string elementLabel, IPressureEngineNodes pressureEngineNodes, bool isEnergyCost)
      :
      base(elementID, elementLabel, pressureEngineNodes)
    {
      this.m_isEnergyCost = isEnergyCost;
      this.m_volumes = new List<double>();
      this.m_hgls = new List<double>();
      this.m_averageObjectiveValuePerUnitVolume = 1.0;
    }

    //***************************
    // methods
    //***************************
    public override double GetObjectiveValue()
    {
      // Negated, so volume gained in the tank lowers the objective. For example, a gain of 150
      // with a factor of 2 gives -300.
      if(!m_isEnergyCost) return -1*this.GetTotalEnergyUse();
      return -1 * this.GetTotalEnergyCost();
    }

    public override void RecordObjectiveValueForHydraulicTime(int hydraulicTime)
    {
      int nodeIndex;

      nodeIndex = this.PressureEngineNodes.GetNodeIndex(this.ElementID.ToString(CultureInfo.InvariantCulture));
      this.Times.Add(hydraulicTime);

      //hgl
      this.m_hgls.Add(this.PressureEngineNodes.TankHGL(nodeIndex));

      //volume
      this.m_volumes.Add(this.PressureEngineNodes.TankVolume(nodeIndex));
    }

    //-------------------------------------------------------------------
    /// Clears all the data stored in objective element.
    public override void ClearObjectiveValueRecord()
    {
      this.m_volumes.Clear();
      this.m_hgls.Clear();
      base.ClearObjectiveValueRecord();
    }

    //-------------------------------------------------------------------
    /// Saves the objective element
    public override void Save(BinaryWriter binaryWriter, Type type)
    {
      if (this.GetType() == type)
      {
        binaryWriter.Write(this.ElementID);
        // The first and last HGL and volume bracket the run. Of use and cost, the one that does
        // not apply is written as NaN, followed by a zero double and the label.
        binaryWriter.Write(this.m_hgls[0]);
        binaryWriter.Write(this.m_hgls[this.m_hgls.Count - 1]);
        binaryWriter.Write(this.m_volumes[0]);
        binaryWriter.Write(this.m_volumes[this.m_volumes.Count - 1]);
        binaryWriter.Write(this.GetTotalEnergyUse());
        binaryWriter.Write(this.GetTotalEnergyCost());
        binaryWriter.Write((double)0);
        binaryWriter.Write(this.ElementLabel);
      }
    }

    //-------------------------------------------------------------------
    /// Computes the overall energy use for this objective
    public override double GetTotalEnergyUse()
    {
      double volumeDifference;

      if (this.m_isEnergyCost) return double.NaN;
      // Times.Count - 1 can index the volume list because both lists grow together. Use and cost
      // share this formula and differ only in which flag value lets them compute.
      volumeDifference = this.m_volumes[this.Times.Count - 1] - this.m_volumes[0];
      return this.m_averageObjectiveValuePerUnitVolume * volumeDifference;
    }

    //-------------------------------------------------------------------
    /// Computes the overall energy cost for this objective
    public override double GetTotalEnergyCost()
    {
      double volumeDifference;

      if (!m_isEnergyCost) return double.NaN;
      volumeDifference = this.m_volumes[this.Times.Count - 1] - this.m_volumes[0];
      return this.m_averageObjectiveValuePerUnitVolume * volumeDifference;
    }

    /// <summary>
    /// Read and set from outside this class, so the value can be changed after construction and
    /// before the totals are taken.
    /// </summary>
    public double AverageObjectiveValuePerUnitVolume
    {
      get { return m_averageObjectiveValuePerUnitVolume; }
      set { m_averageObjectiveValuePerUnitVolume = value; }
    }


    //***************************
    // properties
    //***************************
    private List<double> Volumes
    {
      get { return this.m_volumes; }
    }

    //-------------------------------------------------------------------
    /// Gets the list of values representing the HGL for this tank at each
    /// hydraulic step
    private List<double> HGLs
    {
      get { return this.m_hgls; }
    }

    //-------------------------------------------------------------------
    /// Gets a value indicating whether this tank has an energy cost or
    /// an energy use.
    private bool IsEnergyCost
    {
      get { return this.m_isEnergyCost; }
    }
  }
}
