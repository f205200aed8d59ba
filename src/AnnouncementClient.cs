/*
 * Holds announcement items for one game session as an activatable Windows Runtime class. The
 * constructor validates the session, and GetListAsync runs the announcement service call on a
 * thread-pool task, wrapped as an IAsyncOperation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Net.Http;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using ElviRix.Service;

namespace ElviRix
{
	[Version(589826u)]
	[Activatable(typeof(IAnnouncementFactory), 589826u)]
	internal sealed partial class AnnouncementClient : IAsyncObject, IAnnouncementClass
	{
		private IList<AnnouncementItem> m_List;
		public OpenXGame Session { get; set; }
		public AnnouncementClient([In] OpenXGame session)
		{
			this.m_List = new List<AnnouncementItem>();
			// A null session, a null ID or an ID of only whitespace such as "  " throws before
			// Session is assigned.
			if (session == null || session.ID == null || session.ID.Trim() == "")
			{
				throw new NullReferenceException();
			}
			Session = session;
		}

		public IList<AnnouncementItem> List
		{
			get
			{
				return m_List;
			}
		}

		public IAsyncOperation<ProcessResult> GetListAsync()
		{
			return Task.Run(async () =>
			{
				return await XLiveServiceManager.AnnouncementService.GetListAsnyc(this);
			}).AsAsyncOperation();
		}
	}
}
