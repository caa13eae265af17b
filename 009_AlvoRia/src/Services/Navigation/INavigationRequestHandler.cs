/*
 * Declares a handler whose Execute carries out one navigation request.
 */
namespace AlvoRia.Services.Navigation
{
    public interface INavigationRequestHandler
    {
        void Execute();
    }
}
