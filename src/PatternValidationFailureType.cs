/*
 * NoError is declared last, so the enum's default value is NotEnoughPoints rather than NoError.
 */
namespace Syrofen.Water.Darwin.Scheduler.Engine
{
   public enum PatternValidationFailureType
   {
      NotEnoughPoints,
      DuplicateTimes,
      FirstTimeIsZero,
      LastMultiplierMustMatchStartMultiplier,
      PatternPointsOutOfOrder,
      NoError
   }
}
