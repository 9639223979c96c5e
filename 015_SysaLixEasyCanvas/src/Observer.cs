/*
 * Forwards chosen property changes of a source object to a callback, together with a paired target
 * object. The constructor subscribes to the source's PropertyChanged event. Each event whose
 * property name is in the given list invokes Action with the source, the target and the name.
 * Dispose removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SysaLix.EasyCanvas
{
    public class Observer<TSrc,TDst>:IDisposable where TSrc:INotifyPropertyChanged
    {
        private readonly TSrc _src;
        private readonly TDst _dst;
        private readonly string[] _propertyNames;

        public Action<TSrc,TDst,string> Action { get; set; }
        public Observer(TSrc src, TDst obj,params string[] propertyNames)
        {
            _src = src;
            _dst = obj;
            _src.PropertyChanged += Src_PropertyChanged;
            _propertyNames = propertyNames;
        }

        private void Src_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Action == null || _propertyNames == null)
            {
                return;
            }
            // A null PropertyName matches only if null was among the listed names, and an empty
            // list matches nothing.
            if (_propertyNames.Any(d => d == e.PropertyName))
            {
                Action.Invoke(_src, _dst, e.PropertyName);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _src.PropertyChanged -= Src_PropertyChanged;
        }
    }
}
