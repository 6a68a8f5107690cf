using System;

namespace Animator.Events
{
    /// <summary>
    /// Event data that carries a single value of any type.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
