/*
 * Holds a count paired with a process name, with no behavior.
 */
namespace BackupAndRestoration.SystemInternalProcedures
{
    public class MaxValue
    {
        public int count { get; set; }
        public string process { get; set; }
    }
}
