namespace Microsoft.Office.Interop.Outlook
{
    // Defines the basic interface for a property page.
    // This interface is implemented by all user-defined
    // pages, so that we can retrieve and set their state.
    [System.Runtime.InteropServices.Guid("0006307E-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImport()]
    public interface PropertyPage
    {
        // Retrieves the name of the Help File and the Help context ID.
        void GetPageInfo([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string HelpFile, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref int HelpContext);
        /// <summary>
        /// Outlook reads this to decide whether to enable Apply; it only calls Apply while this
        /// returns true.
        /// </summary>
        bool Dirty { get; }
        /// <summary>
        /// Called by Outlook when the user applies or confirms the Options dialog while the page
        /// reports itself dirty.
        /// </summary>
        void Apply();
    }
}
