// Stand-in for the outside library Xceed.Wpf.Toolkit: the XAML namespace that the panels name.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
