/*
 * Swaps the values of two same-typed variables passed by reference.
 */
namespace System
{
    public static class ObjectExt
    {
        public static void Exchange<T>(this object obj,ref T obj1, ref T obj2) 
        {
            T obj3 = obj1;
            obj1 = obj2;
            obj2 = obj3;
        }
    }
}
