using DaldeZo.ImageGrabServer.Services.CameraArray;
using SysaLix.Common;
using SysaLix.Service;
using System;
using System.Collections.Generic;

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 相机阵列服务：取各线阵相机的帧，按阵列配置拼成一块板的条带（每行每相机一条）
    /// </summary>
    interface ICameraArrayService : IRoleInterface
    {
        IReadOnlyList<ILinearCamera> Cameras { get; }

        CameraArrayConfig Config { get; }

        /// <summary>
        /// 启动相机，条带高度为 stripHeight 行，其后接着下一条带开头的 overlap 行（板尾之后为空白）
        /// </summary>
        IActionResult Start(int stripHeight, int overlap);

        IActionResult Stop();

        /// <summary>
        /// 一块板开始
        /// </summary>
        event EventHandler<ICameraArrayContext> ContextCreated;

        /// <summary>
        /// 一行条带（每相机一条，条带归接收方所有）
        /// </summary>
        event EventHandler<CameraArrayStrips> StripsReady;

        /// <summary>
        /// 一块板结束，之后不再有它的条带
        /// </summary>
        event EventHandler<ICameraArrayContext> ContextFinished;
    }
}
