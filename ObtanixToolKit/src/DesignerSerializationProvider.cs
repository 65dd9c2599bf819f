/*
 * Lets the designer copy and restore components through one custom store type,
 * ToolKitSerializationStore, to which every operation here hands the actual work. Each override
 * first rejects null arguments. It then requires the store to be a ToolKitSerializationStore and
 * throws InvalidOperationException otherwise. The only shared state is the last store made by
 * Serialize(ICollection) or CreateStore. Deserialize(object) compares a passed store's Identifier
 * with that remembered store and, on a match, asks it for its controls instead of running a full
 * deserialization. Serialize(ICollection) keeps only Control instances and closes the store before
 * returning it.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace Obtanix.ToolKit
{
    public class DesignerSerializationProvider : ComponentSerializationService, IDesignerSerializationService
    {
        private IServiceProvider _provider;
        /// <summary>
        /// Set by Serialize(ICollection) and CreateStore, overwritten on each call, and read only
        /// by Deserialize(object) to recognise a store this provider produced.
        /// </summary>
        private ToolKitSerializationStore _lastCreatedStore;

        public DesignerSerializationProvider(IServiceProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Implements System.ComponentModel.Design.Serialization.IDesignerSerializationService.Serialize(System.Collections.ICollection),
        /// which seralizes the specified collection to a resulting object that can be deserialized.
        /// </summary>
        public object Serialize(ICollection objects)
        {
            // A fresh store per call, so an earlier result stays untouched and this one becomes
            // the store that Deserialize(object) recognises.
            _lastCreatedStore = new ToolKitSerializationStore(_provider);

            List<Control> objList = new List<Control>();

            foreach (object o in objects)
            {
                // Anything that is not a Control is dropped silently; a collection that is empty
                // or has no controls still yields a closed, empty store.
                if (o is Control)
                {
                    objList.Add(o as Control);
                }
            }

            _lastCreatedStore.AddObjects(objList);
            // Closing happens after all objects are added, so the returned store holds exactly the
            // filtered list.
            _lastCreatedStore.Close();

            return _lastCreatedStore;
        }

        public ICollection Deserialize(object serializationData)
        {
            // A null argument also fails this test and so gets ArgumentException rather than
            // ArgumentNullException.
            if (!(serializationData is ToolKitSerializationStore))
            {
                throw new ArgumentException("SerializerBadSerializationObject");
            }

            ToolKitSerializationStore store = serializationData as ToolKitSerializationStore;

            if (_lastCreatedStore != null)
            {
                // Stores are matched by Identifier, not by reference, so any store carrying the
                // remembered identifier is answered with GetControls on the remembered instance;
                // every other store runs its own Deserialize.
                if (_lastCreatedStore.Identifier.Equals(store.Identifier) == true)
                {
                    return _lastCreatedStore.GetControls( _provider );
                }
                else
                {
                    return store.Deserialize(_provider);
                }

            }

            return store.Deserialize(_provider);
        }

        public override SerializationStore CreateStore()
        {
            // Remembering the new store here means a later Deserialize(object) on it takes the
            // GetControls path as well.
            _lastCreatedStore = new ToolKitSerializationStore(_provider);
            return _lastCreatedStore;
        }

        public override ICollection Deserialize(SerializationStore store)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            // The as-cast yields null for any other SerializationStore subclass, which is reported
            // as InvalidOperationException rather than as an argument error; the same check
            // repeats in every override below.
            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            return toolkitStore.Deserialize(_provider);
        }

        public override ICollection Deserialize(SerializationStore store, IContainer container)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            // The container is handed on to the store, which the single-argument overload above
            // has no way to do.
            return toolkitStore.Deserialize(_provider, container);
        }

        public override void DeserializeTo(SerializationStore store, IContainer container, bool validateRecycledTypes, bool applyDefaults)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolkitStore.DeserializeTo(_provider, container, validateRecycledTypes, applyDefaults);
        }

        public override SerializationStore LoadStore(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Only the null check happens here; reading the stream is left entirely to the static
            // ToolKitSerializationStore.Load.
            return ToolKitSerializationStore.Load(stream, _provider);
        }

        public override void Serialize(SerializationStore store, object value)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolkitStore.AddObject(value);
        }

        public override void SerializeAbsolute(SerializationStore store, object value)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            // Calls AddObject exactly as Serialize does, so in this class an absolute and a normal
            // serialization of a value are recorded the same way.
            toolkitStore.AddObject(value);
        }

        public override void SerializeMember(SerializationStore store, object owningObject, MemberDescriptor member)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (owningObject == null)
            {
                throw new ArgumentNullException("owningObject");
            }
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            // The false flag marks a normal member serialization; SerializeMemberAbsolute below
            // passes true, and that flag is the only difference between the two.
            toolkitStore.AddMember(owningObject, member, false);
        }

        public override void SerializeMemberAbsolute(SerializationStore store, object owningObject, MemberDescriptor member)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (owningObject == null)
            {
                throw new ArgumentNullException("owningObject");
            }
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            ToolKitSerializationStore toolkitStore = store as ToolKitSerializationStore;

            if (toolkitStore == null)
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolkitStore.AddMember(owningObject, member, true);
        }
    }
}
