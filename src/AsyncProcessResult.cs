/*
 * ProcessResult is the result object that async operations return. It carries an error code,
 * message, exception, level and tag, and ReturnValue reports success exactly when ErrorCode is 0.
 * SuccessResult hands out one shared success instance. AsyncProcessResult is the public runtime
 * class with an extern constructor and static SuccessResult, reached through
 * IAsyncProcessResultStatic.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(589826u)]
    [Static(typeof(IAsyncProcessResultStatic), 589826u)]
    internal sealed partial class ProcessResult : IAsyncProcessResultClass
    {
        /// <summary>
        /// Built on the first read of SuccessResult and reused after that.
        /// </summary>
        private static ProcessResult m_SuccessResult;

        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public Exception InnerException { get; set; }
        public string Level { get; set; }
        public object Tag { get; set; }

        public bool ReturnValue
        {
            get
            {
                // Any nonzero code means failure, including negative HResult values copied from
                // exceptions.
                return this.ErrorCode == 0;
            }
        }

        public static ProcessResult SuccessResult
        {
            get
            {
                // Every caller gets the same object, so setting ErrorCode or Tag on it changes the
                // success result that all later callers see.
                if (ProcessResult.m_SuccessResult == null)
                {
                    ProcessResult result = new ProcessResult();
                    result.ErrorMessage = "";
                    result.ErrorCode = 0;
                    result.InnerException = null;
                    ProcessResult.m_SuccessResult = result;
                }
                return ProcessResult.m_SuccessResult;
            }
        }
    }

    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(589826u)]
    [Static(typeof(IAsyncProcessResultStatic), 589826u)]
    public sealed class AsyncProcessResult : IAsyncProcessResultClass
    {
        public extern AsyncProcessResult();

        public static extern AsyncProcessResult SuccessResult
        {
            get;
        }
    }
}
