using System.Drawing;

namespace DaldeZo.Core.Score
{
    /// <summary>
    /// Id, display name and colour of one class.
    /// </summary>
    public class YoloLabel
    {
        /// <summary>
        /// The label id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The text label
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Color object based on the Label Color in hex
        /// </summary>
        public Color Color { get; set; }
    }
}
