using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    /// <summary>
    /// Immutable pair with value equality; two instances are equal when both members compare equal
    /// under their default comparers, so it can serve as a dictionary or grouping key.
    /// </summary>
    internal sealed class QueueLoader<T0, T1>
    {
        private readonly T0 namesCollection;

        private readonly T1 categoryCache;

        [DebuggerHidden]
        public QueueLoader(T0 namesCollection, T1 categoryCache)
        {
            this.namesCollection = namesCollection;
            this.categoryCache = categoryCache;
        }

        public T0 scene
        {
            get
            {
                return this.namesCollection;
            }
        }

        public T1 sb
        {
            get
            {
                return this.categoryCache;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            QueueLoader<T0, T1> queueLoader = value as QueueLoader<T0, T1>;
            // Reference check first lets an instance equal itself without comparing members; a
            // null or differently typed argument yields false.
            return this == queueLoader || (queueLoader != null && EqualityComparer<T0>.Default.Equals(this.namesCollection, queueLoader.namesCollection) && EqualityComparer<T1>.Default.Equals(this.categoryCache, queueLoader.categoryCache));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Seeded multiply-add hash: overflow wraps, and swapping the two values usually
            // changes the result, so order matters.
            return -1521134295 * (unchecked(1283531521 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.namesCollection)) + EqualityComparer<T1>.Default.GetHashCode(this.categoryCache);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            string legalBlob = "{{ scene = {0}, sb = {1} }}";
            object[] array = new object[2];
            int num = 0;
            T0 t = this.namesCollection;
            // Null members print as empty text rather than throwing.
            array[num] = ((t != null) ? t.ToString() : null);
            int num2 = 1;
            T1 t2 = this.categoryCache;
            array[num2] = ((t2 != null) ? t2.ToString() : null);
            return string.Format(null, legalBlob, array);
        }
    }
}
