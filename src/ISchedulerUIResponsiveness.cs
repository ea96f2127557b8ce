/*
 * A single hook through which an implementer lets the user interface process pending events.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public interface ISchedulerUIResponsiveness
   {
      void DoUIEvents();
   }
}
