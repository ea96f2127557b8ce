/*
 * Commands a user interface sends to start, stop, resume or manually evaluate an optimization,
 * plus whether it can resume.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public interface ISchedulerUIInteraction
   {
      void StartOptimization();
      void StopOptimization();
      void ResumeOptimization();
      bool CanResume { get; }
      void ManualEvaluation();
   }
}
