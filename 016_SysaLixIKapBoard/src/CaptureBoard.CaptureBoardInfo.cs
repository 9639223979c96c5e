/*
 * Identifies a capture board by index and name, with value equality over both fields, so two infos
 * are equal only when both index and name match.
 */
namespace SysaLix.IKapBoard
{
    public struct CaptureBoardInfo
    {
        public uint Index { get; set; }
        public string Name { get; set; }

        public override int GetHashCode()
        {
            unchecked
            {
                // Inside unchecked, Index * 397 wraps on overflow instead of throwing, and a null
                // Name adds 0.
                return ((int)Index * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }
        public bool Equals(CaptureBoardInfo other)
        {
            return Index == other.Index && Name == other.Name;
        }
        public override bool Equals(object obj)
        {
            return obj is CaptureBoardInfo && Equals((CaptureBoardInfo) obj);
        }
        public static bool operator ==(CaptureBoardInfo c1, CaptureBoardInfo c2) => c1.Equals(c2);
        public static bool operator !=(CaptureBoardInfo c1, CaptureBoardInfo c2) => !c1.Equals(c2);
    }
}
