/*
 * Holds the selection as a list of ISelectable and keeps each item's IsSelected flag in step with
 * membership. A model Element is turned into its view through the owner when the owner is a
 * DesignerCanvas, and selecting a group view brings in its sub-views. Each change raises
 * SelectionChanged and then ElementSelectionChanged with the same arguments, unless a
 * SelectionBatch is open; a batch raises them once when it is disposed. Setting CurrentState
 * pushes a button state to every selected button view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Animator.Events;
using Animator.Interfaces;
using Animator.Model;

namespace Animator.View
{
    /// <summary>
    /// Keeps the selected items of a designer (element views on the stage, rows of the timeline,
    /// key frames). Every change raises SelectionChanged and ElementSelectionChanged. When the owner is a DesignerCanvas, model elements given to it
    /// are resolved to their views.
    /// </summary>
    public class SelectionService
    {
        private readonly object owner;
        /// <summary>
        /// CurrentSelection returns this list itself, so changes made through it raise no events
        /// and leave IsSelected flags unchanged.
        /// </summary>
        private readonly List<ISelectable> currentSelection = new List<ISelectable>();
        private EButton.ButtonStates currentState = EButton.ButtonStates.Normal;
        /// <summary>
        /// Not null while a batch is open, and OnChanged stays silent until then.
        /// </summary>
        private SelectionBatch openBatch;

        public event EventHandler<ListChangedEventArgs> SelectionChanged;
        public event EventHandler<ListChangedEventArgs> ElementSelectionChanged;
        public event EventHandler ButtonStateChanged;

        public SelectionService(object owner)
        {
            this.owner = owner;
        }

        public List<ISelectable> CurrentSelection
        {
            get { return currentSelection; }
        }

        /// <summary>
        /// The button state shown by the selected views. Setting it switches every selected button.
        /// </summary>
        public EButton.ButtonStates CurrentState
        {
            get { return currentState; }
            set
            {
                if (currentState == value) return;
                currentState = value;
                // Only views of EButton elements change, and each of them also passes the state on
                // to its element.
                foreach (ElementView view in currentSelection.OfType<ElementView>().Where(v => v.Element is EButton))
                    view.ButtonState = value;
                ButtonStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SelectItem(object item)
        {
            ISelectable selectable = Resolve(item);
            if (selectable == null) return;
            // The item plus its group members becomes the whole selection.
            List<ISelectable> wanted = WithGroupMembers(selectable);
            // Only the differences are touched, so an item that stays selected never sees its flag
            // toggled. With {A, B} selected, SelectItem(B) deselects A and adds nothing. Events
            // are raised even when nothing changed.
            List<ISelectable> removed = currentSelection.Where(x => !wanted.Contains(x)).ToList();
            foreach (ISelectable x in removed)
            {
                x.IsSelected = false;
                currentSelection.Remove(x);
            }
            List<ISelectable> added = wanted.Where(x => !currentSelection.Contains(x)).ToList();
            foreach (ISelectable x in added)
            {
                currentSelection.Add(x);
                x.IsSelected = true;
            }
            OnChanged();
        }

        public void AddToSelection(object item)
        {
            ISelectable selectable = Resolve(item);
            // An item that is already selected is ignored, and so are its group members.
            if (selectable == null || !selectable.CanSelect || currentSelection.Contains(selectable)) return;
            List<ISelectable> added = WithGroupMembers(selectable).Where(x => !currentSelection.Contains(x)).ToList();
            foreach (ISelectable x in added)
            {
                currentSelection.Add(x);
                x.IsSelected = true;
            }
            OnChanged();
        }

        /// <summary>
        /// A group view comes with the views of its members, so they move and change together.
        /// </summary>
        private static List<ISelectable> WithGroupMembers(ISelectable selectable)
        {
            // The item comes first, followed by the sub-views of a group view.
            List<ISelectable> result = new List<ISelectable> { selectable };
            ElementView view = selectable as ElementView;
            if (view != null && view.IsGroup)
                result.AddRange(view.SubViews);
            return result;
        }

        public void RemoveFromSelection(object item)
        {
            ISelectable selectable = Resolve(item);
            // An item that was not selected raises no event. Only the item itself leaves; its
            // group members stay selected.
            if (selectable == null || !currentSelection.Remove(selectable)) return;
            selectable.IsSelected = false;
            OnChanged();
        }

        public void ClearSelection()
        {
            if (currentSelection.Count == 0) return;
            // The copy lets the flags be reset after the list is already empty, so IsSelected
            // handlers see the cleared selection.
            List<ISelectable> removed = new List<ISelectable>(currentSelection);
            currentSelection.Clear();
            foreach (ISelectable x in removed) x.IsSelected = false;
            OnChanged();
        }

        public void SetSelectedComponents(IEnumerable<Element> elements)
        {
            // The batch turns the clear and all the adds into one event at most.
            using (SelectionBatch batch = BeginSelection(true))
            {
                batch.Clear();
                // An element with no view resolves to null, which Add skips.
                foreach (Element el in elements) batch.Add(Resolve(el));
            }
        }

        /// <summary>
        /// Collects several changes; the events are raised once, when the batch is disposed.
        /// </summary>
        public SelectionBatch BeginSelection(bool raiseEvents)
        {
            // Replaces any batch still open.
            openBatch = new SelectionBatch(this, raiseEvents);
            return openBatch;
        }

        private ISelectable Resolve(object item)
        {
            // An Element is looked up by Id only when the owner is a DesignerCanvas. Any other
            // item is used as it is if it is an ISelectable, and null otherwise.
            if (item is Element && owner is DesignerCanvas)
                return ((DesignerCanvas)owner).GetElementView(((Element)item).Id);
            return item as ISelectable;
        }

        private void OnChanged()
        {
            if (openBatch != null) return;
            // Both events receive the same arguments object.
            ListChangedEventArgs args = new ListChangedEventArgs();
            SelectionChanged?.Invoke(this, args);
            ElementSelectionChanged?.Invoke(this, args);
        }

        public class SelectionBatch : IDisposable
        {
            private readonly SelectionService service;
            private readonly bool raiseEvents;
            private readonly List<ISelectable> added = new List<ISelectable>();
            private readonly List<ISelectable> removed = new List<ISelectable>();

            internal SelectionBatch(SelectionService service, bool raiseEvents)
            {
                this.service = service;
                this.raiseEvents = raiseEvents;
            }

            public void Clear()
            {
                foreach (ISelectable x in service.currentSelection)
                {
                    // Flags are reset while iterating, and the list is cleared afterwards.
                    x.IsSelected = false;
                    removed.Add(x);
                }
                service.currentSelection.Clear();
            }

            public void Add(ISelectable item)
            {
                // Null, unselectable and already-selected items are skipped and not recorded as
                // added.
                if (item == null || !item.CanSelect || service.currentSelection.Contains(item)) return;
                service.currentSelection.Add(item);
                item.IsSelected = true;
                added.Add(item);
            }

            public void Dispose()
            {
                // openBatch is cleared first, or OnChanged would return early. Events are raised
                // only if the batch asked for them and something was removed or added; clearing an
                // empty selection with no adds raises nothing.
                service.openBatch = null;
                if (raiseEvents && (added.Count > 0 || removed.Count > 0))
                    service.OnChanged();
            }
        }
    }
}
