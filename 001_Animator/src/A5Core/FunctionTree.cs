using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    /// <summary>
    /// Immutable pair with value equality over both members; the first is exposed through a method,
    /// the second through a property.
    /// </summary>
    internal sealed class FunctionTree<T0, T1>
    {
        private readonly T0 namesCollection;

        private readonly T1 categoryCache;

        [DebuggerHidden]
        public FunctionTree(T0 namesCollection, T1 categoryCache)
        {
            this.namesCollection = namesCollection;
            this.categoryCache = categoryCache;
        }

        public T0 TransparentIdentifier0()
        {
            return this.namesCollection;
        }

        public T1 ani
        {
            get
            {
                return this.categoryCache;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            FunctionTree<T0, T1> functionTree = value as FunctionTree<T0, T1>;
            // Equal only to another instance of the same closed generic type whose members match
            // under default comparers.
            return this == functionTree || (functionTree != null && EqualityComparer<T0>.Default.Equals(this.namesCollection, functionTree.namesCollection) && EqualityComparer<T1>.Default.Equals(this.categoryCache, functionTree.categoryCache));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Seed differs from the other pair types, so identical contents still hash differently
            // across types; the arithmetic wraps on overflow.
            return -1521134295 * (unchecked(875219195 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.namesCollection)) + EqualityComparer<T1>.Default.GetHashCode(this.categoryCache);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces around the member list.
            string legalBlob = "{{ <>h__TransparentIdentifier0 = {0}, ani = {1} }}";
            object[] array = new object[2];
            int num = 0;
            T0 t = this.namesCollection;
            array[num] = ((t != null) ? t.ToString() : null);
            int num2 = 1;
            T1 t2 = this.categoryCache;
            array[num2] = ((t2 != null) ? t2.ToString() : null);
            return string.Format(null, legalBlob, array);
        }
    }
}
