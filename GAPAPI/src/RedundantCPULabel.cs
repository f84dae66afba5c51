namespace GAPAPI
{
    /// <summary>Which CPU of a redundant pair is shown in the left column.</summary>
    public enum RedundantCPULabel
    {
        Left = 0,
        Right = 1
    }
}
