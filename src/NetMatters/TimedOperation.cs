/*
 * Runs a delegate on a separate background thread and waits at most a given time for it. Invoke
 * starts the thread and joins with the timeout. On expiry it aborts the thread, sets aborted and
 * returns null; otherwise it rethrows any exception the delegate raised or returns its result.
 */
using System;
using System.Threading;

namespace NetMatters
{
    /// <summary>
    /// 指定時間内にデリゲートを実行する
    /// </summary>
    public class TimedOperation
    {
        public static object Invoke(TimeSpan time, out bool aborted, Delegate method, params object[] parameters)
        {
            if (method == null) throw new ArgumentNullException("method");
            // A zero or negative time is rejected before any thread starts.
            if (time.TotalSeconds <= 0) throw new ArgumentOutOfRangeException("time");

            Operation operation = new Operation();
            operation.Method = method;
            operation.Parameters = parameters;

            Thread thread = new Thread(new ThreadStart(operation.Run));
            thread.IsBackground = true;
            thread.Start();

            // 時間内に終わらなければ中断する
            if (!thread.Join(time))
            {
                aborted = true;
                thread.Abort();
                return null;
            }

            aborted = false;
            // DynamicInvoke wraps the delegate's own exception in a TargetInvocationException, so
            // that wrapper is what is rethrown here, with InnerException holding the original.
            if (operation.Exception != null) throw operation.Exception;
            return operation.Result;
        }

        private class Operation
        {
            public volatile Delegate Method;
            public volatile object[] Parameters;
            public volatile Exception Exception;
            public volatile object Result;

            public void Run()
            {
                try
                {
                    Result = Method.DynamicInvoke(Parameters);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            }
        }
    }
}
