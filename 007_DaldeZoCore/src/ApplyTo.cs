/*
 * Three-way choice of where something applies, with None as the zero default.
 */
namespace DaldeZo.Core
{
    public enum ApplyTo
    {
        None = 0,
        Current = 1,
        MaterialLib = 2,
    }
}
