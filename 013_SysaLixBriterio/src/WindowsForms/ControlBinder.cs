/*
 * Binds WinForms controls to a property of a source object that is picked by a lambda. Each binder
 * compiles the lambda to read the value and resolves its PropertyInfo through GetPropertyInfo,
 * which is used both to write values back and to match change notifications by name. It then
 * pushes the current value into the control. The editable controls write each change back through
 * reflection when the property has a setter, and they are disabled when it has none. When the
 * source implements INotifyPropertyChanged, a handler refreshes the control through Invoke and is
 * unsubscribed when the control's handle is destroyed.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

namespace SysaLix.Briterio.WindowsForms
{
    public static class ControlBinder
    {
        public static void BindCheckBox<T>(this CheckBox ctrl, T source, Expression<Func<T, bool>> propertyExpression)
        {
            var func = propertyExpression.Compile();
            var property = GetPropertyInfo(propertyExpression);

            // Disabling stops the user from changing a value that could not be stored, and the
            // write-back handler still checks CanWrite on its own.
            if (!property.CanWrite)
            {
                ctrl.Enabled = false;
            }
            // The initial value is set before CheckedChanged is hooked, so loading it does not
            // write straight back to the source.
            ctrl.Checked = func(source);

            ctrl.CheckedChanged += (a, b) =>
            {
                // Every change is written to a writable source, including ones made by the refresh
                // below, which then writes back the value just read.
                if (property.CanWrite)
                    property.SetValue(source, ctrl.Checked);
            };

            if (source is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == property.Name)
                    {
                        // Invoke runs the refresh on the control's thread and waits for it, so
                        // PropertyChanged may be raised from a worker thread.
                        ctrl.Invoke(new Action(() =>
                        {
                            ctrl.Checked = func(source);
                        }));
                    }
                }
                // Detaching on HandleDestroyed stops the source from keeping the control reachable
                // and from invoking onto a handle that no longer exists.
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }

        public static void BindTrackBar<T>(this TrackBar ctrl, T source, Expression<Func<T, int>> propertyExpression)
        {
            var func = propertyExpression.Compile();
            var property = GetPropertyInfo(propertyExpression);

            if (!property.CanWrite)
            {
                ctrl.Enabled = false;
            }
            // TrackBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so the
            // range must be set before binding.
            ctrl.Value = func(source);

            ctrl.ValueChanged += (a, b) =>
            {
                if (property.CanWrite)
                    property.SetValue(source, ctrl.Value);
            };

            if (source is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == property.Name)
                    {
                        ctrl.Invoke(new Action(() =>
                        {
                            ctrl.Value = func(source);
                        }));
                    }
                }
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }

        /// <summary>
        /// Stores a float on an integer bar scaled by ratio: with ratio 100, a property of 0.37
        /// shows as 37, and moving the bar to 42 writes 0.42.
        /// </summary>
        public static void BindTrackBar<T>(this TrackBar ctrl, T source, Expression<Func<T, float>> propertyExpression, int ratio)
        {
            var func = propertyExpression.Compile();
            var property = GetPropertyInfo(propertyExpression);

            if (!property.CanWrite)
            {
                ctrl.Enabled = false;
            }
            // The int cast truncates toward zero, so 0.375 with ratio 100 gives 37.5 and lands on
            // 37.
            ctrl.Value = (int)(func(source) * ratio);

            ctrl.ValueChanged += (a, b) =>
            {
                // Casting to float before dividing keeps the fraction, whereas 37 / 100 in integer
                // arithmetic would give 0.
                if (property.CanWrite)
                    property.SetValue(source, (float)ctrl.Value / ratio);
            };

            if (source is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == property.Name)
                    {
                        ctrl.Invoke(new Action(() =>
                        {
                            ctrl.Value = (int)(func(source) * ratio);
                        }));
                    }
                }
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }

        public static void BindValue<T>(this NumericUpDown ctrl, T source, Expression<Func<T, float>> propertyExpression)
        {
            var func = propertyExpression.Compile();
            var property = GetPropertyInfo(propertyExpression);

            if (!property.CanWrite)
            {
                ctrl.Enabled = false;
            }
            // NumericUpDown.Value is range-checked against Minimum and Maximum, so the source
            // value has to fit the range configured beforehand.
            ctrl.Value = (decimal)func(source);

            ctrl.ValueChanged += (a, b) =>
            {
                // Converting the decimal back to float may round values with many digits, since
                // float holds about seven significant digits.
                if (property.CanWrite)
                    property.SetValue(source, (float)ctrl.Value);
            };

            if (source is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == property.Name)
                    {
                        ctrl.Invoke(new Action(() =>
                        {
                            ctrl.Value = (decimal)func(source);
                        }));
                    }
                }
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }

        public static void BindValue<T>(this NumericUpDown ctrl, T source, Expression<Func<T, int>> propertyExpression)
        {
            var func = propertyExpression.Compile();
            var property = GetPropertyInfo(propertyExpression);

            if (!property.CanWrite)
            {
                ctrl.Enabled = false;
            }
            ctrl.Value = (decimal)func(source);

            ctrl.ValueChanged += (a, b) =>
            {
                // The decimal-to-int cast truncates toward zero, so a control showing 2.7 writes
                // 2.
                if (property.CanWrite)
                    property.SetValue(source, (int)ctrl.Value);
            };

            if (source is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == property.Name)
                    {
                        ctrl.Invoke(new Action(() =>
                        {
                            // The int converts implicitly to decimal, so no cast is needed here.
                            ctrl.Value = func(source);
                        }));
                    }
                }
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }

        /// <summary>
        /// One-way only: the label never writes back and is not disabled, so the property may be
        /// read-only. A value-type property reached through this object-typed lambda is boxed,
        /// which GetPropertyInfo's UnaryExpression case unwraps.
        /// </summary>
        public static void BindText<T>(this Label ctrl, T source, Expression<Func<T, object>> propertyExpression)
        {
            var func = propertyExpression.Compile();
            var property = GetPropertyInfo(propertyExpression);

            // The text comes from the value's ToString.
            ctrl.Text = func(source).ToString();

            if (source is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == property.Name)
                    {
                        ctrl.Invoke(new Action(() =>
                        {
                            ctrl.Text = func(source).ToString();
                        }));
                    }
                }
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }

        /// <summary>
        /// A direct access such as x =&gt; x.Enabled has a MemberExpression body. When the value is
        /// converted to the lambda's return type, as with an int property in Func&lt;T, object&gt;,
        /// that body is wrapped in a UnaryExpression. Any other body, such as a method call or
        /// arithmetic, throws NotSupportedException.
        /// </summary>
        private static PropertyInfo GetPropertyInfo<T, T1>(Expression<Func<T, T1>> propertyExpression) => propertyExpression.Body switch
        {
            MemberExpression memberExpression => (PropertyInfo)memberExpression.Member,
            UnaryExpression { Operand: MemberExpression memberExpression } => (PropertyInfo)memberExpression.Member,
            _ => throw new NotSupportedException()
        };

        /// <summary>
        /// One-way binding from a source property to a control property of the same type T. Because
        /// the control lambda is typed on Control, only members declared on Control can be named,
        /// such as c =&gt; c.Enabled.
        /// </summary>
        public static void BindProperty<TSrc, T>(this Control ctrl, Expression<Func<Control, T>> ctrlPropertyExpression, TSrc srcData, Expression<Func<TSrc, T>> srcPropertyExpression)
        {
            var dstProperty = GetPropertyInfo(ctrlPropertyExpression);
            var srcProperty = GetPropertyInfo(srcPropertyExpression);
            var func = srcPropertyExpression.Compile();

            // The control property is set through reflection, so its setter runs just as an
            // assignment would.
            dstProperty.SetValue(ctrl, func(srcData));

            if (srcData is INotifyPropertyChanged notifySource)
            {
                void eventHandler(object sender, PropertyChangedEventArgs args)
                {
                    // A notification for any other property name is ignored.
                    if (args.PropertyName == srcProperty.Name)
                        ctrl.Invoke(new Action(() => dstProperty.SetValue(ctrl, func(srcData))));
                }
                ctrl.HandleDestroyed += (a, b) =>
                {
                    notifySource.PropertyChanged -= eventHandler;
                };
                notifySource.PropertyChanged += eventHandler;
            }
        }
    }
}
