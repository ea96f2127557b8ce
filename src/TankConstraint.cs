/*
 * Tank level bound constraint. At each hydraulic time step it reads the tank level from the
 * pressure engine node and appends the time, a signed violation and the level. Save writes the
 * bounds, penalty and label, then the full per-step history, but only when asked for this exact
 * runtime type.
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
   public class TankConstraint : NodeConstraintBase
   {
      #region Construction

      public TankConstraint( int elementID, string elementLabel, double penaltyFactor, 
                             IPressureEngineNodes pressureEngineNodes, double minimumLevel, double maximumLevel ) :
                             base( elementID, elementLabel, penaltyFactor, pressureEngineNodes )
      {
         m_minimumLevel = minimumLevel;
         m_maximumLevel = maximumLevel;
      }

      #endregion

      #region Public Methods

      public override void RecordViolationForHydraulicTime( int hydraulicTime )
      {
         int nodeIndex  = PressureEngineNodes.GetNodeIndex( ElementID.ToString(CultureInfo.InvariantCulture) );
         double level   = PressureEngineNodes.TankLevel( nodeIndex );

         Times.Add( hydraulicTime );

         // Above the maximum gives a positive excess and below the minimum a negative shortfall;
         // with bounds 2 to 8, a level of 1.5 records -0.5 and a level of 9 records 1.0.
         if (level > m_maximumLevel)
         {
            Violations.Add( level - m_maximumLevel );
         }
         else if (level < m_minimumLevel)
         {
            Violations.Add( level - m_minimumLevel );
         }
         else
         {
            Violations.Add( 0.0 );
         }

         ActualValues.Add( level );
      }

      public override void Save( BinaryWriter binaryWriter, System.Type type )
      {
         // GetType() matches only the exact runtime type, so a call made with a base or derived
         // type writes nothing.
         if (GetType() == type)
         {
            binaryWriter.Write( ElementID );
            binaryWriter.Write( m_minimumLevel );
            binaryWriter.Write( m_maximumLevel );
            binaryWriter.Write( GetViolationPenalty() );
            binaryWriter.Write( ElementLabel );
            SaveTimesViolationsAndValues( binaryWriter );
         }
      }

      #endregion

      #region Public Properties

      public double MinimumLevel { get { return m_minimumLevel; } }
      public double MaximumLevel { get { return m_maximumLevel; } }

      #endregion

      #region Private Fields

      private double m_minimumLevel;
      private double m_maximumLevel;

      #endregion
   }
}
