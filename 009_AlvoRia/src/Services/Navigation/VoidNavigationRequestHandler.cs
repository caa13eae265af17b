/*
 * Navigation request handler whose Execute returns without doing anything.
 */
namespace AlvoRia.Services.Navigation
{
    public class VoidNavigationRequestHandler : INavigationRequestHandler
    {

        public void Execute()
        {
        }
    }
}
