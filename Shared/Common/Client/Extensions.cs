using CitizenFX.Core;

namespace Solvario.Fivem.Common.Client
{
    public static class Extensions
    {
        public static float DistanceTo(Vector3 from, Vector3 to)
        {
            return from.DistanceTo(to);
        }

        /// <summary>
        /// True while the ped is in no state to act: dead, cuffed or ragdolling.
        /// </summary>
        public static bool CannotDoAction(this Ped ped)
        {
            return ped.IsDead || ped.IsCuffed || ped.IsRagdoll;
        }
    }
}
