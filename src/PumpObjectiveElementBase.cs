/*
 * Holds the per-step pump records shared by the single-pump and battery elements and turns them
 * into an objective value. Subclasses add one entry per hydraulic step to Energies, RelativeSpeeds
 * and Flows alongside the inherited Times list. Every total here indexes those lists by the same
 * step number, so they must stay the same length. Energy use and cost are left-rectangle sums over
 * the steps. Each step's recorded energy is divided by a pump efficiency from the efficiency curve
 * calculator and a motor efficiency from the motor curve, and either falls back to 1 when absent.
 * Whether the objective is energy use or cost depends only on whether a price pattern was given.
 */
using System;
using System.Collections.Generic;
using System.IO;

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
  public abstract class PumpObjectiveElementBase : LinkEnergyObjectiveElementBase
  {
    //***************************
    // private member data
    //***************************
    private IEfficiencyCurveCalculator m_efficiencyCurveCalculator = null;
    private int m_pumpDefinitionID = -1;
    private double m_maximumFlow = 0;
    private MotorEfficiencyCurve m_motorEfficiencyCurve = null;
    private EnergyPricePattern m_pricePattern = null;
    /// <summary>
    /// Per-step lists filled by subclasses and read by index in the totals below; entry t belongs
    /// to Times[t].
    /// </summary>
    private List<double> m_energies;
    private List<double> m_relativeSpeeds;
    private List<double> m_flows;
    
    //***************************
    // constructors
    //***************************
    public PumpObjectiveElementBase(int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow, MotorEfficiencyCurve motorEfficiencyCurve, EnergyPricePattern pricingPattern, IPressureEngineLinks pressureEngineLinks)
      :
      base(elementID, elementLabel, pressureEngineLinks)
    {
      this.m_efficiencyCurveCalculator = efficiencyCurveCalculator;
      this.m_pumpDefinitionID = pumpDefinitionID;
      this.m_maximumFlow = maximumFlow;
      this.m_motorEfficiencyCurve = motorEfficiencyCurve;
      this.m_pricePattern = pricingPattern;
      this.m_energies = new List<double>();
      this.m_relativeSpeeds = new List<double>();
      this.m_flows = new List<double>();
    }

    public PumpObjectiveElementBase(int elementID, string elementLabel, IEfficiencyCurveCalculator efficiencyCurveCalculator, int pumpDefinitionID, double maximumFlow, MotorEfficiencyCurve motorEfficiencyCurve, IPressureEngineLinks pressureEngineLinks)
      :
      base(elementID, elementLabel, pressureEngineLinks)
    {
      this.m_efficiencyCurveCalculator = efficiencyCurveCalculator;
      this.m_pumpDefinitionID = pumpDefinitionID;
      this.m_maximumFlow = maximumFlow;
      this.m_motorEfficiencyCurve = motorEfficiencyCurve;
      // Without a price pattern, GetObjectiveValue falls back to energy use and GetTotalEnergyCost
      // returns NaN.
      this.m_pricePattern = null;
      this.m_energies = new List<double>();
      this.m_relativeSpeeds = new List<double>();
      this.m_flows = new List<double>();
    }

    //***************************
    // methods
    //***************************
    //-------------------------------------------------------------------
    public override double GetObjectiveValue()
    {
      // if no energy cost pattern has been specified then the value is
      // simply the energy use
      if (this.m_pricePattern == null) return this.GetTotalEnergyUse();

      return this.GetTotalEnergyCost();
    }

    //-------------------------------------------------------------------
    /// Clears all the data stored in objective element.
    public override void ClearObjectiveValueRecord()
    {
      this.Energies.Clear();
      this.RelativeSpeeds.Clear();
      this.Flows.Clear();
      base.ClearObjectiveValueRecord();
    }

    //-------------------------------------------------------------------
    /// Saves the objective element
    public override void Save(BinaryWriter binaryWriter, Type type)
    {
      // Writes only when the runtime type equals type exactly, so a caller can pass one concrete
      // type and skip elements of every other type, subclasses included. Any reader must follow
      // the field order: ID, energy use, cost, a zero double, label. Cost is written as NaN when
      // there is no price pattern.
      if (this.GetType() == type)
      {
        binaryWriter.Write(this.ElementID);
        binaryWriter.Write(this.GetTotalEnergyUse());
        binaryWriter.Write(this.GetTotalEnergyCost());
        binaryWriter.Write((double)0);
        binaryWriter.Write(ElementLabel);
      }
    }

    //-------------------------------------------------------------------
    /// Computes total energy use in kwh
    public override double GetTotalEnergyUse()
    {
      double[] pumpEfficiencies = this.GetPumpEfficiencies();
      double[] motorEfficiencies = this.GetMotorEfficiencies();
      double totalEnergy = 0;
      // Step t runs from Times[t] to Times[t + 1] and uses the values recorded at Times[t]. The
      // last sample only closes the final interval, and fewer than two samples give 0. Steps with
      // flow of 0.01 or below add nothing. Example: energy 30 over a 900 second step, with pump
      // efficiency 0.75 and motor efficiency 1, adds 30 * 900 / 0.75 = 36000 before the final
      // division.
      for (int t = 0; t < this.Times.Count - 1; t++)
      {
        double tStep = this.Times[t + 1] - this.Times[t];
        if (this.m_flows[t] > .01) totalEnergy = this.m_energies[t] * tStep * (1 / pumpEfficiencies[t]) * (1 / motorEfficiencies[t]) + totalEnergy;
      }
      // seconds / hr
      return totalEnergy / SchedulerConstants.SecondsPerHour;
    }

    //-------------------------------------------------------------------
    /// Computes energy cost in dollars
    public override double GetTotalEnergyCost()
    {
      // NaN rather than 0 marks that no price exists, and Save writes it as is.
      if (this.m_pricePattern == null) return double.NaN;
      double[] pumpEfficiencies = this.GetPumpEfficiencies();
      double[] motorEfficiencies = this.GetMotorEfficiencies();
      double totalCost = 0;
      for (int t = 0; t < this.Times.Count - 1; t++)
      {
        if (this.m_flows[t] > .01)
        {
          int tStep = this.Times[t + 1] - this.Times[t];
          // The price is averaged over the step's own interval, so a price change within a step is
          // blended in rather than read at the step's start.
          double cost = this.m_pricePattern.GetAverageEnergyPriceBetweenTimes(this.Times[t], this.Times[t + 1]);
          totalCost = cost * (this.m_energies[t] * tStep * (1 / pumpEfficiencies[t]) * (1 / motorEfficiencies[t])) + totalCost;
        }
      }
      // seconds / hr
      return totalCost / SchedulerConstants.SecondsPerHour;
    }

    //-------------------------------------------------------------------
    /// Computes the volume pumped during the period
    public virtual double GetTotalVolumePumped()
    {
      double volumePumped = 0;

      // Same left-rectangle sum as the energy totals, but over every step whatever its flow, with
      // each flow scaled by Module1.dx. The battery subclass overrides this with its summed flows.
      for (int i = 0; i < this.Times.Count - 1; i++) 
      {
        int tStep = this.Times[i + 1] - this.Times[i];
        volumePumped = this.m_flows[i] * Module1.dx * tStep + volumePumped;
      }
      return volumePumped;
    }

    //***************************
    // properties
    //***************************
    protected List<double> Energies
    {
      get { return this.m_energies; }
    }

    //-------------------------------------------------------------------
    /// Gets the list of relative speeds for the pump at every hydraulic step
    protected List<double> RelativeSpeeds
    {
      get { return this.m_relativeSpeeds; }
    }

    //-------------------------------------------------------------------
    /// Gets list of the flows for the pump at every hydraulic step
    protected List<double> Flows 
    {
      get { return this.m_flows; }
    }

    //-------------------------------------------------------------------
    protected EnergyPricePattern PricePattern
    {
      get { return this.m_pricePattern; }
    }

    //-------------------------------------------------------------------
    private double[] GetMotorEfficiencies()
    {
      int i;
      double[] relativeSpeeds;
      double[] motorEfficiencies;
      
      // Each recorded relative speed maps to one efficiency, so the array lines up with the step
      // lists; a stopped pump is looked up at speed 0.
      if (this.m_motorEfficiencyCurve != null) 
      {
        relativeSpeeds = this.m_relativeSpeeds.ToArray();
        double[] efficiencies = new double[this.m_relativeSpeeds.Count];
        for (i = 0; i < this.m_relativeSpeeds.Count; i++) 
        {
          efficiencies[i] = this.m_motorEfficiencyCurve.GetEfficiencyForSpeed(relativeSpeeds[i]);
        }
        return efficiencies;
      }
      
      // no motor efficiency curve provided, so return efficiencies of 1 for each timestep            
      motorEfficiencies = new double[this.m_relativeSpeeds.Count];
      for (i = 0; i < this.m_relativeSpeeds.Count; i++) 
          motorEfficiencies[i] = 1;
      
      return motorEfficiencies;      
    }

    //-------------------------------------------------------------------
    private double[] GetPumpEfficiencies()
    {
      int i;
      double[] relativeSpeeds;
      double[] flows;
      double[] pumpEfficiencies;
      
      // See if we have a calculator:
      if (this.EfficiencyCurveCalculator != null) 
      {
        relativeSpeeds = this.m_relativeSpeeds.ToArray();
        flows = this.m_flows.ToArray();

        for (i = 0; i < this.m_flows.Count; i++) 
          flows[i] = flows[i] * Module1.dx;

        this.EfficiencyCurveCalculator.ComputePumpCurveEfficiency(this.PumpDefinitionID, relativeSpeeds, flows, 0, this.MaximumFlow);
        // A failed computation throws instead of returning, so GetObjectiveValue, Save and both
        // energy totals throw as well.
        if (!this.EfficiencyCurveCalculator.PumpCurveEfficiencyComputed) 
          throw new Exception("EfficiencyCurveCalculator failed in PumpObjectiveElementBase::GetPumpEfficiencies()");

        pumpEfficiencies = this.EfficiencyCurveCalculator.GetPumpCurveEfficiencyField().GetEfficiency();

        // correct any zero efficiency cases
        for (i = 0; i < pumpEfficiencies.Length; i++) 
        {          
          // Efficiencies below 0.001 are raised to it because the totals divide by them, so a
          // step's energy is multiplied by at most 1000 instead of being divided by zero.
          if (pumpEfficiencies[i] < 0.001) 
            pumpEfficiencies[i] = 0.001;
        }
        return pumpEfficiencies;
      }
      
      // no efficiency calculator provided, so return efficiencies of 1 for each timestep            
      double[] efficiencies = new double[this.m_relativeSpeeds.Count];
      for (i = 0; i < this.m_relativeSpeeds.Count; i++) 
          efficiencies[i] = 1;
      
      return efficiencies;      
    }
    
    //***************************
    // properties
    //***************************
    private IEfficiencyCurveCalculator EfficiencyCurveCalculator
    {
      get { return m_efficiencyCurveCalculator; }
    }

    private int PumpDefinitionID
    {
      get { return this.m_pumpDefinitionID; }
    }

    private double MaximumFlow
    {
      get { return this.m_maximumFlow; }
    }

    private MotorEfficiencyCurve MotorCurve
    {
      get { return m_motorEfficiencyCurve; }
    }
    
  }
}
