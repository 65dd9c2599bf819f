/*
 * Internal DataLog store: a List with Add and Remove, plus a check on whether one DataLog may
 * switch to a given file name.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    internal interface IDataLogStore
    {
        void Remove(
            DataLog dataLog
            );

        void Add(
            DataLog dataLog
            );

        bool AllowDataLogFileNameChange(
            DataLog newFileNameDataLog,
            string fileName);

        List<DataLog> DataLogs { get; }
    }
}
