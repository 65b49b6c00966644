namespace PDF_ForceCreator.Utilities
{
    /// <summary>
    /// Outcome of fetching or printing one document, stored in the STATUS of its row: Success (1) is read as
    /// done and Failed (2) as failed, the same values as clsTools.QueStatus.
    /// </summary>
    public enum UploadStatus : int
    {
        Success = 1,
        Failed = 2,
    }
}
