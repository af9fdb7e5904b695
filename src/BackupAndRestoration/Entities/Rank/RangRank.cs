using BackupAndRestoration.Extensions;
using BackupAndRestoration.Helpers.Logging;
using System;

namespace BackupAndRestoration.Entities.Rank
{
    /// <summary>
    /// Represent a range and its matched rank - 
    /// (10-20 => 4) it means that any value between 10-20 (close range) 
    /// its matched with a rank 4 
    /// </summary>
    /// <typeparam name="T">Rank type</typeparam>
    public class RangRank<T>
    {
        /// <summary>
        /// Default C'tor
        /// </summary>
        public RangRank()
        {

        }

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="tMin">Minumum value for the range</param>
        /// <param name="tMax">Maximum value for the range</param>
        /// <param name="rank">Rank for the range</param>
        public RangRank(int tMin, int tMax, T rank)
        {
            this.Range = new Range<int>(tMin, tMax);
            this.Rank = rank;
        }
        /// <summary>
        /// Very primitive way to parse string ranks to RangeRank<int> - 
        /// converting Ranks from according model to RangeRank<int>...
        /// </summary>
        /// <param name="strRange">Example: 10-20:10;
        ///                                 10-20 will be handled as Range 
        ///                                 10 will be handled as Tag (rank)
        /// </param>
        /// <returns>True is the operation succeeded</returns>
        public bool Set(string strRange)
        {
            if (string.IsNullOrEmpty(strRange))
                return false;

            bool retVal;

            try
            {
                // Only the first two ':' parts are used; text after a second ':' is ignored.
                var items = strRange.Split(':');
                // "10-20:4" gives Range 10..20. Bounds split on every '-', so a negative bound
                // like "-5-10" fails to parse and Set returns false.
                Range = new Range<int>(int.Parse(items[0].Split('-')[0]), int.Parse(items[0].Split('-')[1]));
                // Range is already replaced, so a failed rank conversion leaves the new Range with
                // the old Rank.
                Rank = items[1].GetValue<T>();
                retVal = true;
            }
            catch (Exception ex)
            {
                // Parse failures are logged and reported as false, never thrown.
                Logger.Instance.Log(LogLevel.Error, typeof(RangRank<T>), "Set method is failed...", ex);
                retVal = false;
            }


            return retVal;
        }

        public Range<int> Range { get; set; }
        public T Rank { get; set; }
    }
}
