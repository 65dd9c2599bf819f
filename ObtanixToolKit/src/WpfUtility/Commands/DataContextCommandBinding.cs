using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
    /// <summary>
    /// Binds a command to methods of the data context of the element whose CommandBindings hold
    /// this binding, named by Executed and CanExecute: Executed names a method taking no argument or
    /// the command's parameter; CanExecute a method of the same kind returning bool, or a bool
    /// property. A name may be a path through the data context's properties to another object's
    /// member ("HelpMenuViewModel.ShowAbout"). Without a CanExecute name the command can always
    /// execute; with no data context (or a null object on the path) it cannot.
    /// </summary>
    public class DataContextCommandBinding : CommandBinding
    {
        public DataContextCommandBinding()
        {
            base.Executed += OnExecuted;
            base.CanExecute += OnCanExecute;
        }

        public DataContextCommandBinding(ICommand command)
            : this()
        {
            Command = command;
        }

        /// <summary>
        /// The name of the data context's method run when the command executes.
        /// </summary>
        public new string Executed { get; set; }

        /// <summary>
        /// The name of the data context's method or property telling whether the command can
        /// execute.
        /// </summary>
        public new string CanExecute { get; set; }

        private static object DataContextOf(object sender)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                return element.DataContext;
            }
            var contentElement = sender as FrameworkContentElement;
            return contentElement != null ? contentElement.DataContext : null;
        }

        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string name = Executed;
            object target = Target(DataContextOf(sender), ref name);
            if (target == null || string.IsNullOrEmpty(name))
            {
                return;
            }
            Call(target, name, e.Parameter);
            e.Handled = true;
        }

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string name = CanExecute;
            object target = Target(DataContextOf(sender), ref name);
            if (target == null || Target(DataContextOf(sender), Executed) == null)
            {
                e.CanExecute = false;
            }
            else if (string.IsNullOrEmpty(name))
            {
                e.CanExecute = true;
            }
            else
            {
                PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                e.CanExecute = property != null ? (bool)property.GetValue(target, null) : (bool)Call(target, name, e.Parameter);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The object whose member the name (a path) ends in, the name becoming that member's; null
        /// where the data context or an object on the path is null.
        /// </summary>
        private static object Target(object dataContext, ref string name)
        {
            string[] path = (name ?? string.Empty).Split('.');
            object target = dataContext;
            for (int i = 0; i < path.Length - 1 && target != null; i++)
            {
                target = target.GetType().GetProperty(path[i], BindingFlags.Public | BindingFlags.Instance).GetValue(target, null);
            }
            name = path[path.Length - 1];
            return target;
        }

        private static object Target(object dataContext, string name)
        {
            return Target(dataContext, ref name);
        }

        /// <summary>
        /// Calls the data context's public method of that name, with the parameter where it takes
        /// one.
        /// </summary>
        private static object Call(object dataContext, string name, object parameter)
        {
            foreach (MethodInfo method in dataContext.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.Name != name)
                {
                    continue;
                }
                int count = method.GetParameters().Length;
                if (count == 0)
                {
                    return method.Invoke(dataContext, null);
                }
                if (count == 1)
                {
                    return method.Invoke(dataContext, new[] { parameter });
                }
            }
            throw new MissingMethodException(dataContext.GetType().FullName, name);
        }
    }
}
