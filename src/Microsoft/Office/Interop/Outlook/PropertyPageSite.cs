/*
 * Declares the COM site interface through which a property page reports, via OnStatusChange, that
 * its state changed.
 */
namespace Microsoft.Office.Interop.Outlook
{
    [System.Runtime.InteropServices.Guid("0006307F-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImport()]
    public interface PropertyPageSite
    {
        [System.Runtime.InteropServices.DispId(0x2100)]
        void OnStatusChange();
    }
}
