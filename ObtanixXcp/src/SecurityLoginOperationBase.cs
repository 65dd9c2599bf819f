/*
 * Runs the unlock as a chain of callbacks on the session's connection. UnlockResource queues
 * GetResourceSeed, and its completion runs SeedReceived. SeedReceived either ends at once or
 * computes a key and queues UnlockResource, whose completion ends it. Each path through
 * SeedReceived ends in exactly one call of succeeded or failed. Subclasses supply the key
 * computation and the failure texts.
 */
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Unlocks a protected XCP resource with seed and key: GET_SEED, the key computed by the
    /// seed-key library the session's SID names, UNLOCK. A resource the device does not protect
    /// gives no seed and needs no key. Subclasses compute the key and word the failures.
    /// </summary>
    public abstract class SecurityLoginOperationBase : ISecurityLoginOperation
    {
        private readonly Session _session;

        protected SecurityLoginOperationBase(Session session)
        {
            _session = session;
        }

        public ISession Session
        {
            get { return _session; }
        }

        public abstract void Login(Action succeeded, Action<string> failed);

        protected abstract byte[] GetKey(ExternalSeedKeyLibrary seedKeyLib, byte resource, byte[] seed);

        protected abstract string GetErrorOnGetKeyFailure(Resource resource);

        protected abstract string GetErrorOnUnlockResourceFailure(Resource resource);

        protected void UnlockResource(Resource resource, Action succeeded, Action<string> failed)
        {
            // The resource and both callbacks are captured in the lambda, so SeedReceived has them
            // when the seed reply arrives.
            _session.Connection.Execute(new GetResourceSeed(resource, operation => SeedReceived((GetResourceSeed)operation, resource, succeeded, failed)));
        }

        private void SeedReceived(GetResourceSeed operation, Resource resource, Action succeeded, Action<string> failed)
        {
            if (!operation.DidSucceed)
            {
                // A failed GET_SEED is reported with the unlock failure text, not the key failure
                // text.
                failed(GetErrorOnUnlockResourceFailure(resource));
                return;
            }

            byte[] seed = operation.Seed.EncodedData;
            if (seed.Length == 0)
            {
                succeeded();
                return;
            }

            byte[] key;
            try
            {
                // A new seed-key library is made from the DLL path in the session's SID document
                // for each key. An exception from loading it or from GetKey is caught below.
                key = GetKey(new ExternalSeedKeyLibrary(_session.SidDocument.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath), (byte)resource, seed);
            }
            catch (Exception exception)
            {
                // The exception's message goes only to the trace, under the XCP category; the
                // caller gets the subclass's wording.
                Trace.WriteLine("No key for XCP resource " + resource + ": " + exception.Message, "XCP");
                failed(GetErrorOnGetKeyFailure(resource));
                return;
            }

            _session.Connection.Execute(new UnlockResource(key, unlock =>
            {
                // A command that succeeds but whose ResourceUnlocked check for this resource is
                // false still counts as an unlock failure.
                if (unlock.DidSucceed && ((UnlockResource)unlock).ResourceUnlocked((CurrentResourceProtection)resource))
                    succeeded();
                else
                    failed(GetErrorOnUnlockResourceFailure(resource));
            }));
        }
    }
}
