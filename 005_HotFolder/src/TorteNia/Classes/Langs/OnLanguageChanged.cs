namespace TorteNia.Classes.Langs
{
    /// <summary>
    /// Raised by SupportedLangs with the language just selected.
    /// </summary>
    public delegate void OnLanguageChanged(SupportedLang lang);
}
