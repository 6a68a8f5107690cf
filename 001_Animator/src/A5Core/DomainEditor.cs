/*
 * Holds two read-only values with value equality. Two instances are equal when both items match
 * under their types' default comparers, and equal pairs give equal hashes, so the pair can key a
 * dictionary or a grouping. The first item is read through a method and the second through kf.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    internal sealed class DomainEditor<T0, T1>
    {
        private readonly T0 item1;

        private readonly T1 item2;

        [DebuggerHidden]
        public DomainEditor(T0 item1, T1 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public T0 TransparentIdentifier1()
        {
            return this.item1;
        }

        public T1 kf
        {
            get
            {
                return this.item2;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            DomainEditor<T0, T1> domainEditor = value as DomainEditor<T0, T1>;
            return this == domainEditor || (domainEditor != null && EqualityComparer<T0>.Default.Equals(this.item1, domainEditor.item1) && EqualityComparer<T1>.Default.Equals(this.item2, domainEditor.item2));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiplies the seeded running value by -1521134295 before adding each item's hash,
            // so item order matters; a null item contributes 0.
            return -1521134295 * (unchecked(-778018199 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ <>h__TransparentIdentifier1 = {0}, kf = {1} }}";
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
