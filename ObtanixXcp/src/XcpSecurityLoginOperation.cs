/*
 * Unlocks one XCP resource through a seed-and-key exchange. Login passes the resource fixed at
 * construction and the caller's success and failure callbacks to the inherited UnlockResource. The
 * protected overrides supply the key computation and the failure messages used with it.
 */
using System;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp
{
    public class XcpSecurityLoginOperation : SecurityLoginOperationBase
    {
        private readonly Resource _resource;

        internal XcpSecurityLoginOperation(Resource resource, Session session)
            : base(session)
        {
            _resource = resource;
        }

        public override void Login(Action succeeded, Action<string> failed)
        {
            UnlockResource(_resource, succeeded, failed);
        }

        protected override byte[] GetKey(ExternalSeedKeyLibrary seedKeyLib, byte resource, byte[] seed)
        {
            // A library without standard XCP GetKey support gets an InvalidOperationException
            // rather than a key.
            if (!seedKeyLib.SupportsStandardXcpGetKey)
            {
                throw new InvalidOperationException("Seed-Key library does not implement the correct interface.");
            }
            return seedKeyLib.GetKey(resource, seed);
        }

        protected override string GetErrorOnGetKeyFailure(Resource resource)
        {
            return
                "Error unlocking XCP resource " + resource +
                ".  Please verify that you are using the correct security library.";
        }

        protected override string GetErrorOnUnlockResourceFailure(Resource resource)
        {
            // Gives the same text as the GetKey failure message, so both failures read alike.
            return
                "Error unlocking XCP resource " + resource +
                ".  Please verify that you are using the correct security library.";
        }
    }
}
