using System;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// Sends one command and finishes with its reply; after a timeout the command is sent again.
    /// </summary>
    internal class SingleCommandOperation : XcpOperation
    {
        private readonly Command.Command _command;
        private bool _sent;

        public SingleCommandOperation(Command.Command command, Action<XcpOperation> finished)
            : base(finished)
        {
            _command = command;
        }

        protected override bool CanExecute
        {
            get { return !_sent; }
        }

        protected override void BeginExecute()
        {
            _sent = true;
            Send(_command);
        }

        protected override void CommandFinished(Command.Command command)
        {
            SignalFinished(true);
        }

        protected override void ContinueAfterTimeOut()
        {
            Send(_command);
        }
    }
}
