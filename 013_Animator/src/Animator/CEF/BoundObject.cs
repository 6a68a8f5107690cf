/*
 * Exposes four events (timeline update, timeline completion, element manipulation and mouse
 * click), each stored in its own private delegate field and raised by a matching public method
 * that wraps its plain argument in an event-args object. Subscriptions are added and removed
 * without locks. Each accessor reads the field, builds a new combined or reduced delegate, and
 * publishes it with a compare-exchange, retrying if another thread changed the field in the
 * meantime. Raising uses a null-conditional call, so with no subscribers nothing runs.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Animator.CEF
{
    public class BoundObject
    {
        /// <summary>
        /// Hidden from the debugger's variable views, where the event below is shown instead. Null
        /// means the event has no subscribers.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<TimelineEvents> timelineUpdate;
        public event EventHandler<TimelineEvents> OnTimelineUpdate
        {
            add
            {
                EventHandler<TimelineEvents> handler2;
                // Snapshot of the current delegate. The loop keeps retrying until the field still
                // equals the snapshot it combined from.
                EventHandler<TimelineEvents> timelineUpdate = this.timelineUpdate;
                do
                {
                    handler2 = timelineUpdate;
                    // Delegate.Combine builds a new invocation list and leaves the old one
                    // untouched, so a raise already in progress keeps calling the list it read.
                    EventHandler<TimelineEvents> handler3 = (EventHandler<TimelineEvents>)Delegate.Combine(handler2, value);
                    // CompareExchange stores handler3 only if the field still holds handler2, and
                    // returns what it found. For example, thread A snapshots {h1}, then thread B
                    // stores {h1,h2}. A's exchange returns {h1,h2}, which differs from A's
                    // snapshot, so A retries from {h1,h2} and stores {h1,h2,h3}.
                    timelineUpdate = Interlocked.CompareExchange<EventHandler<TimelineEvents>>(ref this.timelineUpdate, handler3, handler2);
                }
                while (timelineUpdate != handler2);
            }
            remove
            {
                EventHandler<TimelineEvents> handler2;
                EventHandler<TimelineEvents> timelineUpdate = this.timelineUpdate;
                do
                {
                    handler2 = timelineUpdate;
                    // Delegate.Remove drops the last occurrence of the value. A handler that was
                    // never added leaves the list unchanged, and removing the only handler yields
                    // null.
                    EventHandler<TimelineEvents> handler3 = (EventHandler<TimelineEvents>)Delegate.Remove(handler2, value);
                    timelineUpdate = Interlocked.CompareExchange<EventHandler<TimelineEvents>>(ref this.timelineUpdate, handler3, handler2);
                }
                while (timelineUpdate != handler2);
            }
        }

        /// <summary>
        /// Builds a TimelineEvents carrying the time and calls every subscriber synchronously on
        /// the caller's thread. With no subscribers the argument object is not even created.
        /// </summary>
        public void BoundOnTimelineUpdate(double time) => this.timelineUpdate?.Invoke(this, new TimelineEvents(){Time = time});

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<TimelineEvents> timelineComplete;
        /// <summary>
        /// Same lock-free add and remove pattern as OnTimelineUpdate, applied to the
        /// timelineComplete field.
        /// </summary>
        public event EventHandler<TimelineEvents> OnTimelineComplete
        {
            add
            {
                EventHandler<TimelineEvents> handler2;
                EventHandler<TimelineEvents> timelineComplete = this.timelineComplete;
                do
                {
                    handler2 = timelineComplete;
                    EventHandler<TimelineEvents> handler3 = (EventHandler<TimelineEvents>)Delegate.Combine(handler2, value);
                    timelineComplete = Interlocked.CompareExchange<EventHandler<TimelineEvents>>(ref this.timelineComplete, handler3, handler2);
                }
                while (timelineComplete != handler2);
            }
            remove
            {
                EventHandler<TimelineEvents> handler2;
                EventHandler<TimelineEvents> timelineComplete = this.timelineComplete;
                do
                {
                    handler2 = timelineComplete;
                    EventHandler<TimelineEvents> handler3 = (EventHandler<TimelineEvents>)Delegate.Remove(handler2, value);
                    timelineComplete = Interlocked.CompareExchange<EventHandler<TimelineEvents>>(ref this.timelineComplete, handler3, handler2);
                }
                while (timelineComplete != handler2);
            }
        }

        /// <summary>
        /// Raises completion with a fresh TimelineEvents whose Time is not set here.
        /// </summary>
        public void BoundOnTimelineComplete() => this.timelineComplete?.Invoke(this, new TimelineEvents());

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ManipulationEvents> elementManipulation;
        /// <summary>
        /// Same compare-exchange pattern over elementManipulation, carrying ManipulationEvents
        /// instead of TimelineEvents.
        /// </summary>
        public event EventHandler<ManipulationEvents> OnElementManipulation
        {
            add
            {
                EventHandler<ManipulationEvents> handler2;
                EventHandler<ManipulationEvents> elementManipulation = this.elementManipulation;
                do
                {
                    handler2 = elementManipulation;
                    EventHandler<ManipulationEvents> handler3 = (EventHandler<ManipulationEvents>)Delegate.Combine(handler2, value);
                    elementManipulation = Interlocked.CompareExchange<EventHandler<ManipulationEvents>>(ref this.elementManipulation, handler3, handler2);
                }
                while (elementManipulation != handler2);
            }
            remove
            {
                EventHandler<ManipulationEvents> handler2;
                EventHandler<ManipulationEvents> elementManipulation = this.elementManipulation;
                do
                {
                    handler2 = elementManipulation;
                    EventHandler<ManipulationEvents> handler3 = (EventHandler<ManipulationEvents>)Delegate.Remove(handler2, value);
                    elementManipulation = Interlocked.CompareExchange<EventHandler<ManipulationEvents>>(ref this.elementManipulation, handler3, handler2);
                }
                while (elementManipulation != handler2);
            }
        }

        /// <summary>
        /// The changes string is passed through unparsed in ManipulationEvents.Changes. Any format
        /// it has is up to the sender and the handlers.
        /// </summary>
        public void BoundOnElementManipulation(string changes) => this.elementManipulation?.Invoke(this, new ManipulationEvents(){Changes = changes});

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ManipulationEvents> mouseClick;
        /// <summary>
        /// Uses the same ManipulationEvents type as OnElementManipulation, so handlers can't tell
        /// clicks from manipulations by argument type alone.
        /// </summary>
        public event EventHandler<ManipulationEvents> OnMouseClick
        {
            add
            {
                EventHandler<ManipulationEvents> handler2;
                EventHandler<ManipulationEvents> mouseClick = this.mouseClick;
                do
                {
                    handler2 = mouseClick;
                    EventHandler<ManipulationEvents> handler3 = (EventHandler<ManipulationEvents>)Delegate.Combine(handler2, value);
                    mouseClick = Interlocked.CompareExchange<EventHandler<ManipulationEvents>>(ref this.mouseClick, handler3, handler2);
                }
                while (mouseClick != handler2);
            }
            remove
            {
                EventHandler<ManipulationEvents> handler2;
                EventHandler<ManipulationEvents> mouseClick = this.mouseClick;
                do
                {
                    handler2 = mouseClick;
                    EventHandler<ManipulationEvents> handler3 = (EventHandler<ManipulationEvents>)Delegate.Remove(handler2, value);
                    mouseClick = Interlocked.CompareExchange<EventHandler<ManipulationEvents>>(ref this.mouseClick, handler3, handler2);
                }
                while (mouseClick != handler2);
            }
        }
        /// <summary>
        /// The clicked target travels in the Changes property of the shared ManipulationEvents
        /// type, so click handlers must read it from there.
        /// </summary>
        public void BoundOnMouseClick(string target) => this.mouseClick?.Invoke(this, new ManipulationEvents(){Changes = target});
    }
}
