/*
 * Holds two read-only values with value equality. Two instances are equal when both items match
 * under their types' default comparers, and equal pairs give equal hashes, so the pair can key a
 * dictionary or a grouping. The first item is read through a method and the second through anim.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A5Core
{
    internal sealed class EmulatorHelper<T0, T1>
    {
        private readonly T0 item1;

        private readonly T1 item2;

        [DebuggerHidden]
        public EmulatorHelper(T0 item1, T1 item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public T0 TransparentIdentifier0()
        {
            return this.item1;
        }

        public T1 anim
        {
            get
            {
                return this.item2;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            EmulatorHelper<T0, T1> emulatorHelper = value as EmulatorHelper<T0, T1>;
            // A reference match short-circuits. The as cast yields null for any other type,
            // including this class with different type arguments, so such values never compare
            // equal.
            return this == emulatorHelper || (emulatorHelper != null && EqualityComparer<T0>.Default.Equals(this.item1, emulatorHelper.item1) && EqualityComparer<T1>.Default.Equals(this.item2, emulatorHelper.item2));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each step multiplies by -1521134295 and then adds the item's hash; null items add 0.
            return -1521134295 * (unchecked(-2020489394 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.item1)) + EqualityComparer<T1>.Default.GetHashCode(this.item2);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ <>h__TransparentIdentifier0 = {0}, anim = {1} }}";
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
