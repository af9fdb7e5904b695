/*
 * Keeps the latest items up to a fixed capacity. Push writes into the next slot and wraps to slot
 * 0, overwriting the oldest, and enumeration walks only the filled slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BackupAndRestoration.Helpers
{
    public class CycleArray<T> : IEnumerable<T>
    {
        private int maxSize;
        private T[] values;
        private int index;
        private int inserted = 0;
        public CycleArray(int size)
        {
            if (size < 1)
                throw new Exception("size is smaller then 1 ");
            values = new T[size];
            maxSize = size;
        }

        public void Push(T t)
        {
            values[index] = t;
            index++;
            if (index == maxSize)
            {
                index = 0;
            }
            if (inserted < maxSize)
                inserted++;
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            // Yields in slot order, which differs from push order once wrapped. With size 3,
            // pushing a, b, c, d holds and yields d, b, c.
            for (int i = 0; i < inserted; i++)
            {
                yield return values[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


    }
}
