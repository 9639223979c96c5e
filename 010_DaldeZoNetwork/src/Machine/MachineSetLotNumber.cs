/*
 * Request payload pairing a lot number with a template name, sent as Request<MachineSetLotNumber>;
 * default(MachineSetLotNumber) leaves both strings null.
 */
using ProtoBuf;

namespace DaldeZo.Network.Machine
{
    [ProtoContract]
    public struct MachineSetLotNumber
    {

        public MachineSetLotNumber(string lotNumber, string template)
        {
            LotNumber = lotNumber;
            Template = template;
        }

        [ProtoMember(1)]
        public string LotNumber { get; set; }

        [ProtoMember(2)]
        public string Template { get; set; }
    }
}
