/*
 * Pump-start constraint. At each hydraulic time step it reads the pump link's setting and status
 * from the pressure engine and counts a start whenever the pump goes from not running to running
 * after time zero. It then appends the time, the excess of starts over the maximum (or 0) and the
 * running start count. Save writes a fixed summary record, and ClearViolationRecord zeroes the
 * start count between runs.
 */
using Syrofen.Support;
using Syrofen.Calculations.Pressure.NumericalEngine;
using System;
using Syrofen.Calculations.Pressure;
using System.IO;
using Syrofen.Support.Support;
using System.Globalization;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public class PumpConstraint : LinkConstraintBase
   {
      #region Construction

      public PumpConstraint( int elementID, string elementLabel, double penaltyFactor, 
                             IPressureEngineLinks pressureEngineLinks, int maximumPumpStarts) 
                                : base( elementID, elementLabel, penaltyFactor, pressureEngineLinks )
      {
         m_maximumPumpStarts = maximumPumpStarts;
         m_currentPumpStarts = 0;
      }

      #endregion

      #region Public Methods

      public override void RecordViolationForHydraulicTime( int hydraulicTime )
      {
         int linkIndex = PressureEngineLinks.GetLinkIndex( ElementID.ToString(CultureInfo.InvariantCulture) );
         PressureEngineLinkStatus status = (PressureEngineLinkStatus)Convert.ToInt32( PressureEngineLinks.Status( linkIndex ) );

         // Running means a positive setting together with an open status; a setting of 0 or any
         // other status counts as off.
         if ((PressureEngineLinks.Setting( linkIndex ) > 0) && (status == PressureEngineLinkStatus.eOpen))
         {
            if (hydraulicTime > 0 && m_wasRunningLastCheck == false)
            {
               m_currentPumpStarts++;
            }

            m_wasRunningLastCheck = true;
         }
         else
         {
            m_wasRunningLastCheck = false;
         }

         Times.Add( hydraulicTime );

         // The count never drops during a run, so once it passes the maximum every later entry
         // carries the excess; a maximum of 4 with 6 starts records 2.0.
         double actualValue = m_currentPumpStarts;
         double maximumValue = m_maximumPumpStarts;
         if (actualValue > maximumValue)
         {
            Violations.Add( actualValue - maximumValue );
         }
         else
         {
            Violations.Add( 0.0 );
         }
         ActualValues.Add( actualValue );
      }

      /// <summary>
      /// Writes when the pump constraint type is requested, so a derived battery constraint is
      /// written with the pump constraints, as the results header counts them together. The last
      /// violation is truncated to an integer.
      /// </summary>
      public override void Save( BinaryWriter binaryWriter, System.Type type )
      {
         if (typeof(PumpConstraint) == type)
         {
            binaryWriter.Write( ElementID );
            binaryWriter.Write( m_maximumPumpStarts );
            binaryWriter.Write( m_currentPumpStarts );
            // Convert.ToInt32 rounds a double to the nearest integer, with halves going to even;
            // indexing Count - 1 requires at least one recorded time step.
            binaryWriter.Write( Convert.ToInt32( Violations[Violations.Count - 1] ) );
            binaryWriter.Write( GetViolationPenalty() );
            binaryWriter.Write( ElementLabel );
         }
      }

      public override void ClearViolationRecord()
      {
         // The start count is zeroed before the base clear, so a new evaluation counts starts from
         // zero.
         m_currentPumpStarts   = 0;
         base.ClearViolationRecord();
      }

      #endregion

      #region Public Properties

      public int MaximumPumpStarts { get { return m_maximumPumpStarts; } }

      #endregion

      #region Protected Properties

      /// <summary>
      /// PumpBatteryConstraint reads this and also writes the protected m_currentPumpStarts field
      /// directly.
      /// </summary>
      protected int CurrentPumpStarts { get { return m_currentPumpStarts; } }

      #endregion

      #region Private Properties

      private bool WasRunningLastCheck { get { return m_wasRunningLastCheck; } }

      #endregion

      #region Private Fields

      private int m_maximumPumpStarts;
      protected int m_currentPumpStarts;
      private bool m_wasRunningLastCheck;

      #endregion
   }
}
