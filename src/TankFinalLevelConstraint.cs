/*
 * Minimum final tank level constraint. Each hydraulic time step appends the time, the level's
 * shortfall below the minimum (negative, or 0) and the level, and the step at time zero also
 * stores the initial level. Only the last entry matters: the penalty is its absolute shortfall
 * times the penalty factor, and Save writes it together with the initial and final levels.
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
   public class TankFinalLevelConstraint : NodeConstraintBase
   {
      #region Construction

      public TankFinalLevelConstraint( int elementID, string elementLabel, double penaltyFactor, 
                             IPressureEngineNodes pressureEngineNodes, double minimumFinalLevel ) :
                             base( elementID, elementLabel, penaltyFactor, pressureEngineNodes )
      {
         m_minimumFinalLevel = minimumFinalLevel;
         m_initialLevel      = 0.0;
      }

      #endregion

      #region Public Methods

      public override void RecordViolationForHydraulicTime( int hydraulicTime )
      {
         int nodeIndex  = PressureEngineNodes.GetNodeIndex( ElementID.ToString(CultureInfo.InvariantCulture) );
         double level   = PressureEngineNodes.TankLevel( nodeIndex );

         Times.Add( hydraulicTime );
         if (hydraulicTime == 0)
         {
            // Set only when a step at time 0 is recorded; otherwise the initial level stays at the
            // 0.0 it was given at construction.
            m_initialLevel = PressureEngineNodes.TankLevel( nodeIndex );
         }

         // A violation is recorded at every step although only the last one is used; a minimum of
         // 5 with a final level of 4.2 records about -0.8.
         if (level < m_minimumFinalLevel)
         {
            Violations.Add( level - m_minimumFinalLevel );
         }
         else
         {
            Violations.Add( 0.0 );
         }

         ActualValues.Add( level );
      }

      public override void Save( BinaryWriter binaryWriter, System.Type type )
      {
         if (GetType() == type)
         {
            binaryWriter.Write( ElementID );
            binaryWriter.Write( m_initialLevel );
            binaryWriter.Write( m_minimumFinalLevel );
            // Indexing Count - 1 requires at least one recorded step.
            binaryWriter.Write( ActualValues[ ActualValues.Count - 1 ] );
            binaryWriter.Write( Violations[ Violations.Count - 1 ] );
            binaryWriter.Write( GetViolationPenalty() );
            binaryWriter.Write( ElementLabel );
         }
      }

      public override double GetViolationPenalty()
      {
         if (Violations.Count == 0)
         {
            return 0.0;
         }            
         else
         {
            // A last violation of -0.8 with a penalty factor of 10 gives 8.0; a met target gives
            // 0.0, as does an empty record.
            return ( System.Math.Abs( Violations[ Violations.Count - 1 ] ) * PenaltyFactor );
         }
      }

      #endregion

      #region Public Properties

      public double MinimumFinalLevel { get { return m_minimumFinalLevel; } }
      public double InitialLevel { get { return m_initialLevel; } }

      #endregion

      #region Private Fields

      private double m_minimumFinalLevel;
      private double m_initialLevel;

      #endregion
   }
}
