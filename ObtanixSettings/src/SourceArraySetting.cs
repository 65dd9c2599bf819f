/*
 * Wraps an array parameter so its elements can be reached by index or enumerated, each access
 * building a new element view over the parameter and that index.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Read-only view of a source array, element by element.
    /// </summary>
    public class SourceArraySetting : IArraySetting1
    {
        private readonly IArrayParameter _setting;

        public SourceArraySetting(IArrayParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 this[uint i]
        {
            get { return new SourceArrayElementSetting1(_setting, i); }
        }

        public IEnumerator<IBasicSetting1> GetEnumerator()
        {
            // Size is read once here, so a Size of 3 yields views for indexes 0, 1 and 2 through
            // the indexer.
            return Enumerable.Range(0, _setting.Size).Select(i => this[(uint)i]).GetEnumerator();
        }
    }
}
