/*
 * Declares a password string that can be both read and written.
 */
namespace AlvoRia.Services.Password
{
    public interface IPasswordService
    {
        string Password { get; set; }
    }
}
