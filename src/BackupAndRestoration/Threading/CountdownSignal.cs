/*
 * A lock-guarded counter that lets threads block in Wait until the count falls to zero or below;
 * Increment and Signal move it one step at a time and wake every waiter once it gets there.
 */
using BackupAndRestoration.Helpers.Logging;
using System;

namespace BackupAndRestoration.Threading
{
    public class CountdownSignal
    {
        public CountdownSignal() : this(0) { }
        int _currentCount;
        int _initialCount;
        object _locker = new object();

        /// <summary>
        /// The same value is kept as InitialCount and used as the starting count, e.g. 2 means two
        /// Signal calls are needed before waiters return.
        /// </summary>
        public CountdownSignal(int initialCount)
        {
            _currentCount = _initialCount = initialCount;
        }

        public void Signal()
        {
            Increment(-1);
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Currently only support value of 1 or -1
        /// </summary>
        /// <param name="amount"></param>
        public void Increment(int amount)
        {
            // Any amount other than 1 or -1 throws, so each call moves the count by exactly one
            // step.
            if (amount != 1 && amount != -1) 
            {
                throw new Exception("Increment can be only -1 or 1");
            }
            lock (_locker)
            {
                _currentCount += amount;
                // Waiters are woken only when the count reaches zero or goes negative; an increase
                // never wakes anyone.
                if (_currentCount <= 0)
                {
                    System.Threading.Monitor.PulseAll(_locker); //Notify all threads waiting on locker
                }
            }
        }

        public int CurrentCount
        {
            get { return _currentCount; }
        }

        public int InitialCount
        {
            get { return _initialCount; }
        }

        public void Wait()
        {
            lock (_locker)
            {
                // The loop rechecks after every wake, so Wait returns only while the count is at
                // or below zero, and returns at once if it already is.
                while (_currentCount > 0)
                {
                    System.Threading.Monitor.Wait(_locker);
                }
            }
        }
    }
}
