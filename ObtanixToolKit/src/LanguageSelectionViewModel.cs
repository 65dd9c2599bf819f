using System.Globalization;
using System.Linq;
using Obtanix.Localize;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The languages the open tool is translated to, for the user to choose the one it is shown
    /// in; the choice is kept for the next start.
    /// </summary>
    public class LanguageSelectionViewModel
    {
        public LanguageSelectionViewModel()
        {
            Cultures = LocalizationProvider.ResourceLocales;
            SelectedCulture = Cultures.Contains(LocalizationProvider.CurrentCulture) ? LocalizationProvider.CurrentCulture : Cultures.FirstOrDefault();
        }

        public CultureInfo[] Cultures { get; private set; }

        public CultureInfo SelectedCulture { get; set; }

        public void AssignSelectedLanguage()
        {
            if (SelectedCulture == null)
            {
                return;
            }
            LocalizationProvider.CurrentCulture = SelectedCulture;
            ApplicationProperties.Singleton.CurrentCulture = SelectedCulture;
        }
    }
}
