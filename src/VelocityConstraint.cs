/*
 * Maximum link velocity constraint. At each hydraulic time step it reads the link's velocity from
 * the pressure engine, looking the link up by the element ID formatted in invariant culture. It
 * then appends the time, the excess over the maximum (or 0) and the velocity. Save writes the
 * limit, penalty, label and full history only for its exact runtime type.
 */
using Syrofen.Support;
using Syrofen.Calculations.Pressure.NumericalEngine;
using System.IO;
using System.Globalization;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public class VelocityConstraint : LinkConstraintBase
   {
      #region Construction

      public VelocityConstraint( int elementID, string elementLabel, double penaltyFactor, 
                                 IPressureEngineLinks pressureEngineLinks, double maximumVelocity ) 
                                    : base( elementID, elementLabel, penaltyFactor, pressureEngineLinks )
      {
         m_maximumVelocity = maximumVelocity;
      }

      #endregion

      #region Public Methods

      public override void RecordViolationForHydraulicTime( int hydraulicTime )
      {
         int linkIndex = PressureEngineLinks.GetLinkIndex( ElementID.ToString(CultureInfo.InvariantCulture) );
         double velocity = PressureEngineLinks.Velocity( linkIndex );

         Times.Add( hydraulicTime );
         // Only an excess counts, and there is no lower bound; with a maximum of 2.5, a velocity
         // of 3.1 records about 0.6 and a velocity of 1.0 records 0.
         if (velocity > m_maximumVelocity)
         {
            Violations.Add( velocity - m_maximumVelocity );
         }
         else
         {
            Violations.Add( 0.0 );
         }

         ActualValues.Add( velocity );
      }

      public override void Save( BinaryWriter binaryWriter, System.Type type )
      {
         // Requires an exact type match, unlike PumpConstraint.Save, which writes derived types
         // too.
         if (GetType() == type)
         {
            binaryWriter.Write( ElementID );
            binaryWriter.Write( m_maximumVelocity );
            binaryWriter.Write( GetViolationPenalty() );
            binaryWriter.Write( ElementLabel );
            SaveTimesViolationsAndValues( binaryWriter );
         }
      }

      #endregion

      #region Protected Properties

      protected double MaximumVelocity { get { return m_maximumVelocity; } }

      #endregion

      #region Private Fields

      private double m_maximumVelocity;

      #endregion
   }
}
