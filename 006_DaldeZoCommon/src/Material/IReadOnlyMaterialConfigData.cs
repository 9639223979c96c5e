namespace DaldeZo.Common.Material
{
    /// <summary>
    /// The names that identify a material layer's settings, without the means to change them.
    /// </summary>
    public interface IReadOnlyMaterialConfigData
    {
        string MaterialName { get; }
        string LayerName { get; }
        string FullName { get; }
    }
}
