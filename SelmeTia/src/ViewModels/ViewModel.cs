/*
 * Base for view models that load their data with Reload and persist it with Save.
 */
using System.Threading.Tasks;

namespace SelmeTia.ViewModels
{
    public abstract class ViewModel
    {
        public abstract Task Reload();
        public abstract Task Save();
    }
}
