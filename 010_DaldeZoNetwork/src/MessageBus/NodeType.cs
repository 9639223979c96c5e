namespace DaldeZo.Network.MessageBus
{
    /// <summary>
    ///     节点类型
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Enum values are sent as integers, so keep this order. New node types must be appended at
        /// the end.
        /// </summary>
        Unknown,

        /// <summary>
        ///     前相机采图模块
        /// </summary>
        ImageGrabFront,

        /// <summary>
        ///     后相机采图模块
        /// </summary>
        ImageGrabBack,

        /// <summary>
        ///     AI检测模块
        /// </summary>
        Inspector,

        /// <summary>
        ///     备份模块
        /// </summary>
        Storage,

        /// <summary>
        ///     机台模块
        /// </summary>
        Machine,

        /// <summary>
        ///     复检模块
        /// </summary>
        Reviewer,

        /// <summary>
        /// Vrs查看器
        /// </summary>
        VrsViewer,

        /// <summary>
        /// 远程客户端或服务器
        /// </summary>
        Portal,

        /// <summary>
        /// The names the image-grab server registers under: the front (upper) and back (lower)
        /// camera, the same values as ImageGrabFront and ImageGrabBack.
        /// </summary>
        Camera_Up = ImageGrabFront,

        Camera_Down = ImageGrabBack
    }
}
