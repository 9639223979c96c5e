/*
 * Dialog for picking which container service fills each slot of the ComponentManager. The grid
 * shows the manager's slot objects themselves. Picking or clearing a service changes a slot at
 * once, and nothing is stored until OK calls Save. Every other way of closing the dialog calls
 * Init, which reloads the stored choices and undoes any edits.
 */
using SysaLix.Briterio.WindowsForms;
using SysaLix.Service;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace DaldeZo.Common
{
    /// <summary>
    /// 依赖组件配置: lists the component manager's dependents; for the current one, the services of
    /// the container that fill its interface. OK saves the choices; closing otherwise restores the
    /// saved ones.
    /// </summary>
    public partial class FormDepConfig : Form
    {
        private readonly ComponentManager _manager;
        private readonly IServiceContainer _container;

        public FormDepConfig(ComponentManager manager, IServiceContainer container)
        {
            _manager = manager;
            _container = container;
            InitializeComponent();
            // The BindingList is built from a copy of the list taken now. Slots the manager adds
            // later are not shown.
            dgvDependents.DataSource = new BindingList<ComponentDependentContext>(manager.Dependents.ToList());
            // Fills the service list once at start instead of waiting for the first
            // SelectionChanged.
            ShowServices();
        }

        private ComponentDependentContext CurrentDependent => dgvDependents.CurrentRow?.DataBoundItem as ComponentDependentContext;

        private void dgvDependents_SelectionChanged(object sender, EventArgs e)
        {
            ShowServices();
        }

        /// <summary>
        /// The services that fill the current dependent's interface; its chosen one is selected.
        /// </summary>
        private void ShowServices()
        {
            // Cleared first, so the list stays empty when no row is current.
            lstServices.Items.Clear();
            var dependent = CurrentDependent;
            if (dependent == null) return;
            foreach (var item in _container.QueryService(dependent.InterfaceType))
            {
                lstServices.Items.Add(item);
                // Highlights the slot's chosen service only if it compares equal to an item the
                // container returns.
                if (item == dependent.SelectedItem) lstServices.SelectedItem = item;
            }
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // Handles both the Select button and a double-click on the list. It does nothing when
            // no row or no service is selected.
            if (CurrentDependent == null || !(lstServices.SelectedItem is ContainerItem item)) return;
            CurrentDependent.SetSelectedItem(item);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            CurrentDependent?.Clear();
            lstServices.ClearSelected();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Save stores the current choice of every slot, not only the ones that changed.
            var result = _manager.Save();
            if (!result.Success)
            {
                // The dialog stays open, so the user can retry or cancel.
                DialogHelper.Error(result.Message);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // After a failed save or a cancel, this reloads the stored choices, so unsaved edits
            // do not remain in the shared slots.
            if (DialogResult != DialogResult.OK) _manager.Init();
            base.OnFormClosed(e);
        }
    }
}
