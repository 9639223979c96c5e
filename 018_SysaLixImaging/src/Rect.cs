using System;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 整数矩形（可变结构）。L、T、R、B 为左、上、右、下边；R、B 不含在矩形内。
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static Rect FromLTRB(int left, int top, int right, int bottom) => new Rect(left, top, right - left, bottom - top);

        public int L => X;
        public int T => Y;
        public int R => X + Width;
        public int B => Y + Height;

        public bool IsEmpty => Width <= 0 || Height <= 0;

        /// <summary>
        /// 将本矩形改为与 other 的交集并返回它；不相交时为空矩形（0,0,0,0）
        /// </summary>
        public Rect Intersect(Rect other)
        {
            int l = Math.Max(L, other.L);
            int t = Math.Max(T, other.T);
            int r = Math.Min(R, other.R);
            int b = Math.Min(B, other.B);
            this = r > l && b > t ? FromLTRB(l, t, r, b) : default;
            return this;
        }

        /// <summary>
        /// 按 height 行数自上而下切分，最后一块取剩余行
        /// </summary>
        public Rect[] SliceY(int height)
        {
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
            int count = (Height + height - 1) / height;
            var result = new Rect[count];
            for (int i = 0; i < count; i++)
            {
                int y = Y + i * height;
                result[i] = new Rect(X, y, Width, Math.Min(height, B - y));
            }
            return result;
        }

        public bool Equals(Rect other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        public override bool Equals(object obj) => obj is Rect other && Equals(other);
        public override int GetHashCode() => ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height;
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
    }

    /// <summary>
    /// 整数点
    /// </summary>
    [Serializable]
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => $"{{X={X},Y={Y}}}";
    }
}
