namespace DaldeZo.Common.Material;

/// <summary>
/// 杂项
/// </summary>
public class MiscParams
{

}
