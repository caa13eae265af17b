using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.eConnect.MobileClientApi;

namespace AlvoRia.Services.Companies
{
    public interface ICompaniesService
    {
        ICollection<Company> Companies { get; }

        Task FetchCompanies(CancellationToken externalCancellationToken);
    }
}
