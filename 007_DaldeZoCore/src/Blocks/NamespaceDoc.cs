namespace DaldeZo.Core.Blocks
{
    /// <summary>
    /// Declares the namespace that parts of the programs import; they use no type of it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
