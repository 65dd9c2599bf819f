using System.Collections.Generic;

namespace Obtanix.Localize
{
    /// <summary>
    /// A part of a tool with texts to translate: it hands over its translation keys, and assigns
    /// or drops them through LocalizationProvider.
    /// </summary>
    public interface ILocalizable
    {
        void AddLocalizationIndicesTo(ICollection<string> indices);

        void AssignLocalizationIndices();

        void ClearLocalizationIndices();
    }
}
