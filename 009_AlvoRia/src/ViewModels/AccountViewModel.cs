using System.Collections.Generic;
using System.Linq;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Services.Companies;
using AlvoRia.Services.User;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// The account tab: the signed-in user, the user's companies and signing out.
    /// </summary>
    public class AccountViewModel : ViewModel
    {
        private readonly IUserService userService;
        private readonly ICompaniesService companiesService;
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;

        public List<KeyValueViewModel> Items { get; } = new List<KeyValueViewModel>();

        public string LogoutText => localizer["LOGOUT"];

        public AccountViewModel(IUserService userService, ICompaniesService companiesService, ILocalizer localizer, IMessengerHub messengerHub)
        {
            this.userService = userService;
            this.companiesService = companiesService;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
        }

        /// <summary>
        /// The companies are those fetched at sign-in; after a restart with saved credentials only
        /// the user's own company is known.
        /// </summary>
        protected override void OnPrepare()
        {
            Title = localizer["ACCOUNT"];
            Items.Add(new KeyValueViewModel { Key = localizer["NAME"], Value = userService.User.Name });
            Items.Add(new KeyValueViewModel { Key = localizer["EMAIL"], Value = userService.User.Email });
            var companies = companiesService.Companies?.Select(c => c.Name).ToList();
            if (companies == null || companies.Count == 0)
            {
                companies = new List<string> { userService.User.CompanyName };
            }

            foreach (var company in companies)
            {
                Items.Add(new KeyValueViewModel { Key = localizer["COMPANY_NAME"], Value = company });
            }
        }

        public void Logout()
        {
            userService.ClearUser();
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(LoginViewModel), PushSettings.DisposeSource));
        }
    }
}
