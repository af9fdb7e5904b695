namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// A backup that the BAR driver reported
    /// </summary>
    public interface IBackupEntity
    {
    }
}
