/*
 * The writes form a chain: each completion callback starts the next write from the queue, so only
 * one write is outstanding at a time. The invoke value is always written after the given values.
 * An unknown parameter fails before anything is written. The same lock object is passed to every
 * write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Invokes a device function: writes the values given for the function's parameters (those not
    /// given keep their values on the device), then writes the function's invoke value to its
    /// invoke parameter. Reports the end on the synchronizing object: finished once the invoke
    /// value is written, failed (with the reason) as soon as one write fails. It starts when made.
    /// </summary>
    public class FunctionWrite
    {
        private readonly FunctionDescriptor _functionDescriptor;
        private readonly Action _finished;
        private readonly Action<string> _failed;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly object _writeLock;
        /// <summary>
        /// Holds the writes still to do, in order: the given values in the dictionary's enumeration
        /// order, then the invoke write last.
        /// </summary>
        private readonly Queue<KeyValuePair<IBasicParameter, TextValue>> _writes = new Queue<KeyValuePair<IBasicParameter, TextValue>>();

        public FunctionWrite(FunctionDescriptor functionDescriptor, IDictionary<ParameterName, TextValue> parameterValues, Action finished, Action<string> failed,
                             IParameterDocument parameterDocument, ISynchronizeInvoke synchronizingObject, object writeLock)
        {
            _functionDescriptor = functionDescriptor;
            _finished = finished;
            _failed = failed;
            _synchronizingObject = synchronizingObject;
            _writeLock = writeLock;

            if (parameterValues != null)
            {
                foreach (KeyValuePair<ParameterName, TextValue> value in parameterValues)
                {
                    // The "as" cast gives null for a name the function lacks or for a descriptor
                    // of another kind, and both cases are reported as a missing parameter.
                    ParameterDescriptor descriptor = functionDescriptor.ParameterDescriptors[value.Key] as ParameterDescriptor;
                    IBasicParameter parameter = descriptor == null ? null : parameterDocument.Parameter(descriptor);
                    if (parameter == null)
                    {
                        Report(() => _failed(string.Format("The function {0} has no parameter {1}.", functionDescriptor.Name, value.Key)));
                        // Returning here leaves WriteNext uncalled, so a single unknown name means
                        // no value at all is written.
                        return;
                    }
                    _writes.Enqueue(new KeyValuePair<IBasicParameter, TextValue>(parameter, value.Value));
                }
            }
            IBasicParameter invokeParameter = parameterDocument.FunctionParameter(functionDescriptor, functionDescriptor.InvokeParameterDescriptor.Name);
            _writes.Enqueue(new KeyValuePair<IBasicParameter, TextValue>(invokeParameter,
                new TextValue(functionDescriptor.InvokeValue.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)));
            WriteNext();
        }

        /// <summary>
        /// This needs a non-empty queue. The constructor always enqueues the invoke write, and
        /// WriteFinished calls this only when writes remain.
        /// </summary>
        private void WriteNext()
        {
            KeyValuePair<IBasicParameter, TextValue> write = _writes.Dequeue();
            write.Key.WriteValue(write.Value, WriteFinished, _writeLock);
        }

        /// <summary>
        /// The first failure stops the chain, and the remaining writes are never made.
        /// </summary>
        private void WriteFinished(bool succeeded)
        {
            if (!succeeded)
            {
                Report(() => _failed(string.Format("Unable to invoke the function {0} on the device.", _functionDescriptor.Name)));
            }
            else if (_writes.Count > 0)
            {
                WriteNext();
            }
            else
            {
                Report(_finished);
            }
        }

        private void Report(Action report)
        {
            // Either callback may be null, in which case nothing is reported.
            if (report == null)
            {
                return;
            }
            // The report is posted to the synchronizing object's thread when that is required;
            // otherwise it runs directly on the calling thread.
            if (_synchronizingObject != null && _synchronizingObject.InvokeRequired)
            {
                _synchronizingObject.BeginInvoke(report, null);
            }
            else
            {
                report();
            }
        }
    }
}
