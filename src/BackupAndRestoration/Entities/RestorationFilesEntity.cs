/*
 * Pairs a file path with a numeric time value, both settable after construction.
 */
namespace BackupAndRestoration.Entities
{
    public class RestorationFilesEntity
    {
        public RestorationFilesEntity()
        {
        }

        public string path { get; set; }
        public long time { get; set; }
    }
}
