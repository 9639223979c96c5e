namespace DaldeZo.Common.Material
{
    //图像扫描配置项
    public class ScanImageSettings
    {
    }
}
