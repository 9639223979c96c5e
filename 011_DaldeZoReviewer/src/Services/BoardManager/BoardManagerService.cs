/*
 * Polls the central proxy role every three seconds, once it is ready, and keeps a local copy of
 * the current lot's board sides. Each successful poll stores the lot details, clears the cache
 * when the lot changes, appends unseen items and updates known ones. The dictionary, which gives
 * lookup by Id, and the observable list are filled and cleared together.
 */
using SysaLix.Briterio.Collections;
using SysaLix.Briterio.@_;
using SysaLix.Common;
using SysaLix.Service;
using DaldeZo.Common;
using DaldeZo.Common.Protocols.C2S;
using DaldeZo.Core;
using DaldeZo.Reviewer.Core;
using DaldeZo.Reviewer.Services.CentralProxy;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace DaldeZo.Reviewer.Services.BoardManager
{
	internal sealed class BoardManagerService : ServiceComponentBase, IConfigurable, IBoardManagerService, IBoardManager, IRoleInterface
	{
		private ICentralProxyService _server;

		private readonly ConcurrentDictionary<string, BoardSideItem> _boards = new ConcurrentDictionary<string, BoardSideItem>();

		/// <summary>
		/// Same instance as BoardSideList, because property initializers run before the constructor
		/// body assigns it.
		/// </summary>
		private readonly IReadOnlyList<BoardSideItem> _boardsArray;

		private DateTime _lastUpdateTime;

		public BoardManagerService(ContainerItem containerItem)
		{
			ContainerItem = containerItem;
			base.DependencyInterface = new RoleDependent[]
			{
				new RoleDependent("0", "ICentralProxyService", "ICentralProxyService", typeof(ICentralProxyService))
			};
			base.RoleInterfaces = new Type[]
			{
				typeof(IBoardManagerService)
			};
			_boardsArray = BoardSideList;
		}

		public IReadOnlyList<BoardSideItem> BoardSideItems
		{
			get
			{
				return _boardsArray;
			}
		}

		public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
		{
			// If the role cannot be resolved, the failed result is returned and no polling
			// happens.
			IActionResult<ICentralProxyService> role = context.GetRole<ICentralProxyService>("0");
			if (!role.Success)
			{
				return role;
			}
			_server = role.Data;
			// Checks readiness for at most one second at a time, so cancellation is noticed while
			// waiting.
			while (!cancellationToken.IsCancellationRequested && !SpinWait.SpinUntil(() => _server.IsReady, 1000))
			{
			}
			context.ReportStatus(ServiceState.Running);
			while (!cancellationToken.IsCancellationRequested)
			{
				BoardListData boardListData;
				// The last argument is true while nothing is cached.
				ActionResult boardSideListData = _server.GetBoardSideListData(out boardListData, LotId, _lastUpdateTime, _boards.Count < 1);
				if (boardSideListData.Success)
				{
					// A null LotId before the first poll, or a different lot, drops all cached
					// items so the old lot's items are not kept.
					if (LotId == null || boardListData.LotId == null || !boardListData.LotId.Equals(LotId))
					{
						_boards.Clear();
						BoardSideList.Clear();
					}
					_lastUpdateTime = boardListData.LastUpdateTime;
					LotId = boardListData.LotId;
					LotNumber = boardListData.LotNumber;
					ResultPath = boardListData.ResultPath;
					// New items are appended in SequenceNO then BoardSide order; known items keep
					// their place.
					foreach (BoardSideItemDto boardSideItemDto in from d in boardListData.Items
					orderby d.SequenceNO, d.BoardSide
					select d)
					{
						BoardSideItem boardSideItem;
						if (!_boards.TryGetValue(boardSideItemDto.Id, out boardSideItem))
						{
							boardSideItem = new BoardSideItem(boardSideItemDto, boardListData.LotNumber);
							_boards.TryAdd(boardSideItemDto.Id, boardSideItem);
							BoardSideList.Add(boardSideItem);
						}
						else
						{
							boardSideItem.LastUpdateTime = boardSideItemDto.LastUpdateTime;
							boardSideItem.FlawCount = boardSideItemDto.FlawCount;
							boardSideItem.Status = boardSideItemDto.Status;
						}
					}
				}
				// A failed poll leaves the cache unchanged and is retried after this pause.
				Thread.Sleep(3000);
			}
			_boards.Clear();
			BoardSideList.Clear();
			return ActionResult.OK;
		}

		public override IRoleInterface GetInterface(Type interfaceType)
		{
			// Returns this instance whatever type is asked for.
			return this;
		}

		public IConfigData GetConfigData()
		{
			return Config;
		}

		public IActionResult ApplyConfigData()
		{
			return ActionResult.OK;
		}

		public ContainerItem ContainerItem { get; }

		public string LotNumber { get; private set; }

		public string LotId { get; private set; }

		public string ResultPath { get; private set; }

		public BoardManagerServiceConfig Config { get; } = new BoardManagerServiceConfig();

		public IObservableList<BoardSideItem> BoardSideList { get; } = new ObservableList<BoardSideItem>();
	}
}
