/*
 * Declares one synchronous lookup that returns a NameInfo and takes no arguments, so callers get
 * name details without awaiting.
 */
using System.Net.Http;
using SelmeTia.Api;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Services.Account
{
    public interface IPersonInformationService
    {
        NameInfo GetNameInfo();
    }
}
