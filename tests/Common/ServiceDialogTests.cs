/*
 * Drives the service host's Windows Forms dialogs end to end with two small test services: a
 * greeter that fills IGreeter and blocks in DoWork until cancelled, and a listener that only
 * declares a dependency on IGreeter. Each test builds a ServiceManager over its own temporary
 * directory and works the forms by finding controls by name and clicking them. It then builds a
 * second manager over the same directory to check what was saved to disk. WaitFor pumps the
 * message loop while it polls, so that status changes made on other threads reach the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DaldeZo.Common;
using SysaLix.Briterio.Storage;
using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.WindowsForms;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// The listener's dependency names this role interface, and the greeter fills it.
    /// </summary>
    public interface IGreeter : IRoleInterface
    {
        string Greeting { get; }
    }

    /// <summary>
    /// The property grid shows this object. The first test changes its default and checks that the
    /// new value survives a rebuild of the manager.
    /// </summary>
    public class GreeterConfig : ConfigDataBase
    {
        public string Greeting { get; set; } = "hello";
    }

    /// <summary>
    /// Tests pass this id to CreateService and pick the providers grid row that matches it.
    /// </summary>
    [ServiceProvider("Tests.Greeter", "Greeter", "answers with its greeting")]
    public class GreeterProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new GreeterService(containerItem));
    }

    public class GreeterService : ServiceComponentBase, IConfigurable, IGreeter
    {
        public GreeterService(ContainerItem item)
        {
            ContainerItem = item;
            // Declaring IGreeter here is what sets greeters apart from the listener, which
            // declares no role interface. The dependency list is expected to show only greeters.
            RoleInterfaces = new[] { typeof(IGreeter) };
        }

        public ContainerItem ContainerItem { get; }
        public GreeterConfig Config { get; } = new GreeterConfig();
        /// <summary>
        /// Greeting is read from Config on every access, so an edit made through the property grid
        /// shows at once.
        /// </summary>
        public string Greeting => Config.Greeting;
        public IConfigData GetConfigData() => Config;
        public IActionResult ApplyConfigData() => ActionResult.OK;
        /// <summary>
        /// Returns itself for any requested type.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType) => this;

        /// <summary>
        /// Reports Running and then holds the worker until the token is cancelled. The status
        /// therefore stays Running until Stop, and the first test waits for both states.
        /// </summary>
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            context.ReportStatus(ServiceState.Running);
            cancellationToken.WaitHandle.WaitOne();
            return ActionResult.OK;
        }
    }

    /// <summary>
    /// Fills no interface and needs a greeter.
    /// </summary>
    [ServiceProvider("Tests.Listener", "Listener")]
    public class ListenerProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new ListenerService());
    }

    public class ListenerService : ServiceComponentBase
    {
        public ListenerService()
        {
            // The listener declares one dependent, named greeter, which must be filled by a
            // service offering IGreeter.
            DependencyInterface = new[] { RoleDependent.FromInterface<IGreeter>("greeter", "greeter") };
        }

        /// <summary>
        /// Offers no interface for any requested type.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType) => null;
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken) => ActionResult.OK;
    }

    // Mono's WinForms windows of several test threads disturb each other: with the other
    // window tests, one at a time.
    [Collection("Canvas windows")]
    public class ServiceDialogTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh
        /// directory. Every Build within one test reuses it, so a later manager sees what an
        /// earlier one saved.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dlg-" + Guid.NewGuid().ToString("N"));

        private ServiceManager Build()
        {
            // Discovery is limited to types in this file's namespace, and service metadata and
            // data are kept under _dir.
            var manager = new ServiceHostBuilder()
                .UseBuiltinDiscoverer(config => config.UseCustomFilter((_, type, _) => type.Namespace == typeof(GreeterProvider).Namespace))
                .UseLocalMetaStorage(Path.Combine(_dir, "Services"))
                .UseLocalDataStorage(Path.Combine(_dir, "Data", "Services"))
                .Build();
            // Reloads the services saved under _dir. Without this, a rebuilt manager would start
            // with an empty container.
            manager.Restore();
            return manager;
        }

        /// <summary>
        /// Searches child controls recursively. Single throws unless exactly one control has the
        /// name.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// The string indexer of ToolStripItemCollection returns null for an unknown name.
        /// </summary>
        private static ToolStripItem Tool(Control form, string name) => Find<ToolStrip>(form, "toolStrip").Items[name];

        private static void Select(DataGridView grid, Func<object, bool> match)
        {
            // First throws when no row's bound item matches.
            var row = grid.Rows.Cast<DataGridViewRow>().First(r => match(r.DataBoundItem));
            // Setting the current cell selects the row the way a click would, which raises the
            // grid's selection handling.
            grid.CurrentCell = row.Cells[0];
        }

        private static void WaitFor(Func<bool> done)
        {
            // Runs at most 500 rounds of 10 ms, roughly five seconds. DoEvents lets the form
            // handle its queued messages between checks.
            for (var i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checks once more so that a timeout fails the test instead of passing silently.
            Assert.True(done());
        }

        [Fact]
        public void ServiceManagerCreatesConfiguresRunsAndDeletesAService()
        {
            var manager = Build();
            using (var form = new FormServiceManager(manager))
            {
                form.Show();
                // The create button acts on the provider selected here.
                Select(Find<DataGridView>(form, "dgvProviders"), r => ((ProviderDisplayItem)r).Id == "Tests.Greeter");
                Find<TextBox>(form, "txtName").Text = "greeter";
                Find<Button>(form, "btnCreate").PerformClick();
                // Exactly one item is expected after one create.
                var item = manager.Container.Items.Single();
                Assert.Equal("greeter", item.Name);

                // The grid holds the service's own GreeterConfig instance. Changing Greeting
                // therefore changes the running object, and Save config persists it.
                var config = (GreeterConfig)Find<PropertyGrid>(form, "propertyGrid").SelectedObject;
                config.Greeting = "hi";
                Find<Button>(form, "btnSaveConfig").PerformClick();
                ((ToolStripComboBox)Tool(form, "cmbStartType")).SelectedIndex = 1;

                // The greeter's DoWork reports Running and then blocks, so Running is reached and
                // held until Stop cancels the token.
                Tool(form, "btnStart").PerformClick();
                WaitFor(() => item.Status == ServiceState.Running);
                Tool(form, "btnStop").PerformClick();
                WaitFor(() => item.Status == ServiceState.Stopped);
                form.Close();
            }

            // Restored from disk alone, the item must carry the saved greeting and the start type
            // picked at combo index 1, which is expected to be Manual.
            var next = Build();
            var restored = next.Container.Items.Single();
            Assert.Equal("hi", ((GreeterService)restored.ServiceInstance).Greeting);
            Assert.Equal(StartType.Manual, restored.StartType);

            using (var form = new FormServiceManager(next))
            {
                form.Show();
                // Answers the delete confirmation (a form of this thread) once it is up.
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (_, _) =>
                    {
                        // Any open form on this thread other than the manager is taken to be the
                        // confirmation box. Setting its DialogResult closes the modal dialog.
                        foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form && !f.InvokeRequired).ToArray())
                            box.DialogResult = DialogResult.OK;
                    };
                    timer.Start();
                    // PerformClick blocks inside the modal confirmation until the timer answers
                    // it, so the timer has to be started first.
                    Tool(form, "btnDelete").PerformClick();
                }
                // The deletion shows in both the container and the services grid.
                Assert.Empty(next.Container.Items);
                Assert.Equal(0, Find<DataGridView>(form, "dgvServices").Rows.Count);
                form.Close();
            }
            // A third manager confirms that the removal was saved to disk.
            Assert.Empty(Build().Container.Items);
        }

        [Fact]
        public void DependencyConfigListsFillingServicesAndKeepsTheChoice()
        {
            var manager = Build();
            // Creates two greeters and one listener, so the choice list can be shown to include
            // only the greeters.
            manager.CreateService("Tests.Greeter", "first", "");
            manager.CreateService("Tests.Greeter", "second", "");
            manager.CreateService("Tests.Listener", "listener", "");
            var storage = Path.Combine(_dir, "Data", "Storage");
            // The component manager keeps its choices in a JSON store of its own under _dir. The
            // restart below reads the same path.
            var components = new ComponentManager(manager.Container, new JsonFileStorage(storage));
            // The dependent is registered and Init is called before the form opens.
            components.AddDependent("Greeter", typeof(IGreeter));
            components.Init();

            using (var form = new FormDepConfig(components, manager.Container))
            {
                form.Show();
                var list = Find<ListBox>(form, "lstServices");
                // Both greeters appear, in creation order, while the listener does not.
                Assert.Equal(new[] { "first", "second" }, list.Items.Cast<ContainerItem>().Select(i => i.Name));
                list.SelectedIndex = 1;
                // Selecting index 1 and pressing Select writes "second" into the first dependent
                // row.
                Find<Button>(form, "btnSelect").PerformClick();
                Assert.Equal("second", Find<DataGridView>(form, "dgvDependents").Rows[0].Cells["colSelected"].Value);
                // OK saves the choice, which the restart below proves.
                Find<Button>(form, "btnOK").PerformClick();
                form.Close();
            }

            var next = Build();
            var restarted = new ComponentManager(next.Container, new JsonFileStorage(storage));
            restarted.AddDependent("Greeter", typeof(IGreeter));
            restarted.Init();
            // After a fresh host and component manager load the saved choice, the component
            // resolves to the second greeter.
            var greeter = restarted.GetComponent<IGreeter>("Greeter");
            Assert.True(greeter.Success, greeter.Message);
            Assert.Equal("second", greeter.Data.ContainerItem.Name);
        }

        [Fact]
        public void DependentWithoutServiceGivesAFailedResult()
        {
            var manager = Build();
            // CreateService returns a result whose data is the new ContainerItem. The cast reaches
            // that item so it can be selected and removed later.
            var greeter = ((IActionResult<ContainerItem>)manager.CreateService("Tests.Greeter", "greeter", "")).Data;
            var storage = new JsonFileStorage(Path.Combine(_dir, "Storage"));
            var components = new ComponentManager(manager.Container, storage);
            components.AddDependent("Greeter", typeof(IGreeter));
            components.AddDependent("Other", typeof(IGreeter));
            components.Init();
            // A registered dependent with no selection gives code -2, and a name never registered
            // gives -1.
            Assert.Equal(-2, components.GetComponent<IGreeter>("Other").Code);
            Assert.Equal(-1, components.GetComponent<IGreeter>("Unknown").Code);

            // A saved choice whose service was deleted leaves the dependent empty after a restart.
            components.Dependents[0].SetSelectedItem(greeter);
            // The choice is saved before the service is removed, so the store still points at the
            // removed id.
            Assert.True(components.Save().Success);
            Assert.True(manager.Remove(greeter.Id).Success);
            // The restart reuses the same storage over a freshly restored container that no longer
            // has the greeter.
            var restarted = new ComponentManager(Build().Container, storage);
            restarted.AddDependent("Greeter", typeof(IGreeter));
            restarted.Init();
            var result = restarted.GetComponent<IGreeter>("Greeter");
            // The stale choice resolves to nothing: code -2 with null data.
            Assert.Equal(-2, result.Code);
            Assert.Null(result.Data);
        }
    }
}
