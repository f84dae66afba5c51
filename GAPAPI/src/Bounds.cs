namespace GAPAPI
{
    /// <summary>Position and size of a block on its sheet.</summary>
    public class Bounds
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
