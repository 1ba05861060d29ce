#pragma warning disable

//
// Avoid warnings about the unused System.Xml import if application does not have any XAML files.
//
using System.Xml;

//
// Suppress warnings about [Obsolete] member usage in generated code.
//
#pragma warning disable CS0612, CS0618

namespace Blazor.UI.MauiHybrid.Blazor_UI_MauiHybrid_XamlTypeInfo
{
    internal delegate object Activator();
    internal delegate void AddToCollection(object instance, object item);
    internal delegate void AddToDictionary(object instance, object key, object item);
    internal delegate object BoxInstanceMethod(object instance);
    internal delegate object CreateFromStringMethod(string args);
    internal delegate object Getter(object instance);
    internal delegate void Setter(object instance, object value);
    internal delegate void StaticInitializer();
}
