/*
 * Hosts an echo service over net.tcp on a free loopback port and checks that a client whose
 * channel faulted when the host stopped gets through again once the host restarts. The test
 * expects the client to reopen its channel by itself on the next call.
 */
using System.ServiceModel;
using DaldeZo.Network.WCF;
using Xunit;

namespace Tests.Network
{
    [ServiceContract]
    public interface IEchoService
    {
        [OperationContract]
        byte[] Echo(byte[] data, out int length);
    }

    /// <summary>
    /// Single instance mode lets the one EchoService object given to the host serve every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class EchoService : IEchoService
    {
        public byte[] Echo(byte[] data, out int length)
        {
            // The length comes back through the out parameter as well as the array.
            length = data.Length;
            return data;
        }
    }

    public class WcfTests
    {
        [Fact]
        public void Client_call_goes_through_after_host_restarts()
        {
            var uri = $"net.tcp://127.0.0.1:{TestHost.FreePort()}/Echo";
            var image = new byte[100_000];
            new System.Random(3).NextBytes(image);
            using (var host = new ServiceHost<IEchoService>(new EchoService(), uri))
            using (var client = new Client<IEchoService>())
            {
                Assert.True(host.Start().Success);
                Assert.True(client.Connect(uri).Success);
                Assert.Equal(image, client.Proxy.Echo(image, out var length));
                Assert.Equal(image.Length, length);

                host.Stop();
                // A call made while the host is down throws and leaves the channel Faulted.
                Assert.ThrowsAny<System.Exception>(() => client.Proxy.Echo(new byte[1], out _));
                Assert.Equal(ChannelState.Faulted, client.ChannelState);
                Assert.True(host.Start().Success);

                // No explicit Connect is made here, so this call only succeeds if the client
                // reopens a faulted channel.
                Assert.Equal(new byte[] { 9 }, client.Proxy.Echo(new byte[] { 9 }, out _));
                Assert.Equal(ChannelState.Opened, client.ChannelState);
            }
        }
    }
}
