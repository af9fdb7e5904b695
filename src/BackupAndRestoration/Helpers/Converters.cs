/*
 * Converts byte counts between binary size units, where each step up divides by 1024. It also
 * converts between DateTime values and millisecond counts since the Unix epoch, including
 * hex-encoded Windows file times.
 */
using System;
using BackupAndRestoration.NativeCode;

namespace BackupAndRestoration.Helpers
{
    public static class ByteConverter
    {
        /// <summary>
        /// Picks the converter for the requested unit and returns a fractional count. For example,
        /// 1572864 bytes as MB is 1572864 / 1024 / 1024 = 1.5. An enum value with no case yields
        /// 0.0.
        /// </summary>
        public static double ConvertBytes(double bytes, BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations.FileSizes convertTo)
        {
            double retVal = 0.0;
            switch (convertTo)
            {
                case BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations.FileSizes.Bytes:
                    retVal = bytes;
                    break;
                case BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations.FileSizes.KB:
                    retVal = ConvertBytesToKB(bytes);
                    break;
                case BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations.FileSizes.MB:
                    retVal = ConvertBytesToMB(bytes);
                    break;
                case BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations.FileSizes.GB:
                    retVal = ConvertBytesToGB(bytes);
                    break;
                case BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations.FileSizes.TB:
                    retVal = ConvertBytesToTB(bytes);
                    break;
                default:
                    retVal = 0.0;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Each larger unit chains through the smaller one, so GB is bytes / 1024 / 1024 / 1024.
        /// The ToBytes methods multiply back the same way.
        /// </summary>
        public static double ConvertBytesToKB(double bytes)
        {
            return bytes / 1024;
        }

        public static double ConvertBytesToMB(double bytes)
        {
            return ConvertBytesToKB(bytes) / 1024;
        }

        public static double ConvertBytesToGB(double bytes)
        {
            return ConvertBytesToMB(bytes) / 1024;
        }

        public static double ConvertBytesToTB(double bytes)
        {
            return ConvertBytesToGB(bytes) / 1024;
        }

        public static double ConvertKBToBytes(double kb)
        {
            return kb * 1024;
        }

        public static double ConvertMBToBytes(double mb)
        {
            return ConvertKBToBytes(mb) * 1024;
        }

        public static double ConvertGBToBytes(double gb)
        {
            return ConvertMBToBytes(gb) * 1024;
        }
    }

      public static class EpochConverter
      {
            /// <summary>
            /// Base for every millisecond count here. Its Kind is Unspecified, and the subtractions
            /// below compare ticks only.
            /// </summary>
            static DateTime unixEpoch = new DateTime(1970, 1, 1);
            public static long ConvertHexToLong(string s)
            {
                DateTime dt = ConvertHexReadableDate(s);
                // Turns the hex file time into milliseconds since the epoch, rounded down to whole
                // milliseconds.
                return Convert.ToInt64(Math.Floor((dt - unixEpoch).TotalMilliseconds));
            }

            public static DateTime ConvertHexReadableDate(string s)
            {
                long i = 0;
                // Text that isn't valid hex falls back to default(DateTime) rather than throwing.
                if (!long.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out i))
                {
                    return default(DateTime);
                }
                // The parsed number is read as a Windows file time (100-nanosecond ticks from the
                // file-time origin), which gives a UTC value.
                return  DateTime.FromFileTimeUtc(i);
            }


            public static long ConvertDateTimeToLong(DateTime dt)
            {
                // Converts to UTC first, so local and UTC inputs for the same instant give the
                // same count.
                return Convert.ToInt64(Math.Floor((dt.ToUniversalTime() - unixEpoch).TotalMilliseconds));
            }

            public static DateTime ConvertLongToDateTime(long l)
            {
                // Reverses ConvertDateTimeToLong, but the returned value has Kind Unspecified, not
                // Utc.
                return unixEpoch.AddMilliseconds(l);
            }
      }
}
