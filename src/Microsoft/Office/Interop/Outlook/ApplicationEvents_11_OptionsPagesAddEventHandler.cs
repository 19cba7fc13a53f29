namespace Microsoft.Office.Interop.Outlook
{
    #region ApplicationEvents_11_OptionsPagesAddEventHandler
    /// <summary>
    /// Represents the method that handles the OptionsPagesAdd event.
    /// </summary>
    /// <param name="Pages">The Pages object that represents the collection of property page objects that appear in the
    /// Outlook Options dialog box. Custom property pages are added to this object through the OptionsPagesAdd event. </param>
    [System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ApplicationEvents_11_OptionsPagesAddEventHandler")]
    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Microsoft.Office.Interop.Outlook.PropertyPages Pages);
    #endregion
}
