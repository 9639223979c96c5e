namespace DaldeZo.Network.Machine
{
    /// <summary>
    /// 主机端请求类型
    /// </summary>
    public enum MachineCommandType
    {
        /// <summary>
        /// 窥探板信息
        /// </summary>
        PeekBoard,

        /// <summary>
        /// 获取设备状态信息
        /// </summary>
        GetMachineStatus,

        /// <summary>
        /// 通知板退出检测设备
        /// </summary>
        RemoveBoard,

        /// <summary>
        /// 开启机台检查
        /// </summary>
        SetLotNumber
    }
}
