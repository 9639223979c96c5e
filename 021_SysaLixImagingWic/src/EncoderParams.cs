using Vortice.WIC;

namespace SysaLix.Imaging.Wic
{
    /// <summary>
    /// Represent encoder params.
    /// </summary>
    public abstract class EncoderParams
    {
        /// <summary>
        /// Initialize property bag.
        /// </summary>
        internal abstract void InitPropertyBag(SharpGen.Runtime.Win32.IPropertyBag2 propertyBag);
    }

    /// <summary>
    /// Represent Jpeg encoder params
    /// </summary>
    public class JpegParams : EncoderParams
    {
        /// <summary>
        /// Default jpeg params
        /// </summary>
        public static readonly JpegParams Default = new JpegParams();

        /// <summary>
        /// Image quality for the image.
        /// </summary>
        public float ImageQuality { get; set; } = 0.90f;

        /// <summary>
        /// Initialize a Jpeg encoder with default image quality.
        /// </summary>
        public JpegParams()
        {

        }

        /// <summary>
        /// Initialize a Jpeg encoder with the specified image quality.
        /// </summary>
        /// <param name="imageQuality"></param>
        public JpegParams(float imageQuality)
        {
            ImageQuality = imageQuality;
        }

        /// <summary>
        /// Writes the quality under the WIC option name "ImageQuality"; the encoder reads it when
        /// the frame is initialized, so the bag must be filled before Initialize.
        /// </summary>
        internal override void InitPropertyBag(SharpGen.Runtime.Win32.IPropertyBag2 propertyBag)
        {
            // The value is passed unchecked; WIC takes JPEG quality in the range 0 to 1, so 0.90
            // means 90 percent.
            propertyBag.Set("ImageQuality", ImageQuality);
        }

        /// <summary>
        /// Set image quality
        /// </summary>
        public JpegParams SetImageQuality(float imageQuality)
        {
            // Returns the same instance so calls can be chained; note this also mutates Default if
            // called on it.
            ImageQuality = imageQuality;
            return this;
        }
    }

    /// <summary>
    /// Represent Tiff encoder params
    /// </summary>
    public class TiffParams : EncoderParams
    {
        /// <summary>
        /// Represent defalt tiff params
        /// </summary>
        public static readonly TiffParams Default = new TiffParams();

        /// <summary>
        /// Initialize TiffParams
        /// </summary>
        public TiffParams() { }

        /// <summary>
        /// Specify the amount of compression.
        /// </summary>
        public float CompressionQuality { get; set; }

        /// <summary>
        /// Gets or sets compression type.
        /// </summary>
        public TiffCompressionOption TiffCompressionMethod { get; set; }

        /// <summary>
        /// Both options are always written, even when left at their defaults of 0 and the first
        /// TiffCompressionOption value.
        /// </summary>
        internal override void InitPropertyBag(SharpGen.Runtime.Win32.IPropertyBag2 propertyBag)
        {
            // CompressionQuality is a 0 to 1 value in WIC; it only matters for compression methods
            // that use it.
            propertyBag.Set("CompressionQuality", CompressionQuality);
            propertyBag.Set("TiffCompressionMethod", TiffCompressionMethod);
        }

        /// <summary>
        /// Set compression quality
        /// </summary>
        public TiffParams SetCompressionQuality(float compressionQuality)
        {
            // Returns this for chaining; calling it on Default changes every later save that uses
            // Default.
            CompressionQuality = compressionQuality;
            return this;
        }

        /// <summary>
        /// Set compression method.
        /// </summary>
        public TiffParams SetTiffCompressionOption(TiffCompressionOption tiffCompressionMethod)
        {
            TiffCompressionMethod = tiffCompressionMethod;
            return this;
        }
    }
}
