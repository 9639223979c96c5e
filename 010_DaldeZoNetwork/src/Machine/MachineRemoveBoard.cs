/*
 * Request payload naming the board to remove, sent as Request<MachineRemoveBoard> under number 17.
 */
using ProtoBuf;

namespace DaldeZo.Network.Machine
{
    [ProtoContract]
    public struct MachineRemoveBoard
    {
        /// <summary>
        /// Leaves BoardId null, the same as default(MachineRemoveBoard).
        /// </summary>
        public MachineRemoveBoard()
        {
            BoardId = null;
        }

        public MachineRemoveBoard(string boardId)
        {
            BoardId = boardId;
        }

        [ProtoMember(1)]
        public string BoardId { get; set; }
    }
}
