/*
 * Keeps the last password set, in memory, registered for IPasswordService with hierarchical
 * lifetime.
 */
namespace AlvoRia.Services.Password
{
    [DependencyRegistration(typeof(IPasswordService), DependencyRegistrationMethod.HierarchicalLifetimeManager)]
    public class PasswordService : IPasswordService
    {
        public string Password { get; set; }
    }
}
