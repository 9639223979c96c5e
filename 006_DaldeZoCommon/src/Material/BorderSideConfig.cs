/*
 * Pairs a BoardSide with an Enabled flag, initially true, and a display label: one for Front,
 * another for every other side.
 */
using DaldeZo.Common.Dto;

namespace DaldeZo.Common.Material
{
    public class BorderSideConfig
    {
        public BoardSide BoardSide { get; set; }

        public string Name => BoardSide == BoardSide.Front ? "正面" : "背面";

        public bool Enabled { get; set; } = true;

        public BorderSideConfig(BoardSide boardSide)
        {
            BoardSide = boardSide;
        }

        /// <summary>
        /// Leaves BoardSide at its enum default.
        /// </summary>
        public BorderSideConfig()
        {
        }
    }
}
