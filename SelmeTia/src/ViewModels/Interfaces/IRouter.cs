using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Util;

namespace SelmeTia.ViewModels.Interfaces
{
    /// <summary>
    /// Standard is an alias of Query.
    /// </summary>
    public enum MapsRequest { Query, Destination, Standard = Query }

    public static class MapsRequestExtensions
    {
        /// <summary>
        /// The parameter of a maps link that takes the place: a search, or the destination of a route
        /// </summary>
        public static string QueryParameter(this MapsRequest request) => request == MapsRequest.Destination ? "daddr" : "q";
    }

    public interface IRouter
    {
        /// <summary>
        /// In the setup flow, a null result means the user closed the path without choosing
        /// anything.
        /// </summary>
        Task<string> OpenPath(PathOptions pathOptions, Dictionary<string, string> queryParameters = null);

        Task<string> OpenUri(string uriString);

        void OpenMaps(string query, MapsRequest request = MapsRequest.Query);

        void OpenSettings();
    }
}
