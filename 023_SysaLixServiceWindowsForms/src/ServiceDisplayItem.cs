/*
 * Wraps a ContainerItem as a bindable row for Windows Forms. It shows the item's fields under
 * localized headings and turns status and start-type values into display text. It raises
 * PropertyChanged when the item reports a status change or a message. If a SynchronizationContext
 * is given, notifications are posted through it; otherwise they fire on the thread that raised the
 * event. Dispose detaches the two handlers the constructor attached.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace SysaLix.Service.WindowsForms {
    public sealed class ServiceDisplayItem : INotifyPropertyChanged, IDisposable {
        private string _message;
        private readonly SynchronizationContext _synchronizationContext;

        [Browsable(false)]
        public ContainerItem ContainerItem { get; }

        [DisplayName("标识符")]
        public string Id => ContainerItem.Id;

        [DisplayName("名称")]
        public string Name => ContainerItem.Name;

        [DisplayName("服务类型")]
        public string ProviderName => ContainerItem.ProviderName;

        [DisplayName("备注")]
        public string Remark => ContainerItem.Remark;

        [DisplayName("状态")]
        public string Status => ContainerItem.Status == ServiceState.Stopped ? "" : ContainerItem.Status == ServiceState.Starting ? "正在启动" :
            ContainerItem.Status == ServiceState.Started ? "正在运行" : ContainerItem.Status == ServiceState.Stopping ? "正在停止" :
            ContainerItem.Status == ServiceState.Error ? "错误" : ContainerItem.Status.ToString();

        [DisplayName("启动类型")]
        public string StartType => ContainerItem.StartType == global::SysaLix.Service.StartType.Automatic ? "自动启动" : ContainerItem.StartType == global::SysaLix.Service.StartType.Manual
            ? "手动" : ContainerItem.StartType == global::SysaLix.Service.StartType.Disabled ? "已禁用" : ContainerItem.StartType.ToString();

        [DisplayName("消息")]
        public string Message => _message;

        public ServiceDisplayItem(ContainerItem item, SynchronizationContext synchronizationContext) {
            _synchronizationContext = synchronizationContext;
            ContainerItem = item;
            ContainerItem.StatusChanged += OnServiceStatusChanged;
            ContainerItem.Message += OnMessage;
        }

        private void OnMessage(object sender, MessageEventArgs e) {
            // Only the latest message is kept, so each new message replaces the previous one.
            _message = $"[{e.Message.Time:yyyy-MM-dd HH:mm:ss.fff}] {e.Message.Content}";
            OnPropertyChanged(nameof(Message));
        }

        private void OnServiceStatusChanged(object sender, StateEventArgs e) {
            OnPropertyChanged(nameof(Status));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName = null) {
            // The handler is checked again inside the posted callback because subscribers may
            // leave before it runs.
            if (PropertyChanged == null) return;
            if (_synchronizationContext == null) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            else _synchronizationContext.Post(_ => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)), null);
        }

        /// <summary>
        /// Only unsubscribes, so the wrapped item stops referencing this wrapper; the item itself
        /// stays alive.
        /// </summary>
        public void Dispose() {
            ContainerItem.StatusChanged -= OnServiceStatusChanged;
            ContainerItem.Message -= OnMessage;
        }
    }
}
