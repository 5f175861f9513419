/*
 * Kinds of entity: Unknown is 0, then Ped 1, Vehicle 2, Prop 3.
 */
namespace Solvario.Fivem.Common.Server.Models
{
    public enum EntityType
    {
        Unknown = 0,
        Ped,
        Vehicle,
        Prop,
    }
}
