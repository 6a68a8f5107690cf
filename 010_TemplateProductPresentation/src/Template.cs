/*
 * Plugs a product-presentation scene generator into the host. It shows a WizardWindow bound to a
 * Presentation and turns the chosen images into one auto-starting scene. GetWindow must run before
 * most members, since they read win; it creates the window once and fills the view model from
 * settings JSON if any is given. GetResult resizes images into the temp folder and records them
 * for CleanUp. It lays out a large image area with a row of thumbnails beneath and adds one
 * storyboard per product that shows only that product's large image. In wizard mode, the view
 * model's Ok and Cancel events are forwarded as WizardFinish and WizardCancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Animator;
using Animator.Model;
using A5Interfaces;
namespace TemplateProductPresentation
{
  public class Template : ITemplate, A5Interfaces.ITemplate_2, A5Interfaces.ITemplate_3
  {
    public string UniqueName
    {
      get { return "ProductPresentation"; }
    }

    public object CreatedJavaScriptProject
    {
      get { return null; }
    }

    public string DisplayName
    {
      get { return TemplateProductPresentation.Properties.Resources.ProductPresentation; }
    }

    public object Dummy1
    {
      // Copies the embedded video resource to a fixed temp path on first access and returns that
      // path as an absolute URI. Later calls reuse the file already on disk.
      get
      {
        var uri = new Uri("pack://application:,,,/TemplateProductPresentation;component/Resources/TemplateProductPresentation.wmv");
        var s = System.Windows.Application.GetResourceStream(uri);

        var fileName = Path.Combine(Path.GetTempPath(), "TemplateProductPresentation.wmv");
        if (!File.Exists(fileName))
        {
          using (var ums = s.Stream as System.IO.UnmanagedMemoryStream)
          {
            var l = ums.Length;
            var bytes = new byte[l];
            ums.Read(bytes, 0, (int)l);

            var o = new System.IO.FileStream(fileName, FileMode.Create);
            o.Write(bytes, 0, (int)l);
            o.Flush();
            o.Close();
          }
        }
        return new Uri(fileName, UriKind.Absolute);
      }
      set { }
    }

    public object Dummy2
    {
      get { return null; }
      set { }
    }

    public object Dummy3
    {
      get { return null; }
      set { }
    }

    public string GroupName
    {
      get { return TemplateProductPresentation.Properties.Resources.GroupName; }
    }

    public int GroupSortNum
    {
      get { return 100; }
    }

    public bool IsGeneratingFunctions
    {
      get { return false; }
    }

    public bool IsGeneratingScenes
    {
      get { return true; }
    }

    public object Project
    {
      get { return project; }
      // The as cast turns anything that is not an Animator Project into null. GetResult assigns
      // this value to every storyboard it creates.
      set
      {
        project = value as Animator.Model.Project;
      }
    }

    public int SortNum
    {
      get { return 200; }
    }

    public int Version
    {
      get { return 1; }
    }

    /// <summary>
    /// Deletes the images recorded by the most recent GetResult, which replaces the list on each
    /// call. Paths that no longer exist are skipped.
    /// </summary>
    public void CleanUp()
    {
      foreach (var f in tempFiles)
      {
        if (File.Exists(f))
          File.Delete(f);
      }
    }

    /// <summary>
    /// Saves the current wizard state through a new DiskModel, reading the view model from the
    /// window that GetWindow created.
    /// </summary>
    public void Save(string filename)
    {
      DiskModel dm = new DiskModel();
      dm.Save(filename, win.ViewModel);
    }

    /// <summary>
    /// This is the modal path: it builds or reuses the window, returns scenes only for an OK result
    /// and returns null for any other result.
    /// </summary>
    public System.Collections.IEnumerable ShowTemplateDialog(string templateSettingsJson)
    {
      GetWindow(templateSettingsJson);

      win.ShowDialog();

      if (win.Result != System.Windows.MessageBoxResult.OK)
        return null;
      else
        return GetResult();
    }
    private Animator.Model.Project project;
    public int ProductNr
    {
      get { return 100; }
    }

    List<string> tempFiles;
    public event EventHandler WizardCancel;
    public event EventHandler WizardFinish;
    WizardWindow win;

    public bool CanPreview()
    {
      return win.ViewModel.CanGotoOk();
    }

    public bool CanSave()
    {
      return win.ViewModel.CanGotoOk();
    }
    public bool CanBack()
    {
      return win.ViewModel.CanPrev;
    }
    public bool CanCancel()
    {
      return win.ViewModel.CanCancel;
    }
    public bool CanNext()
    {
      return win != null && win.ViewModel != null && win.ViewModel.CanNext;
    }

    /// <summary>
    /// Clearing win makes the next GetWindow create a new view model and reload it from the
    /// settings JSON.
    /// </summary>
    public void DisposeWindow()
    {
      if (win != null)
      {
        win.Close();
        win = null;
      }
    }

    public void DoBack()
    {
      win.ViewModel.DoPrev();
    }
    public void DoCancel()
    {
      win.ViewModel.DoCancel();
    }
    public void DoNext()
    {
      win.ViewModel.DoNext();
    }

    /// <summary>
    /// Builds one scene holding a main storyboard, a background box, three elements per product and
    /// one hover storyboard per product. The work runs under a wait cursor.
    /// </summary>
    public System.Collections.IEnumerable GetResult()
    {
      List<Animator.Model.Scene> result = new List<Animator.Model.Scene>();

      using (new A5Core.Helper.WaitCursor())
      {
        this.tempFiles = new List<string>();
        Animator.Model.Scene scene = new Animator.Model.Scene();
        scene.SceneName = TemplateProductPresentation.Properties.Resources.ProductPresentation;
        scene.AutoStart = true;
        scene.BackgroundColor = "#ffffff";

        result.Add(scene);

        // Hauptzeitleiste
        var stb_Main = new Animator.Model.Storyboard();
        stb_Main.Project = this.project;
        stb_Main.IsMainStoryboard = true;
        stb_Main.Name = TemplateProductPresentation.Properties.Resources.Hauptzeitleiste;
        stb_Main.Scene = scene;
        scene.Storyboards.Add(stb_Main);

        // Each product takes three descending z-indices: large image, thumbnail, then thumbnail
        // box. For 2 products the count starts at 7 and the elements get 7, 6, 5, 4, 3, 2, all
        // above the background box at 1.
        int zIndex = win.ViewModel.Products.Count * 3 + 1;
        double maxPixWidth = win.ViewModel.SizeLimitWidth;
        double maxPixHeight = win.ViewModel.SizeLimitHeight;

        // Without limits, the area becomes the largest width and the largest height over all
        // products, never below 10. For example, images of 800x600 and 300x900 give an area of
        // 800x900.
        if (!win.ViewModel.UseSizeLimits)
        {
          // ein Rahmen von 5 px Dicke soll in die Mitte
          maxPixWidth = 10;
          maxPixHeight = 10;

          foreach (var item in win.ViewModel.Products)
          {
            if (item.SourcePixelSize.Width > maxPixWidth)
              maxPixWidth = item.SourcePixelSize.Width;
            if (item.SourcePixelSize.Height > maxPixHeight)
              maxPixHeight = item.SourcePixelSize.Height;
          }
        }

        double ftProductOrigin = maxPixWidth / maxPixHeight;

        // Balken unten
        double minPixWidth = 40;
        double minPixHeight = 40;

        // The thumbnail slot is 40 on its shorter side and follows the area's aspect ratio on the
        // longer side. A 400x266 area gives a ratio of about 1.504 and a slot of about 60.2x40; a
        // 266x400 area gives about 40x60.2.
        if (maxPixWidth > maxPixHeight)
          minPixWidth = minPixWidth * ftProductOrigin;
        else
          minPixHeight = minPixHeight / ftProductOrigin;

        // Der große Hintergrund für die Produkte
        var bgBox = new EBox();
        bgBox.Name = TemplateProductPresentation.Properties.Resources.BoxName;
        bgBox.BackgroundColor = "#ffffff";
        bgBox.ZIndex = 1;
        bgBox.Left = 4;
        bgBox.Top = 4;
        bgBox.Width = maxPixWidth + 10;
        bgBox.Height = maxPixHeight + 10;

        bgBox.ShadowBlurRadius = 6;
        bgBox.ShadowColor = "#8e8e8e";

        bgBox.IsExpanded = false;
        scene.Elements.Add(bgBox);

        var animLeft = new Animation();
        animLeft.Element = bgBox;
        animLeft.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
        animLeft.Storyboard = stb_Main;
        stb_Main.Animations.Add(animLeft);

        var animTop = new Animation();
        animTop.Element = bgBox;
        animTop.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
        animTop.Storyboard = stb_Main;
        stb_Main.Animations.Add(animTop);


        // Das erste Bild zuerst anzeigen
        int imgIndex = 0;
        // Die Elemente für die einzelnen Storyboards generieren
        List<Tuple<EImage, EImage>> tupleListForStoryboards = new List<Tuple<EImage, EImage>>();

        // Products are processed in SortNum order. imgIndex counts them, so only the first large
        // image starts visible and each thumbnail moves one slot to the right.
        foreach (var prod in win.ViewModel.Products.OrderBy(prod => prod.SortNum))
        {
          // The thumbnail made during DiskModel load is recorded here so CleanUp removes it too.
          tempFiles.Add(prod.ThumbName);

          // Das Bild muss auf die Größe skaliert werden, sonst verliert es die Auflösung
          var img = new EImage();
          // The element Id makes the temp file name unique per element. The image is resized to
          // the area so that it keeps its resolution at the displayed size.
          var fileName = Path.Combine(Path.GetTempPath(), img.Id.ToString() + Path.GetExtension(prod.SourceFileName));
          var resSize = A5Model.Helper.ImageHelper.CreateResizedImage_KeepFileFormat(prod.SourceFileName, fileName, maxPixWidth, maxPixHeight, false);
          tempFiles.Add(fileName);
          img.BackgroundImagePath = fileName;
          img.Name = Path.GetFileNameWithoutExtension(prod.SourceFileName);
          // Centres the resized image in the box. With a box spanning 4 to 414 and a 300-wide
          // result, Left is 4 + 205 - 150 = 59.
          img.Left = bgBox.Left + bgBox.Width / 2 - resSize.Width / 2;
          img.Top = bgBox.Top + bgBox.Height / 2 - resSize.Height / 2;
          img.Width = resSize.Width;
          img.Height = resSize.Height;
          img.ZIndex = zIndex--;
          img.Visible = (imgIndex == 0);
          img.IsExpanded = false;
          scene.Elements.Add(img);

          animLeft = new Animation();
          animLeft.Element = img;
          animLeft.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
          animLeft.Storyboard = stb_Main;
          stb_Main.Animations.Add(animLeft);

          animTop = new Animation();
          animTop.Element = img;
          animTop.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
          animTop.Storyboard = stb_Main;
          stb_Main.Animations.Add(animTop);

          // Das miniatur-Bild
          var thumbFileName = Path.Combine(Path.GetTempPath(), img.Id.ToString() + "TH" + Path.GetExtension(prod.SourceFileName));
          var resSizeMin = A5Model.Helper.ImageHelper.CreateResizedImage_KeepFileFormat(prod.SourceFileName, thumbFileName, minPixWidth, minPixHeight, false);
          tempFiles.Add(thumbFileName);

          var imgMin = new EImage();
          imgMin.BackgroundImagePath = thumbFileName;
          imgMin.Name = Path.GetFileNameWithoutExtension(prod.SourceFileName) + " min";
          // Slot i starts at the box's left edge plus i times the slot width plus 6. With a slot
          // width of about 60.2, slot 1 starts near 70.2.
          var xMore = bgBox.Left + imgIndex * (6 + minPixWidth);   // 4px Rand und 2 px die Rahmenbreite um das miniatur bild
          imgMin.Left = xMore + minPixWidth / 2 - resSizeMin.Width / 2 + 2;
          // The thumbnail sits 10 below the box and is centred vertically in its slot. The white
          // box behind it starts 2 higher, at 8, and is 2 larger, so it frames the slot.
          imgMin.Top = bgBox.Top + bgBox.Height + 10 + minPixHeight / 2 - resSizeMin.Height / 2;
          imgMin.Width = resSizeMin.Width;
          imgMin.Height = resSizeMin.Height;
          imgMin.ZIndex = zIndex--;
          imgMin.IsExpanded = false;
          scene.Elements.Add(imgMin);

          animLeft = new Animation();
          animLeft.Element = imgMin;
          animLeft.Property = AnimatableProperties.Instance.GetPropertyByName("Left");
          animLeft.Storyboard = stb_Main;
          stb_Main.Animations.Add(animLeft);

          animTop = new Animation();
          animTop.Element = imgMin;
          animTop.Property = AnimatableProperties.Instance.GetPropertyByName("Top");
          animTop.Storyboard = stb_Main;
          stb_Main.Animations.Add(animTop);

          // Der weiße Hintergrund hinter dem miniatur-Bild
          var bgMin = new EBox();
          bgMin.Name = System.IO.Path.GetFileNameWithoutExtension(prod.SourceFileName) + " box";
          bgMin.BackgroundColor = "#ffffff";
          bgMin.ZIndex = zIndex--;
          bgMin.Left = xMore;
          bgMin.Top = bgBox.Top + bgBox.Height + 8;
          bgMin.Width = minPixWidth + 2;
          bgMin.Height = minPixHeight + 2;
          bgMin.BorderColorBottom = "#EAEAEA";
          bgMin.BorderColorLeft = "#EAEAEA";
          bgMin.BorderColorRight = "#EAEAEA";
          bgMin.BorderColorTop = "#EAEAEA";
          bgMin.BorderWidthBottom = 1;
          bgMin.BorderWidthLeft = 1;
          bgMin.BorderWidthRight = 1;
          bgMin.BorderWidthTop = 1;
          bgMin.IsExpanded = false;
          scene.Elements.Add(bgMin);

          // Pairs each large image with its thumbnail so the next loop can make a storyboard for
          // each product.
          tupleListForStoryboards.Add(new Tuple<EImage, EImage>(img, imgMin));

          imgIndex++;
        }

        // Die Storyboards mit ihren Keyframes erzeugen

        foreach (var tupel in tupleListForStoryboards)
        {
          var stb = new Animator.Model.Storyboard();
          stb.Project = this.project;
          stb.IsMainStoryboard = false;
          stb.Name = tupel.Item1.Name + " over";
          stb.Scene = scene;
          scene.Storyboards.Add(stb);

          // Visible für alle
          foreach (var tupel2 in tupleListForStoryboards)
          {
            var anim = new Animation();
            anim.Element = tupel2.Item1;
            anim.Property = AnimatableProperties.Instance.GetPropertyByName("Visible");
            anim.Storyboard = stb;
            stb.Animations.Add(anim);

            var keyF = new KeyFrame();
            keyF.KeyTime = new TimeSpan(0, 0, 0);
            keyF.IsHiddenSbStart = true;
            keyF.Animation = anim;
            keyF.KeyValue = (tupel2 == tupel);
            keyF.TimingFunction = new EasingItem("Linear", Animator.Model.Easing.EasingType.Linear);
            anim.KeyFrames.Add(keyF);
            Animator.Classes.AnimationHelper.AdjustPrevNextKeys(keyF, anim);

            var keyF2 = new KeyFrame();
            keyF2.KeyTime = new TimeSpan(0, 0, 0);
            keyF2.IsHiddenSbStart = false;
            keyF2.Animation = anim;
            keyF2.KeyValue = (tupel2 == tupel);
            keyF2.TimingFunction = new EasingItem("Ease In/Out", Animator.Model.Easing.EasingType.EaseInOut);
            anim.KeyFrames.Add(keyF2);
            Animator.Classes.AnimationHelper.AdjustPrevNextKeys(keyF2, anim);
          }

          // Hovering over the thumbnail loads that product's storyboard, which is referenced by
          // its IdExt.
          tupel.Item2.OnMouseOver = EventTypes.LoadTimeLine;
          tupel.Item2.OnMouseOverParam = stb.IdExt.ToString();
        }
      }
      return result;
    }

    public System.Windows.Window GetWindow(string templateSettingsJson)
    {
      // The window and view model are created only once; later calls return the same window and
      // ignore templateSettingsJson.
      if (win == null)
      {
        // Zuerst ein ViewModel erstellen
        var vm = new Presentation();

        if (!string.IsNullOrEmpty(templateSettingsJson))
        {
          // Daten aus den Templates laden
          DiskModel dm = new DiskModel();
          dm.Load(templateSettingsJson, vm);
        }

        win = new WizardWindow();
        win.ViewModel = vm;
      }

      return win;
    }

    private bool isWizardMode = false;

    public bool GetWizardMode()
    {
      return isWizardMode;
    }

    /// <summary>
    /// Requires win. Handlers are removed before being added, so repeated calls leave exactly one
    /// subscription each. Turning wizard mode off leaves the handlers attached, but they check
    /// isWizardMode and then raise nothing.
    /// </summary>
    public void SetWizardMode(bool wizardMode)
    {
      isWizardMode = wizardMode;
      win.ViewModel.ShowChrome = !isWizardMode;

      if (isWizardMode)
      {
        win.ViewModel.DoOk -= ViewModel_DoOk;
        win.ViewModel.DoOk += ViewModel_DoOk;
        win.ViewModel.DoCancelEvent -= ViewModel_DoCancel;
        win.ViewModel.DoCancelEvent += ViewModel_DoCancel;
      }
    }

    private void ViewModel_DoCancel(object sender, EventArgs e)
    {
      if (isWizardMode)
      {
        // Raised with null sender and null arguments, so subscribers cannot tell which template
        // raised it from the event itself.
        WizardCancel?.Invoke(null, null);
      }
    }

    private void ViewModel_DoOk(object sender, EventArgs e)
    {
      if (isWizardMode)
      {
        WizardFinish?.Invoke(null, null);
      }
    }

    public bool GIFExportEnabled
    {
      get { return false; }
    }

    public void GIFExportDoPrepare(object projectObj)
    {
      var project = (Animator.Model.Project)projectObj;
    }

    public void GetStoryboardFor(object projectObj, TimeSpan gifTime, out object sceneObj, out object storyboardObj)
    {
      var project = (Animator.Model.Project)projectObj;

      sceneObj = null;
      storyboardObj = null;
    }

    public TimeSpan GetGIFDuration(object projectObj)
    {
      var project = (Animator.Model.Project)projectObj;
      return TimeSpan.Zero;
    }

    public void ReActivateAfterCompleted()
    {
    }
  }
}
