/*
 * Extension methods for INotifyPropertyChanged plumbing. Notify raises PropertyChanged with the
 * property name and source taken from a lambda such as () => Name. SubscribeToChange attaches a
 * handler that runs only for one named property, with the name given either as such a lambda or as
 * a string.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Obtanix.ToolKit.Tool
{
    public static class NotificationExtensions
    {
        public static void Notify(this PropertyChangedEventHandler eventHandler, Expression<Func<object>> expression)
        {
            if (eventHandler == null)
            {
                // No one is listening...
                return;
            }

            var members = BindingHelper.GetMemberExpression(expression);
            // The member's target must be a constant, and its value becomes the event's sender.
            // Any other shape is traced and no event is raised.
            var constantExpression = members.Expression as ConstantExpression;
            if (constantExpression == null)
            {
                System.Diagnostics.Trace.WriteLine("ConstantExpression was null during property notification. Some properties may not work correctly.");
                return;
            }

            // Marshall the notification to the UI thread and send the notification
            UIContext.Run(() =>
            {
                // Each subscriber is called separately and its exceptions are swallowed, so one
                // failing handler does not stop the rest.
                foreach (Delegate del in eventHandler.GetInvocationList())
                {
                    try
                    {
                        del.DynamicInvoke(constantExpression.Value, new PropertyChangedEventArgs(members.Member.Name));
                    }
                    catch { }
                }
            });
        }

        public static void SubscribeToChange<T>(this T objectThatNotifies, Expression<Func<object>> expression, PropertyChangedHandler<T> handler)
            where T : INotifyPropertyChanged
        {
            objectThatNotifies.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
            {
                // Ensure the event was for the expression
                if (e.PropertyName != null && !e.PropertyName.Equals(BindingHelper.Name(expression)))
                {
                    return;
                }

                // The handler receives the subscribed object, not the event's sender.
                handler(objectThatNotifies);
            };
        }

        public static void SubscribeToChange(this INotifyPropertyChanged objectThatNotifies, Expression<Func<object>> expression, PropertyChangedHandler<INotifyPropertyChanged> handler)
        {
            objectThatNotifies.SubscribeToChange<INotifyPropertyChanged>(expression, handler);
        }

        public static void SubscribeToChange(this INotifyPropertyChanged objectThatNotifies, string propertyName, PropertyChangedHandler<INotifyPropertyChanged> handler)
        {
            objectThatNotifies.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
            {
                // Ensure the event was for the expression
                if (e.PropertyName != null && !e.PropertyName.Equals(propertyName))
                {
                    return;
                }

                handler(objectThatNotifies);
            };
        }
    }
}
