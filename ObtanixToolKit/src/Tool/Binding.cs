/*
 * Keeps one named property equal on two objects, in both directions, through reflection. The
 * source reports changes through INotifyPropertyChanged. The target must expose a public property
 * of that name and a "<name>Changed" event of type EventHandler. Each change is copied to the
 * other side only when the two values differ, and a flag stops the resulting change event from
 * echoing back. BindingCollection builds one Binding per property name and disposes them all
 * together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    public class Binding : IDisposable
    {
        string _propertyName;
        object _target;
        INotifyPropertyChanged _source;
        /// <summary>
        /// True while one side is being written, so the change event this raises on the other side
        /// is ignored instead of copied back.
        /// </summary>
        bool _notifyingPropertyChanged;

        public Binding(string propertyName, object target, INotifyPropertyChanged source)
        {
            _propertyName = propertyName;
            _target = target;
            _source = source;

            // Only subscribes; no value is copied until one side first reports a change.
            Bind();
        }

        public void Dispose()
        {
            EventInfo targetPropertyChangedEvent = _target.GetType().GetEvent(_propertyName + "Changed");
            // A new delegate for the same method and instance compares equal to the one added in
            // Bind, so this removes it.
            targetPropertyChangedEvent.RemoveEventHandler(_target, new EventHandler(TargetPropertyChanged));
            
            _source.PropertyChanged -= new PropertyChangedEventHandler(SourcePropertyChanged);
        }

        void Bind()
        {
            EventInfo targetPropertyChangedEvent = _target.GetType().GetEvent(_propertyName + "Changed");
            targetPropertyChangedEvent.AddEventHandler(_target, new EventHandler(TargetPropertyChanged));

            _source.PropertyChanged += new PropertyChangedEventHandler(SourcePropertyChanged);
        }

        void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The source event covers all of its properties, so other properties are filtered out
            // by name; the target event already fires for just this property.
            if (e.PropertyName != _propertyName || _notifyingPropertyChanged)
            {
                return;
            }

            try
            {
                _notifyingPropertyChanged = true;

                object sourceValue = GetPropertyValue(_source);
                object targetValue = GetPropertyValue(_target);
                
                if (!AreEqual(sourceValue, targetValue))
                {
                    PropertyInfo property = _target.GetType().GetProperty(_propertyName);
                    property.SetValue(_target, sourceValue, null);
                }
            }
            finally
            {
                _notifyingPropertyChanged = false;
            }
        }

        void TargetPropertyChanged(object sender, EventArgs e)
        {
            if (_notifyingPropertyChanged)
            {
                return;
            }

            try
            {
                _notifyingPropertyChanged = true;

                object targetValue = GetPropertyValue(_target);
                object sourceValue = GetPropertyValue(_source);

                if (!AreEqual(targetValue, sourceValue))
                {
                    PropertyInfo property = _source.GetType().GetProperty(_propertyName);
                    property.SetValue(_source, targetValue, null);
                }
            }
            finally
            {
                _notifyingPropertyChanged = false;
            }
        }

        object GetPropertyValue(object obj)
        {
            PropertyInfo property = obj.GetType().GetProperty(_propertyName);
            return property.GetValue(obj, null);
        }

        /// <summary>
        /// Reference-equal objects, including two nulls, count as equal, and lists are compared
        /// element by element. For example, two separate lists each holding 1 and 2 are equal, so
        /// no write happens.
        /// </summary>
        bool AreEqual(object obj1, object obj2)
        {
            if (obj1 == obj2)
            {
                return true;
            }

            if (obj1 is IList && obj2 is IList)
            {
                return AreEqualLists((IList)obj1, (IList)obj2);
            }

            return obj1 != null && obj1.Equals(obj2);
        }

        bool AreEqualLists(IList list1, IList list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                if (!AreEqual(list1[i], list2[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Generic Bindings Class
    /// </summary>
    public class BindingCollection : IDisposable
    {
        private readonly List<IDisposable> _bindings = new List<IDisposable>();

        /// <summary>
        /// The source comes first here but last in Binding's constructor.
        /// </summary>
        public BindingCollection(INotifyPropertyChanged source, object target, params string[] properties)
        {
            foreach (string property in properties)
            {
                _bindings.Add(new Binding(property, target, source));
            }
        }

        public void Dispose()
        {
            foreach (IDisposable binding in _bindings)
            {
                binding.Dispose();
            }
            // Clearing after disposal makes a second Dispose call do nothing.
            _bindings.Clear();
        }
    }
}
