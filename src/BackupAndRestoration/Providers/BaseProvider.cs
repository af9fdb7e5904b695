/*
 * Runs a restore provider's work and reports the result through events. ProcessRequest logs the
 * request's CorrelationId, calls the subclass's Process and, in its finally block, raises
 * FinishProcessEvent with a result whose RequestSource is copied from the request. An exception
 * from Process is logged and stored as that result's FailedMessage. Subclasses can raise
 * UpdateProcessEvent through OnUpdate for interim results.
 */
using System;

namespace BackupAndRestoration.Providers
{
    using BackupAndRestoration.Helpers.Logging;
    using BackupAndRestoration.Interfaces;

    public abstract class BaseProvider : IRestoreProvider
    {
        /// <summary>
        /// Does the provider's real work; ProcessRequest treats a null return like a failure result
        /// built with false.
        /// </summary>
        protected abstract FinishEventArgs Process();

        /// <summary>
        /// A null request is rejected here, so the CorrelationId logging in ProcessRequest can read
        /// it.
        /// </summary>
        public BaseProvider(IBaseRestoreRequest request) {
            if (request == null) {
                throw new ArgumentNullException("IBaseRestoreRequest request");
            }

            Request = request;
        }

        public IBaseRestoreRequest Request { get; set; }

        public void ProcessRequest()
        {
            // Pre-built failure result: if Process throws before returning, this object receives
            // the FailedMessage and is reported.
            FinishEventArgs args = new FinishEventArgs(false);
            try
            {
                Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.DEBUG, "Provider is called, start process for CorrelationId={0}", this.Request.CorrelationId);
                args = Process();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.ERROR, "Provider is failed to process CorrelationId={0}, Exception={1}", this.Request.CorrelationId, ex.ToString());
                args.FailedMessage = ex.ToString();
            }
            finally
            {
                // Covers an override that returns null, so OnFinished always gets an object.
                if (args == null) args = new FinishEventArgs(false);
                if(this.Request != null)
                    args.RequestSource = this.Request.RequestSource;

                this.OnFinished(args);
            }
        }

        public event FinishProcessDelegate FinishProcessEvent;

        public event UpdateProcessDelegate UpdateProcessEvent;

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber does not escape the
        /// finally block of ProcessRequest; OnUpdate does the same for update handlers.
        /// </summary>
        protected virtual void OnFinished(FinishEventArgs args)
        {
            if (FinishProcessEvent != null)
            {
                try
                {
                    FinishProcessEvent(this, args);
                }
                catch (Exception ex)
                {
                    Logger.Instance.ErrorFormat(GetType(), ex.ToString());
                }
            }
        }

        protected virtual void OnUpdate(FinishEventArgs args)
        {
            if (UpdateProcessEvent != null)
            {
                try
                {
                    UpdateProcessEvent(this, args);
                }
                catch (Exception ex)
                {
                    Logger.Instance.ErrorFormat(GetType(), ex.ToString());
                }
            }
        }
    }
}
