/*
 * Restore provider whose Process does no work and returns default finish arguments, which report
 * IsSuccess as false.
 */
using BackupAndRestoration.Interfaces;


namespace BackupAndRestoration.Providers
{
    public class SearchProvider : BaseProvider
    {
        public SearchProvider(IBaseRestoreRequest request)
            : base(request)
        {
        }

        protected override FinishEventArgs Process()
        {
            return new FinishEventArgs();
        }
    }
}
