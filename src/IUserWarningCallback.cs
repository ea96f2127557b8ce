/*
 * Warnings raised about an oversized decision count or an uncalculated representative scenario,
 * each answered with a boolean.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public interface IUserWarningCallback
   {
      bool OnProblemLengthExceedsReasonableThreshold( int numberOfDecisions );
      bool OnRepresentativeScenarioNotCalculated();
   }
}
