/*
 * Lets a KnownFormat compute a row stride by converting it to PixelFormatInfo.
 */
namespace SysaLix.Imaging
{
    public static class KnownFormatExt
    {
        public static int GetStride(this KnownFormat knownFormat, int width, bool aligned)
        {
            return ((PixelFormatInfo)knownFormat).GetStride(width, aligned);
        }
    }
}
