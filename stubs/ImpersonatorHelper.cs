// Stands in for EPNetUtils.Helper.ImpersonatorHelper (the maker's EPNetUtils.dll),
// which impersonates the user of a logged-on Windows session. This host has no logged-on sessions to
// impersonate: the helper runs as the process user, so IsImpersonated is true and Dispose reverts nothing.
using System;

namespace EPNetUtils.Helper
{
    public class ImpersonatorHelper : IDisposable
    {
        public ImpersonatorHelper()
        {
        }

        public bool IsImpersonated { get; } = true;

        public static ImpersonatorHelper Impersonate()
        {
            return new ImpersonatorHelper();
        }

        public static ImpersonatorHelper Impersonate(uint sessionId)
        {
            return new ImpersonatorHelper();
        }

        public void Dispose()
        {
        }
    }
}
