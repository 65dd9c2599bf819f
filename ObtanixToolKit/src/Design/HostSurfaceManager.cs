using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Makes the design surfaces the tool's pages are designed on (the main window's and the
    /// designed settings editors'); the services added to it are shared by all its surfaces.
    /// </summary>
    public class HostSurfaceManager : DesignSurfaceManager
    {
        public HostSurfaceManager(IServiceProvider parentProvider)
            : base(parentProvider)
        {
        }

        /// <summary>
        /// The services shared by the surfaces.
        /// </summary>
        public IServiceContainer Services
        {
            get { return ServiceContainer; }
        }

        /// <summary>
        /// A surface whose root is a page view; its services come from the requester first, then
        /// from this manager.
        /// </summary>
        public DesignSurface CreatePageSurface(IServiceProvider requester)
        {
            return CreatePageSurface(requester, typeof(PageView));
        }

        /// <summary>
        /// A surface whose root is a page view of the type given. It has a menu command service
        /// (which the root designer fills with the edit commands) and the copy and paste service of
        /// the tool's components, and keeps the text of the controls sited on it.
        /// </summary>
        public DesignSurface CreatePageSurface(IServiceProvider requester, Type pageViewType)
        {
            DesignSurface surface = CreateDesignSurface(requester);
            IServiceContainer services = (IServiceContainer)surface.GetService(typeof(IServiceContainer));
            SurfaceServices surfaceServices = new SurfaceServices(surface);
            services.AddService(typeof(IMenuCommandService), new MenuCommandService(surfaceServices));
            DesignerSerializationProvider serializationProvider = new DesignerSerializationProvider(surface);
            services.AddService(typeof(IDesignerSerializationService), serializationProvider);
            services.AddService(typeof(ComponentSerializationService), serializationProvider);
            new ControlTextKeeper(surface);
            surface.BeginLoad(new PageViewLoader(pageViewType, surfaceServices));
            return surface;
        }

        /// <summary>
        /// A plain surface: the surfaces are not followed here beyond the services they share
        /// (Mono's manager asks a surface for services as it is disposed, when it has none).
        /// </summary>
        protected override DesignSurface CreateDesignSurfaceCore(IServiceProvider parentProvider)
        {
            return new DesignSurface(parentProvider);
        }

        /// <summary>
        /// Loads a page view as the root of the surface; as the surface is disposed (its loader
        /// first) its services are given no more.
        /// </summary>
        private class PageViewLoader : DesignerLoader
        {
            private readonly Type _pageViewType;
            private readonly SurfaceServices _surfaceServices;

            public PageViewLoader(Type pageViewType, SurfaceServices surfaceServices)
            {
                _pageViewType = pageViewType;
                _surfaceServices = surfaceServices;
            }

            public override void BeginLoad(IDesignerLoaderHost host)
            {
                host.CreateComponent(_pageViewType);
                host.EndLoad(_pageViewType.FullName, true, null);
            }

            public override void Dispose()
            {
                _surfaceServices.Release();
            }
        }

        /// <summary>
        /// The surface's services for its menu command service, until the surface is disposed:
        /// the service asks for them again as the surface disposes it, after which Mono's surface
        /// has none to give.
        /// </summary>
        private class SurfaceServices : IServiceProvider
        {
            private DesignSurface _surface;

            public SurfaceServices(DesignSurface surface)
            {
                _surface = surface;
            }

            public object GetService(Type serviceType)
            {
                return _surface == null ? null : _surface.GetService(serviceType);
            }

            public void Release()
            {
                _surface = null;
            }
        }

        /// <summary>
        /// A designer may set a control's text to its name as the control is sited (Mono's control
        /// designer does, on every control); the text the control had is put back.
        /// </summary>
        private class ControlTextKeeper
        {
            private readonly Dictionary<IComponent, string> _texts = new Dictionary<IComponent, string>();

            public ControlTextKeeper(DesignSurface surface)
            {
                IComponentChangeService changes = (IComponentChangeService)surface.GetService(typeof(IComponentChangeService));
                changes.ComponentAdding += (sender, e) =>
                {
                    Control control = e.Component as Control;
                    if (control != null)
                    {
                        _texts[control] = control.Text;
                    }
                };
                changes.ComponentAdded += (sender, e) =>
                {
                    string text;
                    if (_texts.TryGetValue(e.Component, out text))
                    {
                        _texts.Remove(e.Component);
                        Control control = (Control)e.Component;
                        if (control.Text != text)
                        {
                            control.Text = text;
                        }
                    }
                };
            }
        }
    }
}
