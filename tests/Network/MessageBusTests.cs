/*
 * Runs a hub and real node clients over loopback TCP to check the message bus end to end: the
 * greeting handshake, large payloads in both directions, request and reply matching by session,
 * timeouts, and reconnecting after the hub goes away. TestHost turns each hub event into an item
 * in a blocking queue, and the tests read those queues with a 5 s limit. That way every wait in a
 * test has a bound, and a message that never arrives fails the test instead of hanging the run.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DaldeZo.Network;
using DaldeZo.Network.Central;
using DaldeZo.Network.ImageServer;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.ClientSide;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Network.ServerSide;
using Xunit;

namespace Tests.Network
{
    /// <summary>A hub on 014's server side that greets each node as the central server does.</summary>
    internal sealed class TestHost : HostBase<Server2ClientConnection>
    {
        /// <summary>
        /// Each queue is filled from the hub's own threads and drained by the test thread through
        /// Take. Greeted only gets a node after its reply to the hello has come back.
        /// </summary>
        public readonly BlockingCollection<NodeClientInfo> Greeted = new BlockingCollection<NodeClientInfo>();
        public readonly BlockingCollection<Server2ClientConnection> Connected = new BlockingCollection<Server2ClientConnection>();
        public readonly BlockingCollection<IMessage> Received = new BlockingCollection<IMessage>();

        public TestHost(ushort port) : base("127.0.0.1", port, DefaultSerializer.Instance)
        {
            // Connected is filled by the base class's ClientConnected event, so it is separate
            // from Greeted, which OnCreateClient fills.
            ClientConnected += (s, c) => Connected.Add(c);
        }

        /// <summary>
        /// Acts as the central server's handshake: it sends a hello and returns false when the node
        /// gives no NodeClientInfo within 5000 ms.
        /// </summary>
        protected override bool OnCreateClient(Server2ClientConnection connection, out Server2ClientConnection client)
        {
            client = connection;
            // Subscribed before the hello goes out, so a message the node sends right after
            // answering is already caught.
            connection.MessageReceived += (s, m) => Received.Add(m);
            using (var reply = connection.SendWait(new CentralServerHello("CentralHost")))
            {
                if (!reply.Wait(out NodeClientInfo info, 5000))
                    return false;
                Greeted.Add(info);
                return true;
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free port; the listener is then stopped so that a hub
        /// can bind the same number.
        /// </summary>
        public static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class MessageBusTests
    {
        private static ServerProxyClient ConnectNode(ushort port, NodeType type = NodeType.Inspector)
        {
            var node = new ServerProxyClient(DefaultSerializer.Instance) { NodeName = "node-1", Address = "127.0.0.1", Port = port };
            Assert.True(node.Connect(type));
            return node;
        }

        /// <summary>
        /// Fails with a message after 5 s, so a message that never arrives fails the test instead
        /// of blocking it.
        /// </summary>
        private static T Take<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out var item, 5000), "nothing arrived within 5 s");
            return item;
        }

        [Fact]
        public void Node_answers_hello_then_its_performance_notice_reaches_host()
        {
            var port = TestHost.FreePort();
            using (var host = new TestHost(port))
            {
                Assert.True(host.Start());
                // The node connects as Camera_Up, and the test expects the hub to read its type as
                // ImageGrabFront.
                using (var node = ConnectNode(port, NodeType.Camera_Up))
                {
                    var info = Take(host.Greeted);
                    Assert.Equal("node-1", info.ClientName);
                    Assert.Equal(NodeType.ImageGrabFront, info.NodeType);
                    Assert.Equal(Environment.MachineName, info.MachineName);
                    Take(host.Connected);

                    Assert.True(node.SendMessage(new NodePerformanceNotice { CpuValue = 12.5f, TotalMemoryMBytes = 4096 }));
                    var notice = Assert.IsType<NodePerformanceNotice>(Take(host.Received));
                    Assert.Equal(12.5f, notice.CpuValue);
                    Assert.Equal(4096f, notice.TotalMemoryMBytes);
                }
            }
        }

        [Fact]
        public void Message_larger_than_one_chunk_arrives_whole_both_ways()
        {
            // A fixed seed gives the same 500,000 bytes on every run, and that is larger than one
            // chunk.
            var payload = new byte[500_000];
            new Random(7).NextBytes(payload);
            var port = TestHost.FreePort();
            using (var host = new TestHost(port))
            {
                Assert.True(host.Start());
                using (var node = ConnectNode(port))
                {
                    var atNode = new BlockingCollection<IMessage>();
                    // Subscribed before the connection is taken from the queue, so the downward
                    // message cannot arrive unobserved.
                    node.Message += (s, m) => atNode.Add(m);
                    var connection = Take(host.Connected);

                    Assert.True(connection.SendMessage(new BroadcastMessage { Message = "down", Payload = payload }));
                    var down = Assert.IsType<BroadcastMessage>(Take(atNode));
                    Assert.Equal(payload, down.Payload);

                    Assert.True(node.SendMessage(new BroadcastMessage { Message = "up", Payload = payload }));
                    var up = Assert.IsType<BroadcastMessage>(Take(host.Received));
                    Assert.Equal("up", up.Message);
                    Assert.Equal(payload, up.Payload);
                }
            }
        }

        [Fact]
        public void Request_gets_its_reply_and_unanswered_request_times_out()
        {
            var port = TestHost.FreePort();
            using (var host = new TestHost(port))
            {
                Assert.True(host.Start());
                using (var node = ConnectNode(port))
                {
                    var connection = Take(host.Connected);
                    connection.MessageReceived += (s, m) =>
                    {
                        // Only this request type gets an answer, so the QueryBoardParam request
                        // below stays unanswered. FlawCount echoes the board id length: "B-0042"
                        // has 6 characters, giving 6.
                        if (m is Request<QueryBoardResultRequest> request)
                            connection.Reply(request.SessionId, Response<CentralServerBoardResult>.CreateSuccess(
                                new CentralServerBoardResult { IsFinished = true, FlawCount = request.Payload.BoardId.Length }));
                    };

                    using (var handle = node.SendWait(new Request<QueryBoardResultRequest>(new QueryBoardResultRequest { BoardId = "B-0042" })))
                    {
                        Assert.True(handle.Wait(out Response<CentralServerBoardResult> response, 5000));
                        Assert.True(response.Success);
                        Assert.True(response.Data.IsFinished);
                        Assert.Equal(6, response.Data.FlawCount);
                    }

                    // No handler answers this request, so after 300 ms Wait returns false and the
                    // handle reports Timeout.
                    using (var handle = node.SendWait(new Request<QueryBoardParam>(new QueryBoardParam())))
                    {
                        Assert.False(handle.Wait(out Response response, 300));
                        Assert.True(handle.Timeout);
                    }
                }
            }
        }

        [Fact]
        public void Reply_that_arrives_before_the_wait_starts_is_kept()
        {
            var pipe = new MessagePipe();
            // Registers session 7 before anything is pushed, so a response pushed early is held
            // for this handle.
            using (var handle = pipe.WaitMessage(7))
            {
                Assert.True(pipe.Push(new Response { SessionId = 7, Success = true }));
                // A zero timeout still succeeds, because the reply is already stored.
                Assert.True(handle.Wait(out Response reply, 0));
                Assert.True(reply.Success);
            }
        }

        [Fact]
        public void Node_sees_host_go_away_and_reconnects_when_it_is_back()
        {
            var port = TestHost.FreePort();
            // Not in a using block, because the test disposes it part way through to take the hub
            // away. The second host binds the same port once it is started.
            var host = new TestHost(port);
            Assert.True(host.Start());
            using (var again = new TestHost(port))
            using (var node = ConnectNode(port))
            {
                node.AutoReconnect = true;
                var dropped = new ManualResetEventSlim();
                // Fires on every status change; only a change to disconnected sets the event.
                node.StatusChanged += (s, e) => { if (!node.IsConnected) dropped.Set(); };
                Take(host.Greeted);

                host.Dispose();
                Assert.True(dropped.Wait(5000));
                Assert.False(node.IsConnected);

                Assert.True(again.Start());
                // Take's 5 s limit is also the time the node has to reconnect and answer the new
                // host's hello.
                Assert.Equal("node-1", Take(again.Greeted).ClientName);
                Assert.True(node.IsConnected);
                Assert.True(node.SendMessage(new NodePerformanceNotice { CpuValue = 1 }));
                Assert.IsType<NodePerformanceNotice>(Take(again.Received));
            }
        }

        [Fact]
        public void Node_disconnected_while_host_is_away_does_not_reconnect_when_it_is_back()
        {
            var port = TestHost.FreePort();
            var host = new TestHost(port);
            Assert.True(host.Start());
            using (var again = new TestHost(port))
            using (var node = ConnectNode(port))
            {
                node.AutoReconnect = true;
                var dropped = new ManualResetEventSlim();
                node.StatusChanged += (s, e) => { if (!node.IsConnected) dropped.Set(); };
                Take(host.Greeted);

                host.Dispose();
                Assert.True(dropped.Wait(5000));
                // An explicit Disconnect after the drop must cancel AutoReconnect. The 3 s wait
                // below checks that no hello is answered.
                node.Disconnect();

                Assert.True(again.Start());
                Assert.False(again.Greeted.TryTake(out _, 3000), "node reconnected after Disconnect");
                Assert.False(node.IsConnected);
            }
        }
    }
}
