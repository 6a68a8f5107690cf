/*
 * Keeps a chosen resolution preset and an integer width and height in step with the project's
 * stage rectangle, in both directions. Setting SelectedResolution, Width or Height writes a new
 * origin-anchored Rect to project.StageRect, while a "StageRect" change reported by the project
 * re-reads the size and reselects the matching preset. FindResolution links the two by exact size
 * lookup, and Dispose detaches from the project.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;

using A5Model.Model;

using Animator.Model;


namespace Animator.View
{

   // The main project view
   public class ProjectViewModel : INotifyPropertyChanged, IDisposable
   {
      // Private data
      private Project project=null;     // Data model

      /// <summary>
      /// Hidden from debugger variable windows, as is the raw delegate field below.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private ResolutionCollection resolutions;

      private Resolution selectedResolution;
      /// <summary>
      /// Cached stage size, truncated toward zero from the double StageRect, so 640.7 is held as
      /// 640.
      /// </summary>
      private int width;
      private int height;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private PropertyChangedEventHandler propertyChanged;


      // Constructor
      public ProjectViewModel(ResolutionCollection res, Project project)
      {
         this.project = project;
         Collection = res;
         width = (int)project.StageRect.Width;
         height = (int)project.StageRect.Height;
         // If no preset matches, null equals the initial null and the setter returns at once,
         // leaving the stage untouched and raising nothing.
         SelectedResolution = FindResolution((int)project.StageRect.Width, (int)project.StageRect.Height);

         this.project.PropertyChanged += OnProjectPropertyChanged;
      }



      // Properties


      // Resolutions
      public ResolutionCollection Collection
      {
         get { return resolutions; }

         set { resolutions = value; }
      }


      public void Dispose()
      {
         // Unsubscribing lets the project stop holding this view model; the object must not be
         // used afterwards, since the setters dereference project.
         project.PropertyChanged -= OnProjectPropertyChanged;
         project = null;
      }


      private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "StageRect")
         {
            width = (int)this.project.StageRect.Width;
            height = (int)this.project.StageRect.Height;
            // Can yield null when the new stage size is not in the preset list.
            Resolution resolution = FindResolution(this.width, this.height);
            this.SelectedResolution = resolution;

            if (propertyChanged != null)
            {
               propertyChanged(this, new PropertyChangedEventArgs("Width"));
               propertyChanged(this, new PropertyChangedEventArgs("Height"));
            }
         }
      }


      public Resolution SelectedResolution
      {
         get
         {
            return selectedResolution;
         }

         set
         {
            // The equality guard also stops a round trip when the project reports the StageRect
            // this setter just wrote.
            if (selectedResolution == value)
               return;

            selectedResolution = value;

            // A null selection keeps the current size and stage, but the notifications below still
            // fire.
            if (selectedResolution != null)
            {
               width = selectedResolution.Width;
               height = selectedResolution.Height;

               project.StageRect = new Rect(0.0, 0.0, width, height);
            }

            if (propertyChanged != null)
            {
               propertyChanged(this, new PropertyChangedEventArgs("SelectedResolution"));
               propertyChanged(this, new PropertyChangedEventArgs("Width"));
               propertyChanged(this, new PropertyChangedEventArgs("Height"));
            }
         }
      }


      /// <summary>
      /// Linear scan needing exact integer equality; with duplicate sizes the first entry in List
      /// wins, and no match gives null.
      /// </summary>
      private Resolution FindResolution(int width_, int height_)
      {
         // Search the matching resoluation
         foreach (Resolution res in Collection.List)
         {
            if (res.Width == width_ && res.Height == height_)
            {
               return res;
            }
         }

         return null;
      }


      public int Width
      {
         get
         {
            return width;
         }

         set
         {
            if (width == value)
               return;

            width = value;
            Resolution res = FindResolution(width, height);
            // Assigns the field rather than the property so the typed width is not replaced by a
            // preset's size; 800 with height 600 selects an 800x600 preset if present, otherwise
            // null.
            selectedResolution = res;

            project.StageRect = new Rect(0.0, 0.0, width, height);

            if (propertyChanged != null)
            {
               propertyChanged(this, new PropertyChangedEventArgs("SelectedResolution"));
               propertyChanged(this, new PropertyChangedEventArgs("Width"));
            }
         }
      }

      public int Height
      {
         get
         {
            return height;
         }

         set
         {
            if (height == value)
               return;

            height = value;
            // Uses the already stored width, so typing a height against the current width picks
            // the preset with both values.
            Resolution res = FindResolution(width, height);
            selectedResolution = res;

            project.StageRect = new Rect(0.0, 0.0, width, height);

            if (propertyChanged != null)
            {
               propertyChanged(this, new PropertyChangedEventArgs("SelectedResolution"));
               propertyChanged(this, new PropertyChangedEventArgs("Height"));
            }
         }
      }


      // Events
      public event PropertyChangedEventHandler PropertyChanged
      {
         add
         {
            // Lock-free update: the combined delegate is stored only if the field still holds the
            // value read, otherwise the loop retries with the newer list.
            PropertyChangedEventHandler previousHandler, newHandler;
            do
            {
               previousHandler = propertyChanged;
               newHandler = (PropertyChangedEventHandler)Delegate.Combine(previousHandler, value);
            } while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, newHandler, previousHandler) != previousHandler);
         }

         remove
         {
            PropertyChangedEventHandler previousHandler, newHandler;
            do
            {
               previousHandler = propertyChanged;
               // Same retry loop for removal; removing a handler that was never added leaves the
               // list unchanged.
               newHandler = (PropertyChangedEventHandler)Delegate.Remove(previousHandler, value);
            } while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, newHandler, previousHandler) != previousHandler);
         }
      }
   }
}
