/*
 * Attribute, allowed only on properties, that carries a single integer order set once in its
 * constructor.
 */
namespace SysaLix.Briterio.PropertyConvertor
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            this.Order = order;
        }

        public int Order { get; }
    }
}
