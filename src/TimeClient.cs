/*
 * Requests UTC time from the time service on a thread-pool task, passing this client itself, and
 * returns the ProcessResult as a Windows Runtime async operation.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using ElviRix.Service;

namespace ElviRix
{
	[Version(589826u)]
	[Activatable(589826u)]
	internal sealed class TimeClient : IAsyncObject, ITimeSynchronizationClass
	{
		public DateTime UTCTime { get; set; }

		public IAsyncOperation<ProcessResult> GetUTCTimeAsync()
		{
			return Task.Run(async () => 
			{
				return await XLiveServiceManager.TimeService.GetUtcTimeAsync(this);	
			}).AsAsyncOperation();
		}
	}
}
