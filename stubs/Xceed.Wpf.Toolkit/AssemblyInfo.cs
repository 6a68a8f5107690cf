// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), written from its callers in this
// solution (not the vendor's code). Maps the toolkit's XAML namespace onto the stand-in's types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]
