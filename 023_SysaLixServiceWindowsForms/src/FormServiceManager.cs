/*
 * Mirrors a ServiceManager in a form. At construction the provider grid and service grid are
 * filled from the manager's registry and container, and afterwards the container's install and
 * uninstall events keep the service list in step. Every change of the current service row goes
 * through ShowSelected. It rebinds the start type box, property grid, dependency grid and message
 * list to that service, and moves the Message subscription from the previously shown service to
 * it. Button handlers act on the shown service and report failed results in dialogs. Closing the
 * form detaches every handler it attached and disposes the remaining rows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Briterio.WindowsForms;

namespace SysaLix.Service.WindowsForms
{
    /// <summary>
    /// 服务管理窗口: lists the service providers and the installed services; creates a service
    /// from a provider, edits its config, assigns its dependencies, starts, stops and deletes it.
    /// Everything is kept by the manager's storages, so the next start restores it.
    /// </summary>
    public partial class FormServiceManager : Form
    {
        /// <summary>
        /// The start types in the order of the start type box, with the texts the service rows use.
        /// </summary>
        private static readonly StartType[] StartTypes = { StartType.Auto, StartType.Manual, StartType.Disable };
        /// <summary>
        /// Parallel to StartTypes: index i of the start type box means StartTypes[i], so both
        /// arrays and the box items must keep the same order.
        /// </summary>
        private static readonly string[] StartTypeTexts = { "自动启动", "手动", "已禁用" };

        private readonly ServiceManager _manager;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly BindingList<ProviderDisplayItem> _providers = new BindingList<ProviderDisplayItem>();
        private readonly BindingList<ServiceDisplayItem> _services = new BindingList<ServiceDisplayItem>();
        private readonly BindingList<ServiceDepItem> _deps = new BindingList<ServiceDepItem>();
        /// <summary>
        /// The service whose details are shown and whose Message event is subscribed. It is kept
        /// apart from the grid's current row so ShowSelected can tell whether the selection really
        /// changed and unsubscribe the old service.
        /// </summary>
        private ContainerItem _selected;
        /// <summary>
        /// Set while ShowSelected moves the start type box, so that showing a service does not run
        /// cmbStartType_SelectedIndexChanged and save its start type again.
        /// </summary>
        private bool _updating;

        public FormServiceManager(ServiceManager manager)
        {
            _manager = manager;
            InitializeComponent();
            // Rows raise their changes from service threads; they are posted onto this form's thread.
            _synchronizationContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            cmbStartType.Items.AddRange(StartTypeTexts);

            foreach (var provider in manager.Registry.Providers)
            {
                _providers.Add(new ProviderDisplayItem(provider));
            }
            foreach (var item in manager.Container.Items)
            {
                _services.Add(new ServiceDisplayItem(item, _synchronizationContext));
            }
            dgvProviders.DataSource = _providers;
            dgvServices.DataSource = _services;
            dgvDeps.DataSource = _deps;

            // Both handlers are removed in OnFormClosed; until then the container holds references
            // to this form.
            manager.Container.ServiceInstall += OnServiceInstall;
            manager.Container.ServiceUninstall += OnServiceUninstall;
            // Forced because at construction both _selected and CurrentService can be null, and
            // the early return would then skip setting the buttons' enabled state.
            ShowSelected(true);
        }

        /// <summary>
        /// Null when the grid has no current row or its bound item is not a ServiceDisplayItem.
        /// </summary>
        private ContainerItem CurrentService => (dgvServices.CurrentRow?.DataBoundItem as ServiceDisplayItem)?.ContainerItem;

        private void OnServiceInstall(object sender, ContainerItem e)
        {
            _services.Add(new ServiceDisplayItem(e, _synchronizationContext));
            // A newly installed service becomes the current row, so it is shown at once.
            SelectService(e);
        }

        private void OnServiceUninstall(object sender, ContainerItem e)
        {
            // Rows are matched to the uninstalled item by reference; an item without a row is
            // ignored.
            var row = _services.FirstOrDefault(d => d.ContainerItem == e);
            if (row == null) return;
            _services.Remove(row);
            // The removed row is disposed here, as OnFormClosed does for the rows still listed.
            row.Dispose();
        }

        private void SelectService(ContainerItem item)
        {
            foreach (DataGridViewRow row in dgvServices.Rows)
            {
                if ((row.DataBoundItem as ServiceDisplayItem)?.ContainerItem != item) continue;
                // Moving the current cell can raise SelectionChanged. The ShowSelected call after
                // the loop covers the case where it was not raised; when it was, the item already
                // equals _selected and the call returns early.
                dgvServices.CurrentCell = row.Cells[0];
                break;
            }
            ShowSelected();
        }

        private void dgvServices_SelectionChanged(object sender, EventArgs e)
        {
            ShowSelected();
        }

        /// <summary>
        /// Shows the config, dependencies, start type and messages of the current service.
        /// </summary>
        private void ShowSelected(bool force = false)
        {
            var item = CurrentService;
            // Repeated SelectionChanged events for the same service do nothing unless forced.
            if (item == _selected && !force) return;
            // Unsubscribe first so messages of the previous service no longer reach the list.
            if (_selected != null) _selected.Message -= OnSelectedMessage;
            _selected = item;

            _updating = true;
            // A start type missing from StartTypes gives IndexOf -1, which leaves the box empty.
            cmbStartType.SelectedIndex = item == null ? -1 : Array.IndexOf(StartTypes, item.StartType);
            _updating = false;
            // The grid only shows a config object when the instance implements IConfigurable;
            // otherwise null clears it.
            propertyGrid.SelectedObject = (item?.ServiceInstance as IConfigurable)?.GetConfigData();
            ShowDependencies();

            lstMessages.Items.Clear();
            if (item != null)
            {
                // Existing messages are copied out first; later ones arrive through the Message
                // subscription below.
                foreach (var message in item.Messages.ToArray())
                {
                    lstMessages.Items.Add(FormatMessage(message));
                }
                item.Message += OnSelectedMessage;
            }

            // All service actions are enabled only while a service is shown.
            btnStart.Enabled = btnStop.Enabled = btnDelete.Enabled = btnControlPanel.Enabled =
                cmbStartType.Enabled = btnSaveConfig.Enabled = item != null;
        }

        private void ShowDependencies()
        {
            // The list is rebuilt from the shown service's DependentContext every time.
            _deps.Clear();
            if (_selected != null)
            {
                foreach (var dep in _selected.DependentContext.Items)
                {
                    _deps.Add(new ServiceDepItem(_selected, dep));
                }
            }
            // The candidate box follows the dependency row that is current after the rebuild.
            ShowDependencyCandidates();
        }

        /// <summary>
        /// The services that fill the current dependency's role interface; the assigned one is
        /// selected.
        /// </summary>
        private void ShowDependencyCandidates()
        {
            // Clearing the items also resets the selection, so a dependency with no assigned
            // service shows nothing selected.
            cmbDepService.Items.Clear();
            var dep = (dgvDeps.CurrentRow?.DataBoundItem as ServiceDepItem)?.DependencyInfo;
            if (dep != null)
            {
                foreach (var candidate in _manager.Container.QueryService(dep.RoleInterfaceType))
                {
                    // The shown service itself is never offered, so it cannot be made its own
                    // dependency.
                    if (candidate == _selected) continue;
                    cmbDepService.Items.Add(candidate);
                    if (candidate == dep.DependentService) cmbDepService.SelectedIndex = cmbDepService.Items.Count - 1;
                }
            }
            btnSetDep.Enabled = dep != null;
        }

        private void dgvDeps_SelectionChanged(object sender, EventArgs e)
        {
            ShowDependencyCandidates();
        }

        private void btnSetDep_Click(object sender, EventArgs e)
        {
            var dep = (dgvDeps.CurrentRow?.DataBoundItem as ServiceDepItem)?.DependencyInfo;
            var choice = cmbDepService.SelectedItem as ContainerItem;
            // Nothing happens without a shown service and a dependency row; a missing choice is
            // reported instead.
            if (_selected == null || dep == null) return;
            if (choice == null)
            {
                DialogHelper.Alert("请选择依赖的服务");
                return;
            }
            var result = _selected.SetRoleDependent(dep.Id, choice);
            // A failed assignment is reported, but the list is still rebuilt below.
            if (!result.Success) DialogHelper.Error(result.Message);
            // The rebuild moves the current row, so its index is remembered and restored while
            // still in range, for example index 2 of 3 rows again selects the third row.
            var index = dgvDeps.CurrentRow?.Index ?? 0;
            ShowDependencies();
            if (index < dgvDeps.Rows.Count) dgvDeps.CurrentCell = dgvDeps.Rows[index].Cells[0];
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            var provider = dgvProviders.CurrentRow?.DataBoundItem as ProviderDisplayItem;
            if (provider == null)
            {
                DialogHelper.Alert("请选择服务类型");
                return;
            }
            var name = txtName.Text.Trim();
            if (name.Length == 0)
            {
                DialogHelper.Alert("请输入服务名称");
                return;
            }
            // The new row comes through the container's ServiceInstall event.
            var result = _manager.CreateService(provider.Id, name, txtRemark.Text.Trim());
            if (!result.Success)
            {
                DialogHelper.Error(result.Message);
                return;
            }
            // The inputs are cleared only on success, so a rejected name can be corrected.
            txtName.Clear();
            txtRemark.Clear();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // With nothing shown the result is null and no dialog appears.
            var result = _selected?.Start();
            if (result != null && !result.Success) DialogHelper.Error(result.Message);
        }

        /// <summary>
        /// Stopping waits for the service's work to end, so it runs off the form's thread.
        /// </summary>
        private async void btnStop_Click(object sender, EventArgs e)
        {
            if (_selected == null) return;
            // The await resumes on the form's thread, so the dialog below is shown from it.
            var result = await _selected.StopAsync();
            if (!result.Success) DialogHelper.Error(result.Message);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            var item = _selected;
            if (item == null || !DialogHelper.Confirm($"删除服务[{item.Name}]?")) return;
            // The row disappears through the ServiceUninstall event, not here.
            var result = _manager.Remove(item.Id);
            if (!result.Success) DialogHelper.Error(result.Message);
        }

        private void cmbStartType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips programmatic changes, no service, and a cleared box.
            if (_updating || _selected == null || cmbStartType.SelectedIndex < 0) return;
            _selected.MetaData.StartType = StartTypes[cmbStartType.SelectedIndex];
            var result = _selected.MetaData.Save();
            if (!result.Success) DialogHelper.Error(result.Message);
            var row = _services.FirstOrDefault(d => d.ContainerItem == _selected);
            // ResetItem makes the grid re-read that row's values after the start type change.
            if (row != null) _services.ResetItem(_services.IndexOf(row));
        }

        /// <summary>
        /// The grid edits the service's config object itself; this stores it and applies it.
        /// </summary>
        private void btnSaveConfig_Click(object sender, EventArgs e)
        {
            if (_selected == null) return;
            var result = _selected.SaveConfig();
            // The config is applied only after it has been stored; the first failure is the one
            // reported.
            if (result.Success) result = _selected.ApplyConfigData();
            if (!result.Success) DialogHelper.Error(result.Message);
        }

        private void btnControlPanel_Click(object sender, EventArgs e)
        {
            var result = _selected?.ShowControlPanel();
            // Control panel failures are shown as an alert rather than an error.
            if (result != null && !result.Success) DialogHelper.Alert(result.Message);
        }

        private void OnSelectedMessage(object sender, MessageEventArgs e)
        {
            // Formatted on the raising thread, then posted to the form's thread.
            var text = FormatMessage(e.Message);
            _synchronizationContext.Post(_ =>
            {
                // The form may be closed, or another service shown, by the time the post runs, so
                // both are checked there.
                if (!IsDisposed && sender == _selected) lstMessages.Items.Add(text);
            }, null);
        }

        private static string FormatMessage(LogMessage message)
        {
            // Date and 24-hour time down to milliseconds in brackets, then the message content.
            return $"[{message.Time:yyyy-MM-dd HH:mm:ss.fff}] {message.Content}";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _manager.Container.ServiceInstall -= OnServiceInstall;
            _manager.Container.ServiceUninstall -= OnServiceUninstall;
            // The shown service's Message subscription is the only one still held.
            if (_selected != null) _selected.Message -= OnSelectedMessage;
            foreach (var row in _services)
            {
                row.Dispose();
            }
            base.OnFormClosed(e);
        }
    }
}
