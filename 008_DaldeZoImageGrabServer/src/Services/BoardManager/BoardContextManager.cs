using DaldeZo.ImageGrabServer.Services.ImageGrab;
using SysaLix.Briterio;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DaldeZo.ImageGrabServer.Services.BoardManager
{
    /// <summary>
    /// 板卡管理：图像目录下每块板一个文件夹（名称见 Global.FolderNamePattern），加上正在采集的板
    /// </summary>
    internal sealed class BoardContextManager
    {
        private readonly ConcurrentDictionary<string, IBoardInfo> _grabbing = new ConcurrentDictionary<string, IBoardInfo>();

        private readonly Func<string> _path;

        public BoardContextManager(Func<string> path)
        {
            _path = path;
        }

        /// <summary>
        /// 图像目录（随配置）
        /// </summary>
        public string Path => _path();

        /// <summary>
        /// 正在采集的板加入列表，保存完成前也可查到
        /// </summary>
        public void Add(IBoardInfo board) => _grabbing[board.Id] = board;

        /// <summary>
        /// 所有板，按开始时间从新到旧
        /// </summary>
        public IReadOnlyList<IBoardInfo> GetBoards()
        {
            var boards = new Dictionary<string, IBoardInfo>();
            if (Directory.Exists(Path))
            {
                foreach (var dir in Directory.GetDirectories(Path, Global.FolderNamePattern))
                {
                    var context = new LocalLoadContext(dir);
                    if (context.Init())
                        boards[System.IO.Path.GetFileName(dir)] = new SavedBoard(System.IO.Path.GetFileName(dir), context.GrabInfo);
                }
            }
            foreach (var item in _grabbing)
            {
                if (boards.ContainsKey(item.Key) || item.Value is IBoardSideGrabContext { GrabStatus: not DaldeZo.Common.GrabStatus.Finish })
                    boards[item.Key] = item.Value;
                else
                    _grabbing.TryRemove(item.Key, out _);
            }
            return boards.Values.OrderByDescending(d => d.StartTime).ToArray();
        }

        /// <summary>
        /// 缩略图文件路径（.bic 或 .jpg），不存在时为 null
        /// </summary>
        public string GetThumbFilePath(string boardId)
        {
            foreach (var name in new[] { "thumbnail.bic", "thumbnail.jpg" })
            {
                var file = System.IO.Path.Combine(Path, boardId, name);
                if (File.Exists(file)) return file;
            }
            return null;
        }

        /// <summary>
        /// 读出缩略图，没有时为 null；调用方释放
        /// </summary>
        public IBitmapData GetThumb(string boardId)
        {
            var file = GetThumbFilePath(boardId);
            if (file == null) return null;
            using var stream = file.EndsWith(".bic")
                ? CryptoStreamHelper.OpenFile(file, CryptoTransform.Instance)
                : File.OpenRead(file);
            using var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(stream);
            using var adapter = bitmap.CreateAdapter();
            return adapter.CloneData();
        }

        /// <summary>
        /// 按触发时间查找板：采集时间段与 [triggerStartTime, triggerEndTime] 重叠最多的板
        /// </summary>
        public ActionResult QueryBoardId(DateTime triggerStartTime, DateTime triggerEndTime, out string boardId)
        {
            boardId = null;
            var best = TimeSpan.Zero;
            foreach (var board in GetBoards())
            {
                var start = board.StartTime > triggerStartTime ? board.StartTime : triggerStartTime;
                var end = board.EndTime < triggerEndTime ? board.EndTime : triggerEndTime;
                if (end - start < best || end < start) continue;
                if (boardId != null && end - start == best) continue;
                best = end - start;
                boardId = board.Id;
            }
            return boardId == null ? new ActionResult(-1, "未找到板卡") : ActionResult.OK;
        }

        /// <summary>
        /// 删除所有已保存的板
        /// </summary>
        public void DeleteAll()
        {
            if (!Directory.Exists(Path)) return;
            foreach (var dir in Directory.GetDirectories(Path, Global.FolderNamePattern))
                Directory.Delete(dir, true);
        }

        private sealed class SavedBoard : IBoardInfo
        {
            public SavedBoard(string id, GrabInfo info)
            {
                Id = id;
                StartTime = info.StartTime;
                EndTime = info.EndTime;
            }

            public string Id { get; }
            public DateTime StartTime { get; }
            public DateTime EndTime { get; }
        }
    }
}
