/*
 * Holds two read-only values with value equality. Two instances are equal when both items match
 * under their types' default comparers, and equal pairs give equal hashes, so the pair can key a
 * dictionary or a grouping. The first item is read through a method and the second through ani.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    internal sealed class FunctionTree<T0, T1>
    {
        private readonly T0 item1;

        private readonly T1 item2;

        [DebuggerHidden]
        public FunctionTree(T0 item1, T1 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public T0 TransparentIdentifier0()
        {
            return this.item1;
        }

        public T1 ani
        {
            get
            {
                return this.item2;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            FunctionTree<T0, T1> functionTree = value as FunctionTree<T0, T1>;
            return this == functionTree || (functionTree != null && EqualityComparer<T0>.Default.Equals(this.item1, functionTree.item1) && EqualityComparer<T1>.Default.Equals(this.item2, functionTree.item2));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Seeds with a fixed constant, then multiplies by -1521134295 before adding each
            // item's hash, so swapping the items generally changes the result.
            return -1521134295 * (unchecked(875219195 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces. For example, item1 = 5 with a null ani gives "{
            // <>h__TransparentIdentifier0 = 5, ani =  }".
            string format = "{{ <>h__TransparentIdentifier0 = {0}, ani = {1} }}";
            object[] array = new object[2];
            int num = 0;
            T0 t = this.item1;
            array[num] = ((t != null) ? t.ToString() : null);
            int num2 = 1;
            T1 t2 = this.item2;
            array[num2] = ((t2 != null) ? t2.ToString() : null);
            return string.Format(null, format, array);
        }
    }
}
