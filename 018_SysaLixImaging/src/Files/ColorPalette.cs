/*
 * Stores a colour for each index value, kept sorted by index.
 */
using System;
using System.Collections.Generic;

namespace SysaLix.Imaging.Files
{
    public class ColorPalette<TIndex, TColor> where TIndex : unmanaged, IComparable<TIndex> where TColor : unmanaged, IPixel
    {
        private readonly SortedDictionary<TIndex, TColor> _palette;

        public ColorPalette()
        {
            _palette = new SortedDictionary<TIndex, TColor>();
        }
        public TColor this[TIndex index]
        {
            // Only the first assignment to an index is kept. Later sets for the same index are
            // silently ignored, and reading an index that was never set throws.
            set
            {
                if (!_palette.ContainsKey(index))
                {
                    _palette.Add(index, value);
                }
            }
            get
            {
                return _palette[index];
            }
        }
    }
}
