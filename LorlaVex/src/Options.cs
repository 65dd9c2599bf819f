/*
 * Holds the settings read from the command line as static properties shared by the whole program,
 * along with the help text that lists the switches.
 */
using System.Collections.Generic;

namespace LorlaVex
{
    /// <summary>
    /// The settings given on the command line.
    /// </summary>
    static class Options
    {
        public static string SourcePath { get; set; }

        public static string ElfPath { get; set; }

        /// <summary>
        /// Optional per the help text; nothing here gives it the default the help text describes.
        /// </summary>
        public static string OutputPath { get; set; }

        /// <summary>
        /// Get-only and created empty, so callers add to this one list rather than replacing it.
        /// </summary>
        public static List<InitializedRam> InitializedRamSections { get; } = new List<InitializedRam>();

        public static string Help
        {
            get
            {
                // In the usage line, square brackets mark an optional switch and a trailing "..."
                // one that may be repeated.
                return "Updates the addresses of the VarDecs of a TDB file from an ELF document.\n\n" +
                       "LorlaVex -i <tdb.xml> -e <elf.xml> [-o <out.xml>] [-InitialisedRAM <online> <offline>]...\n\n" +
                       "  -i               TDB file to update\n" +
                       "  -e               ELF document giving the symbols, types and sections\n" +
                       "  -o               output file (default: the TDB file with the extension .updated.xml)\n" +
                       "  -InitialisedRAM  online (RAM) section and offline (image) section holding its initial\n" +
                       "                   values; may be repeated\n\n";
            }
        }
    }

    /// <summary>
    /// A RAM section and the section its initial values are loaded from.
    /// </summary>
    class InitializedRam
    {
        public string OnlineSectionName { get; set; }

        public string OfflineSectionName { get; set; }
    }
}
