/*
 * Defines the machine command and status enums and the WCF contract for driving a machine. The
 * contract covers sending Init, Start or Stop, muting and clearing alarms, reading status, showing
 * panels, peeking at and removing boards, and setting the lot number and the next sequence number.
 * IMachineServer adds Keep on top of every IMachineController operation.
 */
using System.ServiceModel;
using DaldeZo.Common.Dto;
using SysaLix.Common;

namespace DaldeZo.Core.Machine
{
    public enum Command
    {
        Init,
        Start,
        Stop,
    }

    /// <summary>
    /// Uninitialized is the first value and so the default for an unset status.
    /// </summary>
    public enum MachineStatus
    {
        Uninitialized,
        Initializing,
        Running,
        Stopped,
        Interrupt,
    }

    [ServiceContract]
    public interface IMachineController
    {
        [OperationContract]
        ActionResult SendCommand(Command command);

        [OperationContract]
        ActionResult MuteAlarmSound();

        [OperationContract]
        ActionResult ClearAlarm();

        [OperationContract]
        ActionResult GetMachineStatus(out MachineStatusData data);

        [OperationContract]
        ActionResult ShowControlPanel();

        [OperationContract]
        ActionResult ShowAlarmPanel();

        [OperationContract]
        ActionResult PeekBoard(out MachineBoardInfo boardInfo);

        [OperationContract]
        ActionResult RemoveBoard(string id);

        [OperationContract]
        ActionResult SetLotNumber(string lotNumber,string template);

        [OperationContract]
        ActionResult SetNextSequenceNO(int nextSequenceNO);

        [OperationContract]
        ActionResult PeekNextSequenceNO(out int nextSequenceNO);
    }

    [ServiceContract]
    public interface IMachineServer : IMachineController
    {
        [OperationContract]
        void Keep();
    }
}
