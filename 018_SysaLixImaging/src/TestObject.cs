/*
 * Declares an empty public class with no fields, methods or constructors.
 */
using System.Collections.Concurrent;

namespace SysaLix.Imaging
{
    public class TestObject
    {
    }
}
