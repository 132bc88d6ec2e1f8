/*
 * Holds the completion source reporting whether a pull succeeded.
 */
using System.Threading.Tasks;

namespace SelmeTia.State.Database
{
    public abstract class PullingDataState : DatabaseState
    {
        public TaskCompletionSource<bool> PullingCompletedSource;
    }
}
