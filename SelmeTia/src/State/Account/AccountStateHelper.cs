/*
 * Holds the last user GUID as a read-write string property.
 */
using Newtonsoft.Json;
using SelmeTia.Services.Account;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.State.Account
{
    public interface IAccountStateHelper
    {
        string LastUserGuid { get; set; }
    }
}
