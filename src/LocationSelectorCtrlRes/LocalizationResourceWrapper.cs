using System.Globalization;
using System.Resources;

namespace LocationSelectorCtrlRes
{
    /// <summary>
    /// The control's strings, from Strings.resx in the language that SetLanguage names (falling
    /// back to the neutral strings), and its images.
    /// </summary>
    public class LocalizationResourceWrapper
    {
        private static readonly ResourceManager s_strings = new ResourceManager("LocationSelectorCtrlRes.Strings", typeof(LocalizationResourceWrapper).Assembly);

        private CultureInfo m_culture = CultureInfo.CurrentUICulture;

        public void SetLanguage(string language)
        {
            m_culture = CultureInfo.GetCultureInfo(language);
        }

        public string GetString(string key)
        {
            return s_strings.GetString(key, m_culture);
        }

        public object GetImage(string name)
        {
            return Resources.GetImage(name);
        }
    }
}
