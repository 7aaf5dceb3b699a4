namespace Melvezo
{
    /// <summary>
    /// A range on the List2D grid in float coordinates; y grows downward, so up is the smaller y.
    /// </summary>
    public struct RectF
    {
        public float left;
        public float up;
        public float right;
        public float down;
    }

    /// <summary>
    /// A range on the List2D grid in cell indices; y grows downward, so up is the smaller y.
    /// </summary>
    public struct RectI
    {
        public int left;
        public int up;
        public int right;
        public int down;
    }
}
