/*
 * Persists the product wizard's settings as JSON. Save copies orientation, size limits and each
 * product's selection, sort number, source path and pixel size from a Presentation into this
 * object, then writes the whole object as UTF-8 text. Load parses a JSON string into a separate
 * DiskModel and pushes those values back into a Presentation. Thumbnail paths are not written;
 * DProduct.ToProduct makes a fresh thumbnail for each product while loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using A5Model.Model;
using Newtonsoft.Json;

namespace TemplateProductPresentation
{
  public class DiskModel : DiskModelBase
  {
    public List<DProduct> dProducts { get; set; }

    public bool IsHoch { get; set; }

    public int SizeLimitHeight { get; set; }

    public int SizeLimitWidth { get; set; }

    public bool UseSizeLimits { get; set; }

    public class DProduct
    {
      public string FileName { get; set; }

      public bool IsSelected { get; set; }

      public int SortNum { get; set; }

      public string SourceFileName { get; set; }

      public Size SourcePixelSize { get; set; }

      /// <summary>
      /// Rebuilds a view-model Product and writes a new thumbnail of at most 100 by 75 into the
      /// temp folder. The file gets a GUID name and the source file's extension, so each load
      /// produces new, distinct thumbnail paths.
      /// </summary>
      public Product ToProduct()
      {
        Product p = new Product();

        p.IsSelected = this.IsSelected;
        p.SortNum = this.SortNum;
        p.SourceFileName = this.SourceFileName;
        p.SourcePixelSize = this.SourcePixelSize;

        p.ThumbName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(this.SourceFileName));
        A5Model.Helper.ImageHelper.CreateResizedImage_KeepFileFormat(this.SourceFileName, p.ThumbName, 100, 75, false);

        return p;
      }
    }

    public DiskModel()
    {
      dProducts = new List<DProduct>();

      TypeName = this.GetType().Namespace;
    }

    public void Save(string filename, Presentation presentation)
    {
      this.IsHoch = presentation.IsHoch;
      this.SizeLimitHeight = presentation.SizeLimitHeight;
      this.SizeLimitWidth = presentation.SizeLimitWidth;
      this.UseSizeLimits = presentation.UseSizeLimits;

      // Products are appended to dProducts without clearing it, so each Save call needs a fresh
      // DiskModel, as Template.Save creates.
      foreach (var p in presentation.Products)
      {
        var dItem = new DProduct();
        dItem.IsSelected = p.IsSelected;
        dItem.SortNum = p.SortNum;
        dItem.SourceFileName = p.SourceFileName;
        dItem.SourcePixelSize = p.SourcePixelSize;

        dProducts.Add(dItem);
      }

      var json = JsonConvert.SerializeObject(this);
      File.WriteAllText(filename, json, Encoding.UTF8);
    }

    public void Load(string json, Presentation presentation)
    {
      DiskModel dm = JsonConvert.DeserializeObject<DiskModel>(json);

      // Orientation is applied before the size limits because the IsHoch and IsQuer setters swap
      // width and height; the stored limits assigned afterwards overwrite whatever the swap
      // produced.
      presentation.IsHoch = dm.IsHoch;
      presentation.IsQuer = !dm.IsHoch;

      presentation.SizeLimitHeight = dm.SizeLimitHeight;
      presentation.SizeLimitWidth = dm.SizeLimitWidth;
      presentation.UseSizeLimits = dm.UseSizeLimits;

      foreach (var dp in dm.dProducts)
      {
        var p = dp.ToProduct();
        presentation.Products.Add(p);
      }
    }
  }
}
