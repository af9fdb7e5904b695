using static BackupAndRestoration.Globals.Enumerations;
using System;
using System.Collections.Generic;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// Base generic recognizer for a policy 
    /// (for example: recognizes user specific folders/Disinfection policy/...)
    /// </summary>
    /// <typeparam name="T">Type for the detecing rank and other properties</typeparam>
    public abstract class BaseDetectionPolicy<T>
    {
        /// <summary>
        /// C'tor
        /// </summary>
        public BaseDetectionPolicy(int maxValue, DetectionMode mode)
        {
            MaxValueFromPolicy = maxValue;
            Mode = mode;
            RangeRanks = new List<T>();
            // SetDefaultRangeRanks runs here, before any derived constructor body. Overrides may
            // rely only on MaxValueFromPolicy, Mode and RangeRanks, not on members the subclass
            // constructor sets.
            SetDefaultRangeRanks();
        }

        protected abstract void SetDefaultRangeRanks();

        public int MaxValueFromPolicy { get; set; }
        public DetectionMode Mode { get; set; }
        public List<T> RangeRanks { get; set; }

    }
}
