/*
 * Holds two read-only values, exposed as scene and sb, with value equality. Two instances are
 * equal only when both items match under their types' default comparers, and equal pairs produce
 * equal hashes. This lets the pair key a dictionary, a lookup or a grouping, and ToString prints
 * both values by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    internal sealed class QueueLoader<T0, T1>
    {
        private readonly T0 item1;

        private readonly T1 item2;

        [DebuggerHidden]
        public QueueLoader(T0 item1, T1 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public T0 scene
        {
            get
            {
                return this.item1;
            }
        }

        public T1 sb
        {
            get
            {
                return this.item2;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            QueueLoader<T0, T1> queueLoader = value as QueueLoader<T0, T1>;
            // A reference match short-circuits. A null argument or a value of another type casts
            // to null and compares unequal.
            return this == queueLoader || (queueLoader != null && EqualityComparer<T0>.Default.Equals(this.item1, queueLoader.item1) && EqualityComparer<T1>.Default.Equals(this.item2, queueLoader.item2));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return -1521134295 * (unchecked(1283531521 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ scene = {0}, sb = {1} }}";
            object[] array = new object[2];
            int num = 0;
            T0 t = this.item1;
            // A null item becomes a null argument, which string.Format renders as empty text.
            array[num] = ((t != null) ? t.ToString() : null);
            int num2 = 1;
            T1 t2 = this.item2;
            array[num2] = ((t2 != null) ? t2.ToString() : null);
            return string.Format(null, format, array);
        }
    }
}
