namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Space around a thumbnail in pixels.
    /// </summary>
    public struct Padding
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Padding(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public int Horizontal
        {
            get { return this.Left + this.Right; }
        }

        public int Vertical
        {
            get { return this.Top + this.Bottom; }
        }
    }
}
