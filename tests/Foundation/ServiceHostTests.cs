/*
 * Runs the service host end to end with two providers declared here, so a ServiceManager built by
 * Build sees only this test assembly. The tests create items from those providers and drive start
 * and stop, save a config, restore into a fresh manager and auto-start, and check how unknown
 * providers, disabled items and dependency cycles are refused. CounterService's DoWork adds Step
 * to Count every 10 ms until cancelled, which shows its worker is running. Build keeps metas and
 * configs in subfolders of one directory, so a second Build on that directory reads back what the
 * first one stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SysaLix.Common;
using SysaLix.Service;
using Tests.Common;
using Xunit;

namespace Tests.Foundation
{
    /// <summary>
    /// The attribute's first argument is the id that Registry.GetProvider and CreateService look
    /// up.
    /// </summary>
    [ServiceProvider("Tests.Counter", "Counter", "counts while it runs")]
    public class CounterProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new CounterService());
    }

    [ServiceProvider("Tests.Relay", "Relay", "greets and needs a greeter")]
    public class RelayProvider : ServiceProvider
    {
        /// <summary>
        /// The container item is handed on to RelayService, because the GreeterService base
        /// constructor takes it.
        /// </summary>
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new RelayService(containerItem));
    }

    public class RelayService : GreeterService
    {
        /// <summary>
        /// Replaces the dependency list with one IGreeter role named "greeter". Each relay then
        /// needs another item bound to that role before it can start; the cycle test binds two
        /// relays to each other.
        /// </summary>
        public RelayService(ContainerItem item) : base(item)
            => DependencyInterface = new[] { RoleDependent.FromInterface<IGreeter>("greeter", "greeter") };
    }

    public class CounterConfig : ConfigDataBase
    {
        /// <summary>
        /// Starts at 1. The first test sets 5, saves it, and expects a restored instance to read 5,
        /// so the value must come back from the data storage.
        /// </summary>
        public int Step { get; set; } = 1;
    }

    public class CounterService : ServiceComponentBase, IConfigurable
    {
        public CounterConfig Config { get; } = new CounterConfig();
        /// <summary>
        /// A field rather than a property so that Interlocked.Add can take it by ref; the test
        /// thread reads it while DoWork writes it.
        /// </summary>
        public int Count;

        public IConfigData GetConfigData() => Config;
        /// <summary>
        /// Does nothing more; DoWork reads Config.Step on every turn, so a changed Step takes
        /// effect without being applied.
        /// </summary>
        public IActionResult ApplyConfigData() => ActionResult.OK;
        public override IRoleInterface GetInterface(Type interfaceType) => null;

        /// <summary>
        /// Reports Running before looping, so anyone spinning on Status sees it. WaitOne(10)
        /// returns false after 10 ms and true once the token is cancelled, so the method returns
        /// only when Stop cancels the token.
        /// </summary>
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            context.ReportStatus(ServiceState.Running);
            while (!cancellationToken.WaitHandle.WaitOne(10))
                Interlocked.Add(ref Count, Config.Step);
            return ActionResult.OK;
        }
    }

    public class ServiceHostTests
    {
        /// <summary>
        /// The custom filter accepts only the assembly of CounterProvider, so the registry holds
        /// just the providers declared in this file.
        /// </summary>
        private static ServiceManager Build(string dir) => new ServiceHostBuilder()
            .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) => assembly == typeof(CounterProvider).Assembly))
            .UseLocalMetaStorage(Path.Combine(dir, "Services"))
            .UseLocalDataStorage(Path.Combine(dir, "Data"))
            .Build();

        [Fact]
        public void ServiceIsCreatedStartedStoppedAndRestoredWithItsConfig()
        {
            // A new GUID folder for each run keeps stored metas and configs from other runs out of
            // Restore.
            var dir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
            var manager = Build(dir);
            Assert.NotNull(manager.Registry.GetProvider("Tests.Counter"));

            var created = manager.CreateService("Tests.Counter", "counter", "a test service");
            Assert.True(created.Success, created.Message);
            var item = manager.Container.Items.Single();
            ((CounterService)item.ServiceInstance).Config.Step = 5;
            Assert.True(item.SaveConfig().Success);

            Assert.True(item.Start().Success);
            var service = (CounterService)item.ServiceInstance;
            // Waiting for Count > 0 as well as Running shows that DoWork's loop has turned at
            // least once, not only reported its state.
            Assert.True(SpinWait.SpinUntil(() => item.Status == ServiceState.Running && service.Count > 0, 5000));
            Assert.True(item.Stop().Success);
            Assert.Equal(ServiceState.Stopped, item.Status);

            // A second manager on the same folder holds nothing in memory, so everything it
            // restores comes from the stored files.
            var next = Build(dir);
            Assert.True(next.Restore().Success);
            var restored = next.Container.Items.Single();
            Assert.Equal("counter", restored.Name);
            Assert.Equal(5, ((CounterService)restored.ServiceInstance).Config.Step);
            try
            {
                // AutoStart brings the restored item to Running, which shows its start type
                // survived the round trip.
                Assert.True(next.AutoStart().Success);
                Assert.True(SpinWait.SpinUntil(() => restored.Status == ServiceState.Running, 5000));
            }
            finally
            {
                // StopAll runs in finally so that a failed assert does not leave the counting
                // thread alive.
                next.StopAll();
            }
            Assert.Equal(ServiceState.Stopped, restored.Status);
        }

        [Fact]
        public void DiscoveryLimitedToTheCallingAssemblyFindsItsProviders()
        {
            // With CallingAssemblyOnly the calling assembly is this test assembly, so
            // Tests.Counter is found without a custom filter and without storage paths.
            var manager = new ServiceHostBuilder().UseBuiltinDiscoverer(config => config.CallingAssemblyOnly()).Build();
            Assert.NotNull(manager.Registry.GetProvider("Tests.Counter"));
        }

        [Fact]
        public void UnknownProviderAndDisabledServiceAreRefused()
        {
            var manager = Build(Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N")));
            Assert.False(manager.CreateService("no.such.provider", "x", "").Success);

            manager.CreateService("Tests.Counter", "counter", "");
            var item = manager.Container.Items.Single();
            // A Disable start type makes Start fail with code -2, a different code from the plain
            // failure of an unknown provider above.
            item.MetaData.StartType = StartType.Disable;
            Assert.Equal(-2, item.Start().Code);
        }

        [Fact]
        public void ServicesNeedingEachOtherAreReportedAndNotStarted()
        {
            var manager = Build(Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N")));
            // CreateService's result is cast to the generic form to reach the new ContainerItem in
            // Data.
            var a = ((IActionResult<ContainerItem>)manager.CreateService("Tests.Relay", "a", "")).Data;
            var b = ((IActionResult<ContainerItem>)manager.CreateService("Tests.Relay", "b", "")).Data;
            // a needs b and b needs a, so no order exists in which either can start.
            a.SetRoleDependent("greeter", b);
            b.SetRoleDependent("greeter", a);
            var errors = new List<string>();
            // Errors raised during AutoStart are collected: one dependency-check message for each
            // of the two relays.
            manager.Error += (_, e) => errors.Add(e.Message);
            try
            {
                // AutoStart reports -1 when some item could not be started.
                Assert.Equal(-1, manager.AutoStart().Code);
            }
            finally
            {
                manager.StopAll();
            }
            Assert.Equal(new[] { "依赖检测失败", "依赖检测失败" }, errors);
            Assert.Equal(ServiceState.Stopped, a.Status);
            Assert.Equal(ServiceState.Stopped, b.Status);
        }
    }
}
