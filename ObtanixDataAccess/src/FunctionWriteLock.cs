/*
 * Represents a write lock on a function descriptor: a provider checks or acquires locks, and each
 * lock object carries the descriptor plus a callback that Release passes it to, telling the
 * provider the lock is gone.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IFunctionWriteLockProvider
    {
        bool IsFunctionWriteLocked(IFunctionDescriptor functionDescriptor);
        FunctionWriteLock AcquireFunctionWriteLock(IFunctionDescriptor functionDescriptor);
    }

    public class FunctionWriteLock
    {
        public delegate void FunctionWriteLockReleasedDelegate(IFunctionDescriptor function);

        public FunctionWriteLock(IFunctionDescriptor functionDescriptor, FunctionWriteLockReleasedDelegate releaseDelegate)
        {
            _functionDescriptor = functionDescriptor;
            _releaseDelegate = releaseDelegate;
        }

        public IFunctionDescriptor Descriptor { get { return _functionDescriptor; } }

        public void Release()
        {
            // With no callback, Release does nothing; otherwise every call invokes it again, since
            // no prior release is recorded.
            if (_releaseDelegate != null)
                _releaseDelegate(_functionDescriptor);
        }

        private IFunctionDescriptor _functionDescriptor;
        private FunctionWriteLockReleasedDelegate _releaseDelegate;
    }
}
