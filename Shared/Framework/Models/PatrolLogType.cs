/*
 * Two environment values: Production is 0 and Development is 1.
 */
using Solvario.Fivem.Framework.Models;

namespace Solvario.Fivem.Framework.Models
{
    public enum PatrolLogType
    {
        Production      = 0,
        Development     = 1,
    }
}
