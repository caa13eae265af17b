/*
 * Declares composing a support email, or one that carries a config body and a product name.
 */
namespace AlvoRia.Services.Email
{
    public interface IEmailService
    {
        void ComposeSupportEmail();
        void ComposeSupportConfigEmail(string body, string productName);
    }
}
