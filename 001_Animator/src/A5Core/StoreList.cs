/*
 * Holds three read-only values, IdExt, HtmlKeyTime and Duration, with value equality. Two
 * instances are equal only when all three items match in order under their types' default
 * comparers. The hash folds all three items in, so equal triples hash alike and can key a
 * dictionary or a grouping. ToString prints each value next to its property name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    internal sealed class StoreList<T0, T1, T2>
    {
        private readonly T0 item1;

        private readonly T1 item2;

        private readonly T2 item3;

        [DebuggerHidden]
        public StoreList(T0 item1, T1 item2, T2 item3)
        {
            this.item1 = item1;
            this.item2 = item2;
            this.item3 = item3;
        }

        public T0 IdExt
        {
            get
            {
                return this.item1;
            }
        }

        public T1 HtmlKeyTime
        {
            get
            {
                return this.item2;
            }
        }

        public T2 Duration
        {
            get
            {
                return this.item3;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            StoreList<T0, T1, T2> storeList = value as StoreList<T0, T1, T2>;
            // Comparison stops at the first mismatching item. A value of another type, or of this
            // class with other type arguments, casts to null and is unequal.
            return this == storeList || (storeList != null && EqualityComparer<T0>.Default.Equals(this.item1, storeList.item1) && EqualityComparer<T1>.Default.Equals(this.item2, storeList.item2) && EqualityComparer<T2>.Default.Equals(this.item3, storeList.item3));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds left to right: h = seed*-1521134295 + hash(IdExt), then h = h*-1521134295 +
            // hash(HtmlKeyTime), then h*-1521134295 + hash(Duration), wrapping on overflow in the
            // default unchecked context; null items add 0.
            return -1521134295 * (-1521134295 * (unchecked(1533075887 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) + EqualityComparer<T1>.Default.GetHashCode(this.item2)) + EqualityComparer<T2>.Default.GetHashCode(this.item3);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ IdExt = {0}, HtmlKeyTime = {1}, Duration = {2} }}";
            object[] array = new object[3];
            int num = 0;
            T0 t = this.item1;
            array[num] = ((t != null) ? t.ToString() : null);
            int num2 = 1;
            T1 t2 = this.item2;
            array[num2] = ((t2 != null) ? t2.ToString() : null);
            int num3 = 2;
            T2 t3 = this.item3;
            array[num3] = ((t3 != null) ? t3.ToString() : null);
            return string.Format(null, format, array);
        }
    }
}
