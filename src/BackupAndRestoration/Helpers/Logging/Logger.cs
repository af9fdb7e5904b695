using BackupAndRestoration.Globals;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;

namespace BackupAndRestoration.Helpers.Logging
{
    public enum LogLevel { All = 0, Debug = 1, Info = 2, Warn = 3, Error = 4, Crit = 5 }
    public enum LogDestination { None = 0, LocalFile = 1, Console = 2 }

}
