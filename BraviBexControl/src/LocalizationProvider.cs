namespace BraviBexControl
{
    /// <summary>
    /// Looks up the texts of the dialogs by key in the resources of BraviBexControl.
    /// </summary>
    public static class LocalizationProvider
    {
        public static string GetLocalizedString(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
        }
    }
}
