/*
 * Declares the COM collection that an OptionsPagesAdd handler receives and fills with custom
 * pages, each added with an optional tab title.
 */
namespace Microsoft.Office.Interop.Outlook
{
    // Represents a collection of Property Page objects.
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("00063080-0000-0000-C000-000000000046")]
    [System.Reflection.DefaultMember("Item")]
    public interface PropertyPages : System.Collections.IEnumerable
    {
        /// <summary>
        /// Page is marshaled as a VARIANT, so any COM-visible object that implements PropertyPage
        /// can be passed.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0x5f)]
        void Add([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Page, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Title);
    }
}
