/*
 * Defines contracts for detection components. IDetection<T> takes event arguments of type T,
 * scores them with CalcRank, which can also pass text back through desc, and raises DetectEvent.
 * IManageDetections<T> receives arguments through Detection and raises DetectProcessEvent.
 */
using BackupAndRestoration.Entities;
using System;

namespace BackupAndRestoration.Interfaces
{
    public interface IDetection<T>
    {
        void Process(System.Object sender, T args);
        int CalcRank(System.Object sender, T args, ref string desc);

        bool ClearDetect(T args);
        void ClearOldDetections();
        void PolicyChangedEvent();

        Globals.Enumerations.DetectionMode DetectionMode { get; }
        Globals.Enumerations.TriggerType TriggerType { get; }
        Globals.Enumerations.DetectionType DetectionType { get; }
        Boolean IsDetectionFound { get; }

        int Count { get; set; }

        event EventHandler<DetectEventArgs> DetectEvent;
        DetectEventArgs GetDetectArgs(T t);
        void Stop();
    }
    public interface IManageDetections<T>
    {
        void Detection(System.Object sender, T args);
        void Stop();
        event EventHandler<DetectEventArgs> DetectProcessEvent;
    }
}
