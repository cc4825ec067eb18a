/*
 * Runs a server call on a pool task while the calling thread blocks, raising events around it.
 * Started fires first, then WaitingInvokeResult each WaitingInterval while the call is unfinished.
 * In finally, WaitingInvokeResult and Finished both fire with the Finished state, on success and
 * on failure alike. Raise logs and swallows handler exceptions, so a listener cannot break the
 * call.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// Every server call goes through Call: Started, WaitingInvokeResult about every second while it waits
    /// (on the calling thread), then Finished.
    /// </summary>
    public static class DataStorage
    {
        /// <summary>
        /// Milliseconds between waiting events.
        /// </summary>
        public const int WaitingInterval = 1000;

        public static event EventHandler<ExchangeEventArgs> Started;
        public static event EventHandler<ExchangeEventArgs> Finished;
        public static event EventHandler<ExchangeEventArgs> WaitingInvokeResult;

        public static T Call<T>(string messageName, Func<T> call)
        {
            var watch = Stopwatch.StartNew();
            Raise(Started, messageName, ExchangeMessageState.Starting, 0);
            try
            {
                var task = Task.Run(call);
                // Wait returns false on timeout. For example, a call taking 2.5 s raises
                // ProcessingInServer at about 1000 and 2000 ms, then returns.
                while (!task.Wait(WaitingInterval))
                    Raise(WaitingInvokeResult, messageName, ExchangeMessageState.ProcessingInServer, watch.ElapsedMilliseconds);
                return task.Result;
            }
            catch (AggregateException ex) when (ex.InnerException != null)
            {
                Log.Write(messageName + ": " + ex.InnerException.Message, Log.LogType.Error);
                // Rethrows the call's own exception with its original stack instead of the
                // AggregateException wrapper. The throw after it is never reached at run time and
                // only ends the block.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            finally
            {
                // Runs whether the call succeeded or threw, so listeners always get a final state.
                Raise(WaitingInvokeResult, messageName, ExchangeMessageState.Finished, watch.ElapsedMilliseconds);
                Raise(Finished, messageName, ExchangeMessageState.Finished, watch.ElapsedMilliseconds);
            }
        }

        private static void Raise(EventHandler<ExchangeEventArgs> handler, string message, ExchangeMessageState state, long timeSpent)
        {
            try
            {
                handler?.Invoke(null, new ExchangeEventArgs(message, state, timeSpent));
            }
            catch (Exception ex)
            {
                Log.Write("DataStorage " + message, ex);
            }
        }
    }
}
