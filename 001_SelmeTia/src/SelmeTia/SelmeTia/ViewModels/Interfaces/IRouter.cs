using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Util;

namespace SelmeTia.ViewModels.Interfaces
{
    public enum MapsRequest { Query, Destination, Standard = Query }

    public interface IRouter
    {
        Task<string> OpenPath(PathOptions pathOptions, Dictionary<string, string> queryParameters = null);

        Task<string> OpenUri(string uriString);

        void OpenMaps(string query, MapsRequest request = MapsRequest.Query);

        void OpenSettings();
    }
}
