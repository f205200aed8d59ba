/*
 * Runs paged game-list and category queries against a game service on behalf of one OpenXGame
 * session. The session is given at construction. The shorter GetGameListAsync overloads each fill
 * in one default and forward, in a Task.Run, to the next longer one. The chain ends at the
 * seven-argument form, which validates paging, stores Offset and Size, and hands this instance to
 * the service. GameList exposes the instance's private list, and CanNext compares that list's
 * count with Size. The static GameCategories list is shared by every instance.
 */
using ElviRix.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;


namespace ElviRix
{
    [Version(0x90002u)]
    [Static(typeof(IGameSearchStatic), 0x90002u)]
    [Activatable(typeof(IGameSearchFactory), 0x90002u)]
    internal sealed partial class GameSearch2 : IAsyncObject, IPaging, IGameSearchClass
    {
        /// <summary>
        /// A null session is rejected at once; the starting Offset 0 and Size 30 match the defaults
        /// that the shorter overloads pass down.
        /// </summary>
        public GameSearch2([In] OpenXGame session)
        {
            if (session == null)
            {
                throw new NullReferenceException();
            }
            Session = session;
            Offset = 0;
            Size = 30;
        }
        public IAsyncOperation<ProcessResult> GetGameListAsync()
        {
            // Starts the chain with empty category, sort and tag strings.
            return Task.Run(async () =>
                await GetGameListAsync("", "", "")
                ).AsAsyncOperation();
        }
        /// <summary>
        /// Adds GameScope.All as the scope.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetGameListAsync(string CategoryID, string Sort, string Tag)
        {
            return Task.Run(async () =>
                await GetGameListAsync(GameScope.All, CategoryID, Sort, Tag)
                ).AsAsyncOperation();
        }
        /// <summary>
        /// Adds PublishStatus2.Published as the publish filter.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetGameListAsync(GameScope type, string CategoryID, string Sort, string Tag)
        {
            return Task.Run(async () =>
                await GetGameListAsync(type, CategoryID, Sort, Tag, PublishStatus2.Published)
                ).AsAsyncOperation();
        }
        /// <summary>
        /// Adds offset 0 and page size 30, the same values the constructor sets.
        /// </summary>
        public IAsyncOperation<ProcessResult> GetGameListAsync(GameScope type, string CategoryID, string Sort, string Tag, PublishStatus2 publish)
        {
            return Task.Run(async () =>
               await GetGameListAsync(type, CategoryID, Sort, Tag, publish, 0, 30)
               ).AsAsyncOperation();
        }
        public IAsyncOperation<ProcessResult> GetGameListAsync(GameScope type, string CategoryID, string Sort, string Tag, PublishStatus2 publish, int offset, int pageSize)
        {
            return Task.Run(async () =>
                {

                    // A null Session throws and faults the returned operation, while a non-null
                    // but invalid session returns an error result instead.
                    if (Session == null)
                    {
                        throw new NullReferenceException();
                    }
                    // Only negative values are rejected, so an offset or pageSize of 0 passes.
                    if (offset < 0)
                    {
                        throw new ArgumentException("offset must be greater than 0");
                    }
                    if (pageSize < 0)
                    {
                        throw new ArgumentException("page_Size must be greater than 0");
                    }
                    // Offset and Size are stored only after validation, so a rejected value
                    // leaves the earlier paging and CanNext as they were.
                    Offset = offset;
                    Size = pageSize;
                    if (Session.IsValid)
                    {
                        ProcessResult result = null;

                        try
                        {
                            // The service receives this object itself, not only the query values.
                            result = await XLiveServiceManager.GameService.GetListAsync(this, type, CategoryID, Sort, Tag, publish);
                        }
                        catch (Exception e)
                        {
                            // Any exception from the service becomes a ProcessResult carrying its
                            // HResult, message and the exception itself, so the operation
                            // completes rather than faulting.
                            result = new ProcessResult();
                            result.ErrorCode = e.HResult;
                            result.ErrorMessage = e.Message;
                            result.InnerException = e;
                        }
                        return result;
                    }
                    else
                    {
                        return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
                    }
                }
                ).AsAsyncOperation();
        }
        public IAsyncOperation<ProcessResult> GetGameCategoriesAsync()
        {
            return Task.Run(async () =>
                {
                    if (Session == null)
                    {
                        throw new NullReferenceException();
                    }
                    if (Session.IsValid)
                    {
                        // Unlike the list call, exceptions from this service call are not caught
                        // and fault the returned operation.
                        var result = await XLiveServiceManager.GameService.GetGameCategoriesAsync(this);
                        return result;
                    }
                    else
                    {
                        return ErrorHandler.MakeErrorResult(ErrorHandler.GAME_SESSION_INVALID);
                    }
                }
                ).AsAsyncOperation();
        }
        public IList<MyGame2> GameList
        {
            get
            {
                return m_GameList;
            }
        }
        public OpenXGame Session { get; set; }
        public int Offset { get; private set; }
        public int Size { get; private set; }
        /// <summary>
        /// Example with Size 30: a list of 30 or more items gives true, while 29 gives false. With
        /// Size 0, CanNext is always true.
        /// </summary>
        public bool CanNext
        {
            get
            {
                if (Size > m_GameList.Count)
                {
                    return false;
                }
                return true;
            }
        }
        private IList<MyGame2> m_GameList = new List<MyGame2>();
        /// <summary>
        /// Static, so all instances read the same list; it is only initialized here.
        /// </summary>
        private static IList<GameCategory2> _GameCategories = new List<GameCategory2>();
        public static IList<GameCategory2> GameCategories
        {
            get { return _GameCategories; }
        }
    }
}
