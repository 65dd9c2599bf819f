/*
 * Stamps each line passed to WriteLine with the local time, to the millisecond, and a space before
 * handing it to the base text writer.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Obtanix.ToolKit
{
    public class ToolKitDiagnosticTraceListner : TextWriterTraceListener
    {
        public ToolKitDiagnosticTraceListner(Stream fileName)
            : base(fileName)
        {
        }

        public override void WriteLine(string message)
        {
            // Write is not overridden, so text sent through Write alone gets no timestamp.
            base.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            base.Write(" ");   
            base.WriteLine(message);
        }
    }
}
