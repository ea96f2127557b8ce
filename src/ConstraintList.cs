/*
 * Holds constraints, with GenericList's indexing, counting and enumeration unchanged.
 */
using System.Reflection;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    [DefaultMember("Item")]
    public class ConstraintList : GenericList<ConstraintBase>
    {
    }
}
