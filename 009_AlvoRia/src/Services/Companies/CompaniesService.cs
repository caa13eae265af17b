/*
 * Keeps an in-memory list of the user's companies, which starts empty and is replaced by each
 * successful FetchCompanies call to the eConnect client API.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ValviMex.eConnect.MobileClientApi;

namespace AlvoRia.Services.Companies
{
    /// <summary>
    /// Responsible for providing the user with companies that he has access to.
    /// </summary>
    public class CompaniesService : ICompaniesService
    {
        // Cached list of companies
        private List<Company> companies;

        /// <summary>
        /// Returns the current list object itself, so a reference taken before a fetch keeps
        /// pointing at the old list.
        /// </summary>
        public ICollection<Company> Companies => companies;

        private readonly TimeSpan timeout = TimeSpan.FromSeconds(10);
        private ILogger logger;
        private IEConnectMobileClientApi eConnectApi;

        public CompaniesService(ILogger logger, IEConnectMobileClientApi eConnectApi)
        {
            this.logger = logger;
            this.eConnectApi = eConnectApi;
            companies = new List<Company>();
        }

        #region public method

        /// <summary>
        /// Updates the cached list of companies from the eConnect API.
        /// </summary>
        public async Task FetchCompanies(CancellationToken externalCancellationToken)
        {
            // The call is bounded by a 10-second timeout. The external token is forwarded by
            // cancelling the timeout source, so either one cancels the request through
            // timeoutCts.Token.
            using (var timeoutCts = new CancellationTokenSource(timeout))
            {
                using (var externalCtr = externalCancellationToken.Register(() => timeoutCts.Cancel()))
                {
                    try
                    {
                        // The field is replaced only when the call succeeds; on failure or
                        // cancellation the previously cached list stays, and the exception is
                        // logged and rethrown.
                        companies = await eConnectApi.GetUserCompanies(new GetUserCompaniesRequest(), timeoutCts.Token);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Failed to get user companies");
                        throw ex;
                    }
                }
            }
        }
        #endregion
    }
}
