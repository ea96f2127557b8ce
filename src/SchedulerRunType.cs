/*
 * Run objective, energy use or energy cost; the cost value is written as an int into solution
 * headers.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public enum SchedulerRunType
   {
      MinimizeEnergyUse            = 0,
      MinimizeEnergyCost           = 1,
   }
}
