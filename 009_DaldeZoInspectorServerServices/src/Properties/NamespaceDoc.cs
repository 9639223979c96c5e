namespace DaldeZo.InspectorServer.Properties
{
    /// <summary>
    /// Declares the namespace that parts of the program import; they use no type of it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
