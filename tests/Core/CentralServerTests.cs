/*
 * Runs a CentralServer and ServerProxyClient nodes on loopback at a free port from TestHost and
 * checks the hub side of the message bus. The first test covers a node being registered with its
 * name, type, machine and address, and performance notices being folded into the node's figures.
 * It also covers other messages raising ClientMessage, broadcasts reaching the node, and a
 * disconnected node being dropped. The second test checks that a port can host only one started
 * hub and can be used again after Stop. Results arrive on other threads, so each check polls with
 * SpinWait.SpinUntil and a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DaldeZo.Core.MessageBus.ServerSide;
using DaldeZo.Network;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.ClientSide;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Network;
using Tests.Network;
using Xunit;
using ClientMessageEventArgs = DaldeZo.Core.MessageBus.ServerSide.ClientMessageEventArgs;

namespace Tests.Core
{
    public class CentralServerTests
    {
        [Fact]
        public void Hub_greets_a_node_keeps_its_performance_passes_its_messages_and_sees_it_leave()
        {
            var port = TestHost.FreePort();
            using (var hub = new CentralServer("127.0.0.1", port, DefaultSerializer.Instance))
            {
                var fromNodes = new BlockingCollection<ClientMessageEventArgs>();
                hub.ClientMessage += (s, e) => fromNodes.Add(e);
                Assert.True(hub.Start());

                var node = new ServerProxyClient(DefaultSerializer.Instance) { NodeName = "分析运算节点-1", Address = "127.0.0.1", Port = port };
                var atNode = new BlockingCollection<IMessage>();
                node.Message += (s, m) => atNode.Add(m);
                Assert.True(node.Connect(NodeType.Inspector));

                NodeClient client = null;
                // NodeClients is read under its own lock because the hub changes it from its own
                // threads. SingleOrDefault stays null until the node is registered.
                Assert.True(SpinWait.SpinUntil(() => { lock (hub.NodeClients) client = hub.NodeClients.SingleOrDefault(); return client != null; }, 10000));
                Assert.IsType<DefaultClient>(client);
                Assert.Equal("分析运算节点-1", client.NodeName);
                Assert.Equal(NodeType.Inspector, client.NodeType);
                Assert.Equal(Environment.MachineName, client.MachineName);
                Assert.Equal("127.0.0.1", client.ClientAddress);

                // Performance notices update the node's figures and are not passed on.
                Assert.True(node.SendMessage(new NodePerformanceNotice { CpuValue = 37.5f, TotalMemoryMBytes = 16384, AvailableMemoryMBytes = 4096, DiskValue = 61 }));
                // Polls because the notice is handled asynchronously after SendMessage returns.
                Assert.True(SpinWait.SpinUntil(() => client.PerformanceInfo.CpuValue == 37.5f, 5000));
                Assert.Equal(61f, client.PerformanceInfo.DiskValue);
                // Memory reads used over total in gigabytes: 16384 - 4096 = 12288 MB gives 12.00,
                // and 16384 MB gives 16.00. Both are formatted with ToString, so the current
                // culture's decimal separator matches.
                Assert.Equal(12.00f.ToString("F2") + " / " + 16.00f.ToString("F2"), client.PerformanceInfo.Memory);

                Assert.True(node.SendMessage(new Notice<GrabEventData>(new GrabEventData { Id = "B-7" })));
                // The grab notice arrives once, tagged with the registered client object.
                Assert.True(fromNodes.TryTake(out var e, 5000));
                Assert.Same(client, e.Client);
                Assert.Equal("B-7", Assert.IsType<Notice<GrabEventData>>(e.Message).Data.Id);
                // Nothing else is queued, which shows that the earlier performance notice was not
                // passed on.
                Assert.Empty(fromNodes);

                Assert.True(hub.BroadcastMessages(new BroadcastMessage { Sender = hub.Name, Message = "停止采图" }).Success);
                Assert.True(atNode.TryTake(out var down, 5000));
                Assert.Equal("停止采图", Assert.IsType<BroadcastMessage>(down).Message);

                // Disposing the node closes its connection, and the hub then removes it from
                // NodeClients.
                node.Dispose();
                Assert.True(SpinWait.SpinUntil(() => { lock (hub.NodeClients) return hub.NodeClients.Count == 0; }, 5000));
            }
        }
    
        [Fact]
        public void A_second_hub_on_a_port_in_use_does_not_start_and_the_port_is_free_again_after_a_stop()
        {
            var port = TestHost.FreePort();
            using (var hub = new CentralServer("127.0.0.1", port, DefaultSerializer.Instance))
            {
                Assert.True(hub.Start());
                using (var second = new CentralServer("127.0.0.1", port, DefaultSerializer.Instance))
                    Assert.False(second.Start());

                using (var node = new ServerProxyClient(DefaultSerializer.Instance) { NodeName = "节点", Address = "127.0.0.1", Port = port })
                {
                    Assert.True(node.Connect(NodeType.Inspector));
                    Assert.True(SpinWait.SpinUntil(() => { lock (hub.NodeClients) return hub.NodeClients.Count == 1; }, 10000));
                    // Stop is called while a node is still connected.
                    Assert.True(hub.Stop());
                }
            }
            // A new hub on the same port starts, which shows the port was released.
            using (var again = new CentralServer("127.0.0.1", port, DefaultSerializer.Instance))
                Assert.True(again.Start());
        }
    }
}
