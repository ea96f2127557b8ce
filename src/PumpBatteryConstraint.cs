/*
 * Extends the pump-start constraint to a pump battery whose lag pumps are tracked as separate
 * pressure engine links. On each hydraulic time step the base pump check runs first and appends a
 * new time, violation and actual-value entry. This class then counts starts for each lag pump and
 * raises that last entry to the worst lag pump's excess and start count. Per-lag-pump running
 * flags and start counts are kept in dictionaries keyed by lag pump index 0 to numberOfLagPumps -
 * 1, and ClearViolationRecord resets them before the base clears its own record.
 */
using Syrofen.Support;
using Syrofen.Calculations.Pressure.NumericalEngine;
using System;
using Syrofen.Calculations.Pressure;
using System.Collections.Generic;
using Syrofen.Support.Support;
using System.Globalization;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public class PumpBatteryConstraint : PumpConstraint
   {
      #region Construction

      public PumpBatteryConstraint( int elementID, string elementLabel, double penaltyFactor, 
                             IPressureEngineLinks pressureEngineLinks, int maximumPumpStarts, int numberOfLagPumps ) 
                                : base( elementID, elementLabel, penaltyFactor, pressureEngineLinks, maximumPumpStarts )
      {
         m_numberOfLagPumps = numberOfLagPumps;

         // Both dictionaries are filled for every lag pump index, so the indexer reads in
         // RecordViolationForHydraulicTime always find a key; a negative numberOfLagPumps makes
         // the capacity argument throw.
         m_lagPumpCurrentPumpStarts  = new Dictionary<int,int>( numberOfLagPumps );
         m_wasLagPumpRunningLastCheck = new Dictionary<int, bool>( numberOfLagPumps );

         for (int pumpIndex = 0; pumpIndex < numberOfLagPumps; pumpIndex++)
         {
            m_wasLagPumpRunningLastCheck[pumpIndex] = false;
            m_lagPumpCurrentPumpStarts[pumpIndex]   = 0;
         }
      }

      #endregion

      #region Public Methods

      public override void RecordViolationForHydraulicTime( int hydraulicTime )
      {
         base.RecordViolationForHydraulicTime( hydraulicTime );

         for (int lagPumpIndex = 0; lagPumpIndex < m_numberOfLagPumps; lagPumpIndex++)
         {
            // The lag pump's link is found by the label (ElementID + 6000000) * 50 + lagPumpIndex,
            // formatted in invariant culture; for ElementID 7 and index 2 that gives 300000352.
            int linkIndex = PressureEngineLinks.GetLinkIndex( ( (ElementID + 6000000) *
               50 + lagPumpIndex ).ToString(CultureInfo.InvariantCulture));
            PressureEngineLinkStatus status = (PressureEngineLinkStatus)Convert.ToInt32( PressureEngineLinks.Status( linkIndex ) );

            if ((PressureEngineLinks.Setting( linkIndex ) > 0) && (status == PressureEngineLinkStatus.eOpen))
            {
               // A start is counted only on an off-to-on change after time zero, so a lag pump
               // already running at time 0 adds no start.
               if (hydraulicTime > 0 && m_wasLagPumpRunningLastCheck[lagPumpIndex] == false)
               {
                  m_lagPumpCurrentPumpStarts[lagPumpIndex] = ( m_lagPumpCurrentPumpStarts[lagPumpIndex] + 1 );
               }

               m_wasLagPumpRunningLastCheck[lagPumpIndex] = true;
            }
            else
            {
               m_wasLagPumpRunningLastCheck[lagPumpIndex] = false;
            }

            // The last violation only ever grows here, so it ends as the largest excess of the
            // lead pump and any lag pump; with a maximum of 3 and a lag pump at 5 starts it is at
            // least 2.
            double actualValue = m_lagPumpCurrentPumpStarts[lagPumpIndex];
            if (actualValue > MaximumPumpStarts )
            {
               double excessStarts = actualValue - MaximumPumpStarts;
               if (excessStarts > this.Violations[this.Violations.Count - 1])
               {
                  this.Violations[this.Violations.Count - 1] = excessStarts;
               }
            }
            if (actualValue > ActualValues[ActualValues.Count - 1])
            {
               ActualValues[ActualValues.Count - 1] = actualValue;
            }
            // Raises the shared m_currentPumpStarts, which PumpConstraint.Save writes, to this lag
            // pump's count when that count is larger.
            if (m_lagPumpCurrentPumpStarts[lagPumpIndex] > CurrentPumpStarts)
            {
               m_currentPumpStarts = m_lagPumpCurrentPumpStarts[ lagPumpIndex ];
            }
         }
      }

      public override void ClearViolationRecord()
      {
         for (int lagPumpIndex = 0; lagPumpIndex < m_lagPumpCurrentPumpStarts.Count; lagPumpIndex++)
         {
            m_wasLagPumpRunningLastCheck[lagPumpIndex] = false;
            m_lagPumpCurrentPumpStarts[lagPumpIndex]   = 0;
         }
         base.ClearViolationRecord();
      }

      #endregion

      #region Private Properties

      private int NumberOfLagPumps { get { return m_numberOfLagPumps; } }
      private Dictionary<int,int> LagPumpCurrentPumpStarts { get { return m_lagPumpCurrentPumpStarts; } }
      private Dictionary<int, bool> WasLagPumpRunningLastCheck { get { return m_wasLagPumpRunningLastCheck; } }

      #endregion

      #region Private Fields

      private int m_numberOfLagPumps;
      private Dictionary<int,int> m_lagPumpCurrentPumpStarts;
      private Dictionary<int, bool> m_wasLagPumpRunningLastCheck;

      #endregion
   }
}
