/*
 * Callbacks that report changes in the best solution's violation and the progress of a manual
 * evaluation.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public interface ISchedulerRunFeedBack
   {
      void OnBestSolutionChanged( double violation );
      void OnManualEvaluationStarted();
      void OnManualSolutionEvaluated( double primaryFitness );
      void OnManualEvaluationStopped();
   }
}
