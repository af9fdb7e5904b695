using System;

namespace BackupAndRestoration.Entities
{
    /// <summary>
    /// Arguments of a detection event
    /// </summary>
    public class DetectEventArgs : EventArgs
    {
    }
}
