using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The extender providers of the page components being designed (descriptors that add
    /// properties such as Units to their controls). They are kept here and handed to the design
    /// surface's extender provider service while one is set.
    /// </summary>
    public class ExtenderProviderService
    {
        public static readonly ExtenderProviderService Singleton = new ExtenderProviderService();

        private readonly List<IExtenderProvider> _providers = new List<IExtenderProvider>();
        private IExtenderProviderService _service;

        private ExtenderProviderService()
        {
        }

        /// <summary>
        /// The design surface's service; null while nothing is designed.
        /// </summary>
        public IExtenderProviderService Service
        {
            get { return _service; }
            set
            {
                if (_service != null)
                {
                    _providers.ForEach(_service.RemoveExtenderProvider);
                }
                _service = value;
                if (_service != null)
                {
                    _providers.ForEach(_service.AddExtenderProvider);
                }
            }
        }

        public void AddExtenderProvider(IExtenderProvider provider)
        {
            if (_providers.Contains(provider))
            {
                return;
            }
            _providers.Add(provider);
            if (_service != null)
            {
                _service.AddExtenderProvider(provider);
            }
        }

        public void RemoveExtenderProvider(IExtenderProvider provider)
        {
            if (_providers.Remove(provider) && _service != null)
            {
                _service.RemoveExtenderProvider(provider);
            }
        }
    }
}
