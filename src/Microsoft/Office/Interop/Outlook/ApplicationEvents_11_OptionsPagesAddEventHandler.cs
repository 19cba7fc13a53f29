namespace Microsoft.Office.Interop.Outlook
{
    #region ApplicationEvents_11_OptionsPagesAddEventHandler
    /// <summary>
    /// Represents the method that handles the OptionsPagesAdd event.
    /// </summary>
    /// <param name="Pages">The Pages object that represents the collection of property page objects that appear in the
    /// Outlook Options dialog box. Custom property pages are added to this object through the OptionsPagesAdd event. </param>
    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Microsoft.Office.Interop.Outlook.PropertyPages Pages);
    #endregion
}
