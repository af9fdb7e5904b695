namespace BackupAndRestoration.SystemInternalProcedures
{
    /// <summary>
    /// Statistics of the backed up files of one extension
    /// </summary>
    public struct FileExtensionData
    {
        /// <summary>
        /// Count is the number of backed-up files with this extension, and TotalSize is their
        /// combined size.
        /// </summary>
        public ulong Count { get; set; }
        public ulong TotalSize { get; set; }
    }
}
