/*
 * Holds the view model for a two-page product wizard. Product carries one image's source path,
 * pixel size, sort number, selection and thumbnail path, and raises PropertyChanged only when a
 * value actually changes. Presentation keeps the product list, the size limits and a pair of
 * orientation flags whose setters swap width and height. It exposes Next, Prev, Ok and Cancel both
 * as commands and as plain methods for an outer host. Page 0 can advance only when products exist,
 * page 1 enables Prev and Ok, and Ok and Cancel are passed on through the DoOk and DoCancelEvent
 * events.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using A5Model.ViewModel;

namespace TemplateProductPresentation
{
  public class Product : System.ComponentModel.INotifyPropertyChanged
  {
    private int sortNum;
    public int SortNum
    {
      get { return sortNum; }
      set
      {
        if (sortNum == value) return;
        sortNum = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SortNum)));
      }
    }

    private bool isSelected;
    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        if (isSelected == value) return;
        isSelected = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
      }
    }

    private string sourceFileName;
    public string SourceFileName
    {
      get { return sourceFileName; }
      set
      {
        if (sourceFileName == value) return;
        sourceFileName = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SourceFileName)));
      }
    }

    private Size sourcePixelSize;

    public Size SourcePixelSize
    {
      get { return sourcePixelSize; }
      set
      {
        if (sourcePixelSize == value) return;
        sourcePixelSize = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SourcePixelSize)));
      }
    }

    private string thumbName;
    public string ThumbName
    {
      get => thumbName;
      set
      {
        if (thumbName == value) return;
        thumbName = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ThumbName)));
      }
    }

    #region INotifyPropertyChanged Member
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    #endregion
  }

  public class Presentation : ViewModelBase
  {
    private bool isHoch;
    private bool isQuer;
    private ObservableCollection<Product> products;
    private int sizeLimitHeight;
    private int sizeLimitWidth;
    private bool useSizeLimits;
    private int selectedTabPage;

    /// <summary>
    /// The page index is 0 for the first page and 1 for the second, as the Can methods test. The
    /// Show properties are notified too so that bound buttons re-read them; ShowButtonPrev depends
    /// on the page.
    /// </summary>
    public int SelectedTabPage
    {
      get { return selectedTabPage; }
      set
      {
        if (selectedTabPage == value)
          return;

        selectedTabPage = value;

        FirePropertyChanged(nameof(SelectedTabPage));
        FirePropertyChanged(nameof(ShowButtonPrev));
        FirePropertyChanged(nameof(ShowButtonNext));
        FirePropertyChanged(nameof(ShowButtonOk));
      }
    }

    private bool showChrome = true;

    /// <summary>
    /// The defaults give a 400 by 266 limit. Setting IsQuer afterwards runs its swap, which keeps
    /// the larger value, 400, as width and the smaller, 266, as height.
    /// </summary>
    public Presentation()
    {
      this.Products = new ObservableCollection<Product>();
      this.SizeLimitWidth = 400;
      this.SizeLimitHeight = 266;
      this.UseSizeLimits = true;
      this.IsQuer = true;
    }

    /// <summary>
    /// Setting true first clears IsQuer, which does no swap because its swap runs only for true, so
    /// the two setters do not recurse. It then puts the smaller limit in width and the larger in
    /// height, so 400x266 becomes 266x400. Setting false touches neither IsQuer nor the limits.
    /// </summary>
    public bool IsHoch
    {
      get { return isHoch; }
      set
      {
        if (isHoch == value) return;
        isHoch = value;
        if (isHoch)
        {
          IsQuer = false;

          // Vertauschen
          var mx = Math.Max(SizeLimitWidth, SizeLimitHeight);
          var mn = Math.Min(SizeLimitWidth, SizeLimitHeight);

          SizeLimitWidth = mn;
          SizeLimitHeight = mx;
        }
        FirePropertyChanged(nameof(IsHoch));
      }
    }

    /// <summary>
    /// This mirrors IsHoch: true clears IsHoch and puts the larger limit in width, so 266x400
    /// becomes 400x266.
    /// </summary>
    public bool IsQuer
    {
      get { return isQuer; }
      set
      {
        if (isQuer == value) return;
        isQuer = value;
        if (isQuer)
        {
          IsHoch = false;

          // Vertauschen
          var mx = Math.Max(SizeLimitWidth, SizeLimitHeight);
          var mn = Math.Min(SizeLimitWidth, SizeLimitHeight);

          SizeLimitWidth = mx;
          SizeLimitHeight = mn;
        }
        FirePropertyChanged(nameof(IsQuer));
      }
    }

    public ObservableCollection<Product> Products
    {
      get { return products; }
      set
      {
        if (products == value) return;
        products = value;
        FirePropertyChanged(nameof(Products));
      }
    }

    public int SizeLimitHeight
    {
      get { return sizeLimitHeight; }
      set
      {
        if (sizeLimitHeight == value) return;
        sizeLimitHeight = value;
        FirePropertyChanged(nameof(SizeLimitHeight));
      }
    }

    public int SizeLimitWidth
    {
      get { return sizeLimitWidth; }
      set
      {
        if (sizeLimitWidth == value) return;
        sizeLimitWidth = value;
        FirePropertyChanged(nameof(SizeLimitWidth));
      }
    }

    public bool UseSizeLimits
    {
      get { return useSizeLimits; }
      set
      {
        if (useSizeLimits == value) return;
        useSizeLimits = value;
        FirePropertyChanged(nameof(UseSizeLimits));
      }
    }

    /// <summary>
    /// Wraps DoGotoNext, with CanGotoNext as its enable test.
    /// </summary>
    public ICommand GotoNext
    {
      get
      {
        return Commands.GetOrCreateCommand<ICommand>(
          () => GotoNext,
          () => DoGotoNext(),
          () => CanGotoNext()
        );
      }
    }

    private void DoGotoNext()
    {
      SelectedTabPage = 1;
    }

    private bool CanGotoNext()
    {
      // Advancing needs page 0 and at least one product, because the second page and the generated
      // scene work from the product list.
      return selectedTabPage == 0 && Products.Count > 0;
    }

    public ICommand GotoPrev
    {
      get
      {
        return Commands.GetOrCreateCommand<ICommand>(
          () => GotoPrev,
          () => DoGotoPrev(),
          () => CanGotoPrev()
        );
      }
    }

    private void DoGotoPrev()
    {
      SelectedTabPage = 0;
    }

    private bool CanGotoPrev()
    {
      return selectedTabPage == 1;
    }

    public ICommand GotoOk
    {
      get
      {
        return Commands.GetOrCreateCommand<ICommand>(
          () => GotoOk,
          () => DoGotoOk(),
          () => CanGotoOk()
        );
      }
    }

    private void DoGotoOk()
    {
      DoOk?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Public because Template uses it for CanPreview and CanSave.
    /// </summary>
    public bool CanGotoOk()
    {
      return selectedTabPage == 1;
    }

    public ICommand GotoCancel
    {
      get
      {
        return Commands.GetOrCreateCommand<ICommand>(
          () => GotoCancel,
          () => DoGotoCancel(),
          () => CanGotoCancel()
        );
      }
    }

    private void DoGotoCancel()
    {
      DoCancelEvent?.Invoke(this, new EventArgs());
    }
    private bool CanGotoCancel()
    {
      return true;
    }

    /// <summary>
    /// Prev appears only on page 1 and only while chrome is shown. Next, Ok and Cancel appear
    /// whenever chrome is shown; whether they are enabled comes from the commands.
    /// </summary>
    public bool ShowButtonPrev { get { return showChrome && CanGotoPrev(); } }
    public bool ShowButtonNext { get { return showChrome; } }
    public bool ShowButtonOk { get { return showChrome; } }
    public bool ShowButtonCancel { get { return showChrome; } }

    public event EventHandler DoCancelEvent;
    public event EventHandler DoOk;

    public bool CanCancel { get { return CanGotoCancel(); } }
    /// <summary>
    /// True on page 0 with products, and always on page 1. This lets a single host Next button
    /// first change page and then finish.
    /// </summary>
    public bool CanNext { get { return CanGotoNext() || CanGotoOk(); } }
    public bool CanPrev { get { return CanGotoPrev(); } }

    /// <summary>
    /// Template.SetWizardMode sets this to the inverse of its wizard flag.
    /// </summary>
    public bool ShowChrome
    {
      get { return showChrome; }
      set
      {
        showChrome = value; FirePropertyChanged(nameof(ShowChrome));
      }
    }

    public void DoCancel()
    {
      // CanCancel is always true, so this always raises DoCancelEvent.
      if (CanCancel)
        DoGotoCancel();
    }

    /// <summary>
    /// Tries the page step first and falls back to Ok. On page 1 it raises DoOk; on page 0 with no
    /// products it does nothing.
    /// </summary>
    public void DoNext()
    {
      if (CanGotoNext())
        DoGotoNext();
      else if (CanGotoOk())
        DoGotoOk();
    }

    public void DoPrev()
    {
      if (CanGotoPrev())
        DoGotoPrev();
    }
  }
}
