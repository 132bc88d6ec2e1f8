/*
 * Queries the med API for healthcare providers by name, city or AGB code and removes any provider
 * whose AGB code matches a practitioner already in the user's personal info. Starting a search
 * cancels the previous one's token, so an older call that finishes later throws
 * OperationCanceledException instead of returning stale results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Services
{
    internal class IDHolder
    {
        public string id { get; set; }
    }

    public class HealthCareProvidersService
    {
        private readonly IMedApi _medApi = Api.MedApi.Instance();
        private CancellationTokenSource _searchTaskToken;

        private readonly List<PersonalInfoPractitioner> _existingPractitioners =
            Models.UserDB.PersonalInfo.PersonalInfo.Instance.Practitioners;

        public async Task<List<HealthcareProvider>> Search(string name, string city, string agb)
        {
            _searchTaskToken?.Cancel();
            _searchTaskToken?.Dispose();
            _searchTaskToken = null;

            // Searches only when at least one field has two or more characters; name "a", city "",
            // agb "1" returns an empty list without calling the API.
            if (name.Length < 2 && city.Length < 2 && agb.Length < 2)
            {
                return new List<HealthcareProvider>();
            }
            else
            {
                _searchTaskToken = new CancellationTokenSource();
                CancellationToken token = _searchTaskToken.Token;

                List<HealthcareProvider> results = await GetFilteredHealthcareProviders(name, city, agb,
                    _existingPractitioners.Select(p => p.AgbCode).Distinct());
                token.ThrowIfCancellationRequested();

                _searchTaskToken?.Dispose();
                _searchTaskToken = null;

                return results;
            }
        }

        private async Task<List<HealthcareProvider>> GetFilteredHealthcareProviders(string name, string city,
            string agbcode,
            IEnumerable<string> addedAgbCodes)
        {
            List<HealthcareProvider> json = await _medApi.GetHealthcareProviders(name, city, agbcode);

            // The distinct AGB code query is deferred, so it is re-evaluated for each provider
            // checked.
            json.RemoveAll(p => addedAgbCodes.Contains(p.AgbCode));
            return json;
        }
    }
}
