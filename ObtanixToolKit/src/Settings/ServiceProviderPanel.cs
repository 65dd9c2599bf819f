/*
 * Answers service requests by passing each one to the parent control when that parent is itself an
 * IServiceProvider, and returns null otherwise. It also owns a component container, which it
 * disposes along with itself.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Settings
{
   public class ServiceProviderPanel : Panel, IServiceProvider
   {
      private System.ComponentModel.Container _components;

      public ServiceProviderPanel()
      {
         InitializeComponent();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && _components != null)
            _components.Dispose();
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         _components = new System.ComponentModel.Container();
      }

      public object GetService(Type serviceType)
      {
         IServiceProvider serviceProvider = Parent as IServiceProvider;
         if (serviceProvider == null)
            return null;
         return serviceProvider.GetService(serviceType);
      }
   }
}
