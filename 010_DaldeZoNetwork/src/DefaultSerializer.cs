/*
 * Builds the single shared message serializer: a ProtoBufSerializer in which every message type
 * exchanged here is registered under a fixed number. Generic wrappers are registered as closed
 * types, so each Request<T>, Response<T> or Notice<T> combination needs its own Register line, and
 * a payload type used in two wrappers would need two.
 */
using DaldeZo.Network.Central;
using DaldeZo.Network.Machine;
using DaldeZo.Network.MessageBus.Commands;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Network;
using DaldeZo.Network.ImageServer;

namespace DaldeZo.Network
{
    public static class DefaultSerializer
    {
        private static IMessageSerializer GetInstance()
        {
            var serializer = new ProtoBufSerializer();
            
            // All 19 numbers are distinct, and they follow neither file nor declaration order, so
            // a new type needs a number not yet used here, for example 23.
            serializer.Register<BroadcastMessage>(0);
            serializer.Register<Response>(15);
            serializer.Register<NodeClientInfo>(3);
            serializer.Register<NodePerformanceNotice>(1);
            serializer.Register<CentralServerHello>(2);
         
            serializer.Register<Request<MachineCommand>>(9);
            serializer.Register<Response<MachineBoardData>>(10);
            serializer.Register<Response<MachineStatusData>>(18);
            serializer.Register<Request<MachineSetLotNumber>>(16);
            serializer.Register<Request<MachineRemoveBoard>>(17);

            serializer.Register<Request<CentralServerCommand>>(11);
            serializer.Register<Response<CentralServerLotInfo>>(12);
            serializer.Register<Response<CentralServerStatusInfo>>(14);
           
            serializer.Register<Request<QueryBoardResultRequest>>(19);
            serializer.Register<Response<CentralServerBoardResult>>(13);

            serializer.Register<Request<GetBoardDataParam>>(20);
            serializer.Register<Request<QueryBoardParam>>(21);

            serializer.Register<Request<GetBoardDataUncPathParam>>(22);

            serializer.Register<Notice<GrabEventData>>(8);
           
            return serializer;
        }

        /// <summary>
        /// Static field initializer: GetInstance runs once, so every caller shares one serializer
        /// with all registrations already done.
        /// </summary>
        public static readonly IMessageSerializer Instance = GetInstance();
    }

    
}
