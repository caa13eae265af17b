/*
 * Declares user handling: initialize, clear, cloud login with or without credentials, local login
 * that returns a bool, and fetching a registration page token. The current user and the
 * registration URL are properties.
 */
using AlvoRia.Models.Settings;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.User
{
    public interface IUserService
    {
        void Initialize();
        void ClearUser();
        Task CloudLoginAsync(string email, string password, CancellationToken token);
        Task CloudLoginAsync(CancellationToken token);
        Task<bool> LocalLogin();
        Task<string> GetRegistrationPageToken();
        /// <summary>
        /// The type is fully qualified because inside this namespace the plain name User refers to
        /// the namespace segment.
        /// </summary>
        Models.Settings.User User { get; }
        string RegistrationPageUrl { get; }
    }
}
