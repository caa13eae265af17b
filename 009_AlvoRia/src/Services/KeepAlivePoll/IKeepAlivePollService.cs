/*
 * Declares a keep-alive poller that can be started, stopped and disposed.
 */
using System;

namespace AlvoRia.Services.KeepAlivePoll
{
    public interface IKeepAlivePollService : IDisposable
    {
        void Start();
        void Stop();
    }
}
