/*
 * Holds one role dependency's fixed details, copied from a RoleDependent, together with the
 * container item currently chosen to fill it. A selection is made either by id, which is looked up
 * through the injected IServiceContainer, or by passing an item directly, and Clear resets it.
 * SelectedId and SelectedName raise PropertyChanged when their value changes, but SelectedItem
 * does not.
 */
using SysaLix.Service;
using System;
using System.ComponentModel;

namespace DaldeZo.Common
{
    /// <summary>
    /// 模块依赖上下文
    /// </summary>
    public sealed class ComponentDependentContext : INotifyPropertyChanged
    {
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Type InterfaceType { get; }

        private string _selectedName;
        private string _selectedId;

        public string SelectedId
        {
            get => _selectedId;
            // Comparing before assigning means no event is raised when the same value is set
            // again.
            private set
            {
                if (value == _selectedId)
                    return;
                _selectedId = value;
                OnPropertyChanged();
            }
        }

        public string SelectedName
        {
            get => _selectedName;
            private set
            {
                if (value == _selectedName)
                    return;
                _selectedName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Listeners are not notified of this property, only of the id and name changes made
        /// alongside it.
        /// </summary>
        public ContainerItem SelectedItem { get; private set; }

        private readonly IServiceContainer _container;

        public ComponentDependentContext(RoleDependent dependent, IServiceContainer container)
        {
            Id = dependent.Id;
            Name = dependent.Name;
            Description = dependent.Description;
            InterfaceType = dependent.RoleInterfaceType;
            _container = container;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetSelectedId(string selectedItemId)
        {
            // A blank id or a failed lookup leaves the current selection as it was; neither clears
            // it.
            if (String.IsNullOrWhiteSpace(selectedItemId))
                return;
            var getResult = _container.GetService(selectedItemId);
            if(getResult.Success)
            {
                SelectedId = getResult.Data.Id;
                SelectedName = getResult.Data.Name;
                SelectedItem = getResult.Data;
            }
        }

        /// <summary>
        /// Assigns directly without asking the container, so the item is not checked against it.
        /// </summary>
        public void SetSelectedItem(ContainerItem selectedItem)
        {
            SelectedId = selectedItem.Id;
            SelectedName = selectedItem.Name;
            SelectedItem = selectedItem;
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name, such as "SelectedId".
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Clear()
        {
            // Empty strings, not null, mark no selection.
            SelectedName = "";
            SelectedId = "";
            SelectedItem = null;
        }
    }
}
