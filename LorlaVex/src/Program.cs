/*
 * Reads a tuning-definition file and an ELF document model, then resolves an online address for
 * every VarDec in the definition file. For each VarDec it splits its struct path or name into
 * parts, looks up the base symbol in the ELF global symbols and compilation units, and walks array
 * indices, struct members and typedefs through the mutually recursive helpers StructureAddress,
 * AddressFollowingTypedef and CalculatePositionOffsetInArray. Section pairs given with
 * -InitialisedRAM then turn online addresses into offline ones, writable VarDecs that share an
 * address are reported, and the updated definition is saved. Input errors set a nonzero exit code
 * and stop before anything is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LorlaVex.Elf.DataModel;
using LorlaVex.TDB.DataModel;
using Document = LorlaVex.Elf.DataModel.Document;

namespace LorlaVex
{
    class Program
    {
        static void Main(string[] args)
        {
            string s = Environment.CommandLine;

            // Rewrites the equals form into the space form, so "-InitialisedRAM=a" reaches the
            // parser in the same shape as "-InitialisedRAM a" and both spellings are handled by
            // the same switch handler.
            s = s.Replace("-InitialisedRAM=", "-InitialisedRAM ");

            CommandLineParser cli = new CommandLineParser(s);
            cli.CaseInsensitive = true;
            cli.AddSwitch("i", delegate(string @switch, string value)
                                   {
                                       Options.SourcePath = value;
                                   });
            cli.AddSwitch("e", delegate(string @switch, string value)
                                   {
                                       Options.ElfPath = value;
                                   });
            cli.AddSwitch("o", delegate(string @switch, string value)
                                   {
                                       Options.OutputPath = value;
                                   });
            // This switch takes an array of values rather than one string; ApplicationPathsSwitch
            // expects the online section name first and the offline section name second.
            cli.AddSwitch("InitialisedRAM", ApplicationPathsSwitch);

            // Setup finished, do the work now
            cli.Parse();

            #region Input validation
            // Both input files must exist before loading starts; a missing path gives exit code 1,
            // while a load failure below gives exit code 2, so callers can tell the two cases
            // apart.
            if (string.IsNullOrEmpty(Options.SourcePath) || !File.Exists(Options.SourcePath))
            {
                ShowUsage();
                Console.Error.WriteLine("ERROR: {0} does not exist.", Options.SourcePath);
                Environment.ExitCode = 1;
                return;
            }

            if (string.IsNullOrEmpty(Options.ElfPath) || !File.Exists(Options.ElfPath))
            {
                ShowUsage();
                Console.Error.WriteLine("ERROR: {0} does not exist.", Options.ElfPath);
                Environment.ExitCode = 1;
                return;
            }

            #endregion

            MotoTuneDll motoTuneDll = null;
            Document document = null;
            try
            {
                motoTuneDll = MotoTuneDll.Load(Options.SourcePath);
                document = Document.Load(Options.ElfPath);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR: Could not load input files.");
                Console.Error.WriteLine(ex.Message);
                Environment.ExitCode = 2;
                return;
            }
            List<OnlineToOfflineAddressOffset> onlineToOfflineOffsets = new List<OnlineToOfflineAddressOffset>();

            // With no -InitialisedRAM pairs the loop body never runs, so missing ELF sections only
            // count as an error when pairs were requested and there is nothing to search.
            if(Options.InitializedRamSections.Count <= 0 || (document.Sections != null && document.Sections.Length > 0))
            {
                foreach(InitializedRam ram in Options.InitializedRamSections)
                {
                    // Array.Find yields null when no section has the name, and a pair with either
                    // side missing is skipped without any message.
                    Section offline = Array.Find(document.Sections, section => section.Name == ram.OfflineSectionName);
                    Section online = Array.Find(document.Sections, section => section.Name == ram.OnlineSectionName);

                    if(offline != null && online != null)
                    {
                        // Copying a section from online to offline addresses only makes sense when
                        // both sections have the same size, so a mismatch stops the run with exit
                        // code 1.
                        if(offline.Size != online.Size)
                        {
                            Console.Error.WriteLine("ERROR: Elf Document Sections sizes are different between {0} and {1}.", offline.Name, online.Name);
                            Environment.ExitCode = 1;
                            return;
                        }
                        else if(online.Address != offline.Address)
                        {
                            OnlineToOfflineAddressOffset oo = new OnlineToOfflineAddressOffset();
                            oo.Start = online.Address;
                            // End is inclusive. For example, an online section at 0x2000 with size
                            // 0x100 covers 0x2000 through 0x20FF.
                            oo.End = online.Address + online.Size - 1;
                            // The offset is signed and is added to an online address to get the
                            // offline one. With online at 0x2000 and offline at 0x1000 the offset
                            // is -0x1000, so 0x2010 maps to 0x1010.
                            if (online.Address > offline.Address)
                            {
                                oo.Offset = -(int)(online.Address - offline.Address);
                            }
                            else
                            {
                                oo.Offset = (int)(offline.Address - online.Address);
                            }
                            onlineToOfflineOffsets.Add(oo);
                        }
                    }
                }
            }
            else
            {
                Console.Error.WriteLine("ERROR: Elf Document Sections are missing.");
                Environment.ExitCode = 1;
                return;
            }

            List<VarDec> problemVardecs = new List<VarDec>();

            foreach (VarDec vardec in motoTuneDll.VarDecs)
            {
                // A non-empty Struct path takes precedence over the plain Name. For example,
                // "cal.table[3].gain" splits into the parts "cal", "table[3]" and "gain".
                string vardecNameOrStructString = (string.IsNullOrEmpty(vardec.Struct) ? vardec.Name : vardec.Struct);
                List<string> structParts = vardecNameOrStructString.Contains(".") ? new List<string>(vardecNameOrStructString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries)) : new List<string> { vardecNameOrStructString };

                // Only the first part is checked for brackets here. "arr[2]" splits to "arr" and
                // "2", while "arr[2][3]" gives three pieces and is rejected as multi-dimensional
                // just below.
                var baseSymbolSplit = structParts[0].Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                string baseSymbol = baseSymbolSplit[0];
                string bracketedIndexNotation = baseSymbolSplit.Length > 1 ? baseSymbolSplit[1] : string.Empty;

                if(baseSymbolSplit.Length > 2)
                {
                    Console.WriteLine("VarDec address calculation for multi-dimensioned arrays not supported: {0}, {1} ", vardec.Name, vardec.Struct);
                    problemVardecs.Add(vardec);
                }
                else if (!document.GlobalSymbolDictionary.ContainsKey(baseSymbol))
                {
                    Console.WriteLine("VarDec {0} not found in ELF", vardec.Name);
                    problemVardecs.Add(vardec);
                }
                else
                {
                    var elfVariables = new List<Variable>();
                    // The predicate collects variables as a side effect. Array.Find stops at the
                    // first variable with the matching name in each compilation unit, and FindAll
                    // visits units in order, so elfVariables[i] always belongs to cus[i].
                    CompilationUnit[] cus = Array.FindAll(document.CompilationUnits, cu => cu.Variables != null && Array.Find(cu.Variables, @var =>
                        {
                            if (@var.Name == baseSymbol)
                            {
                                elfVariables.Add(@var);
                                return true;
                            }
                            return false;
                        }) != null);

                    //Known: If cus IsNotNullOrEmpty and cus[].Variables is Not Null or Empty then cus[] contains at least one match to the given variable name.
                    //       If global variable name then only one match, if static variable then multiple matches.

                    if (cus == null || cus.Length == 0 || elfVariables.Count == 0)
                    {
                        // Without per-unit variable information, only a plain name with no fields
                        // and no index can take the symbol-table address directly.
                        if (structParts.Count == 1 && string.IsNullOrEmpty(bracketedIndexNotation))
                        {
                            //Non modified, non structure base type or bitfield on a byte boundary
                            vardec.OnlineAddress =  document.GlobalSymbolDictionary[baseSymbol].Address;
                        }
                        else
                        {
                            Console.WriteLine("VarDec {0} not found in ELF//CompilationUnit//Variable[@Name = '{1}']", vardec.Name, baseSymbol);
                            problemVardecs.Add(vardec);
                        }
                    }
                    else
                    {
                        // The loop tries each compilation unit that declares the symbol and stops
                        // at the first one that produces an address. Errors from the failed
                        // attempts are kept and printed only if no unit succeeds and the
                        // plain-symbol fallback does not apply.
                        uint? onlineAddress = null;
                        List<string> errorMsgs = new List<string>();
                        for (int cuIndex = 0; cuIndex < cus.Length && onlineAddress == null; cuIndex++)
                        {
                            // A variable with no type cannot be walked, so this unit is skipped
                            // and the next one is tried.
                            if (elfVariables[cuIndex].TypeReference == null)
                            {
                                errorMsgs.Add(string.Format("ERROR: VarDec {0} had a missing TypeReference in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}']", vardec.Name, cus[cuIndex].Name, baseSymbol));
                                continue;
                            }

                            // StructureAddress and AddressFollowingTypedef remove parts from the
                            // list they are given, so each compilation unit starts from a fresh
                            // copy of the full path.
                            var structPartsCopy = new List<string>(structParts);

                            // The variable's own address takes precedence; the global symbol
                            // address fills in when the unit does not record one.
                            uint workingAddress = elfVariables[cuIndex].Address ?? document.GlobalSymbolDictionary[baseSymbol].Address;

                            var varType = elfVariables[cuIndex].TypeReference;

                            //ArrayNotationHandler contains a copy of this if statement.  These should be kept in sync.
                            if (varType.TypeModifiers != null && !string.IsNullOrEmpty(bracketedIndexNotation))
                            {
                                // An index is applied only when the type carries an ArrayModifier.
                                // An index written against a non-array type is ignored, and the
                                // address stays at the base.
                                if (Array.Find(varType.TypeModifiers, typeModifier => typeModifier is ArrayModifier) != null)
                                {
                                    try
                                    {
                                        uint? arrayAllocationSizeInBytes = null;
                                        // When the variable reports its own size, that size is
                                        // used as the total array size for the element stride;
                                        // otherwise CalculatePositionOffsetInArray looks for a
                                        // size on the modifier or the element type.
                                        if (elfVariables[cuIndex].SizeInBytesSpecified)
                                            arrayAllocationSizeInBytes = elfVariables[cuIndex].SizeInBytes;

                                        //Determine offset for index
                                        workingAddress = CalculatePositionOffsetInArray(baseSymbol, workingAddress, varType, bracketedIndexNotation, cus[cuIndex], arrayAllocationSizeInBytes);
                                    }
                                    catch (ApplicationException ax)
                                    {
                                        errorMsgs.Add(string.Format("ERROR: VarDec {0}: ", vardec.Name) + ax.Message);
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        var sb = new StringBuilder();
                                        sb.AppendFormat("ERROR: In Compilation Unit {0}, VarDec {1} is located in array {2}, but the array dimensions could not be extracted from ELF content.", cus[cuIndex].Name, vardec.Name, baseSymbol);
                                        if (!string.IsNullOrEmpty(ex.Message) || (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message)))
                                        {
                                            sb.AppendLine();
                                            sb.AppendLine("AdditionalInformation:");
                                            if (!string.IsNullOrEmpty(ex.Message))
                                                sb.AppendLine(ex.Message);
                                            if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                                                sb.AppendLine(ex.InnerException.Message);
                                        }
                                        errorMsgs.Add(sb.ToString());
                                        continue;
                                    }
                                }
                                
                            }

                            // The kind of the base variable's type decides how any remaining parts
                            // after the base symbol are walked.
                            switch (varType.Namespace)
                            {
                                // Enumeration and unknown types are leaves, so they resolve only
                                // when the path has no field parts after the base symbol.
                                case TypeReference.TypeNamespace.Enumeration:
                                case TypeReference.TypeNamespace.UnknownType:
                                    if (structPartsCopy.Count == 1)
                                        onlineAddress = workingAddress;
                                    else
                                        errorMsgs.Add(string.Format("ERROR: VarDec {0} type error in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}'][1]", vardec.Name, cus[cuIndex].Name, baseSymbol));
                                    break;

                                case TypeReference.TypeNamespace.FunctionPointer:
                                    errorMsgs.Add(string.Format("ERROR: VarDec {0} invalid function pointer type in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}'][1]", vardec.Name, cus[cuIndex].Name, baseSymbol));
                                    break;

                                case TypeReference.TypeNamespace.Union:
                                    errorMsgs.Add(string.Format("ERROR: VarDec {0} invalid union type in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}'][1]", vardec.Name, cus[cuIndex].Name, baseSymbol));
                                    break;

                                // When only the struct itself is requested, the address is set
                                // first. StructureAddress then throws on the emptied list, and the
                                // catch records a message but leaves that address in place, so the
                                // loop still ends with it.
                                case TypeReference.TypeNamespace.Structure:
                                    if (structPartsCopy.Count == 1)
                                        onlineAddress = workingAddress;
                                    try
                                    {
                                        // Removing the base symbol here leaves the next part as
                                        // the member that StructureAddress looks up first.
                                        structPartsCopy.RemoveAt(0); //Remove the base symbol
                                        onlineAddress = StructureAddress(workingAddress, structPartsCopy, varType, cus[cuIndex], document);
                                    }
                                    catch (Exception ex)
                                    {
                                        errorMsgs.Add(string.Format("VarDec {0} unable to compute address in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}']{3}", vardec.Name, cus[cuIndex].Name, baseSymbol, ex.Message.Length > 0 ? "\n....Aditional: " + ex.ToString() : ""));
                                    }
                                    break;

                                // A typedef is resolved by name within the same compilation unit,
                                // and that may lead on to a struct or to another typedef.
                                case TypeReference.TypeNamespace.Typedef:
                                    try
                                    {
                                        structPartsCopy.RemoveAt(0); //Remove the base symbol
                                        onlineAddress = AddressFollowingTypedef(workingAddress, structPartsCopy, varType, cus[cuIndex], document);
                                    }
                                    catch (Exception ex)
                                    {
                                        errorMsgs.Add(string.Format("VarDec {0} unable follow type and compute address in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}']{3}", vardec.Name, cus[cuIndex].Name, baseSymbol, ex.Message.Length > 0 ? "\n....Aditional: " + ex.ToString() : ""));
                                    }
                                    break;

                                default:
                                    errorMsgs.Add(string.Format("ERROR: VarDec {0} unknown type {1} in ELF//CompilationUnit[@Name = '{2}']//Variable[@Name = '{3}'][1]", vardec.Name, varType.Namespace.ToString(), cus[cuIndex].Name, baseSymbol));
                                    // This is the only case that marks the VarDec as a problem
                                    // straight away instead of waiting for the outcome of the
                                    // other compilation units.
                                    problemVardecs.Add(vardec);
                                    break;
                            }
                        }

                        if (onlineAddress != null)
                            vardec.OnlineAddress = onlineAddress.Value;
                        else if(structParts.Count == 1 && string.IsNullOrEmpty(bracketedIndexNotation)) //Seen with const uint16 calibrations.
                        {
                            vardec.OnlineAddress = document.GlobalSymbolDictionary[baseSymbol].Address;
                        }
                        else //Note: found duplicates because a static variable with the same name before the global mod/struct element...
                        {
                            problemVardecs.Add(vardec);
                            errorMsgs.ForEach(msg => { Console.WriteLine(msg); });
                        }
                    }
                }
            }

            // problemVardecs drives the conversion step below, where VarDecs without a resolved
            // address are left unconverted.
            if (problemVardecs.Count > 0)
                Console.WriteLine("Found {0} vardecs with errors", problemVardecs.Count);
            #region Convert online addresses to offline in VarDecs list

            foreach (VarDec vardec in motoTuneDll.VarDecs)
            {
                // Only resolved VarDecs whose Storage is not N are translated. OfflineAddress
                // keeps its old value when no range contains the online address.
                if (!problemVardecs.Contains(vardec) && vardec.Storage != Storage.N)
                {
                    foreach(OnlineToOfflineAddressOffset oo in onlineToOfflineOffsets)
                    {
                        if (vardec.OnlineAddress >= oo.Start && vardec.OnlineAddress <= oo.End)
                        {
                            // Widening to long before adding the signed offset keeps a negative
                            // offset from being applied as unsigned arithmetic; with Start 0x2000,
                            // End 0x20FF and offset -0x1000, an online 0x2010 gives 0x1010.
                            vardec.OfflineAddress = (uint)((long)vardec.OnlineAddress + oo.Offset);
                            break;
                        }
                    }
                }
            }
            #endregion

            // Only the first VarDec with a given name takes part in the shared-address check;
            // later VarDecs with the same name are skipped.
            List<string> vardecNames = new List<string>();
            // Despite its name, this map is keyed by OnlineAddress, and each address holds one
            // VarDec.
            Dictionary<uint, VarDec> offlineAddressesToVarDecs = new Dictionary<uint, VarDec>();

            foreach (VarDec vardec in motoTuneDll.VarDecs)
            {
                if (!vardecNames.Contains(vardec.Name))
                {
                    vardecNames.Add(vardec.Name);

                    if (offlineAddressesToVarDecs.ContainsKey(vardec.OnlineAddress))
                    {
                        string existingAccess = offlineAddressesToVarDecs[vardec.OnlineAddress].Access;
                        //Only complain if write at the same address.
                        if (existingAccess.ToLower().Contains("w") && vardec.Access.ToLower().Contains("w"))
                        {
                            Console.WriteLine("Vardecs {0} and {1} share the same address of {2}", vardec.Name, offlineAddressesToVarDecs[vardec.OnlineAddress].Name, vardec.FormattedOnlineAddress);
                        }
                        else if (!existingAccess.ToLower().Contains("w") && vardec.Access.ToLower().Contains("w"))
                        {
                            offlineAddressesToVarDecs[vardec.OnlineAddress] = vardec; //Duplicate of read only item, replace to avoid a later collision error if another read only but write exists.
                        }
                    }
                    else
                        offlineAddressesToVarDecs[vardec.OnlineAddress] = vardec;
                }
            }

            // Without -o the output goes next to the source file, so "cal.xml" becomes
            // "cal.updated.xml".
            motoTuneDll.Save(Options.OutputPath ?? Path.ChangeExtension(Options.SourcePath, ".updated.xml"));
        }

        /// <summary>
        /// Resolves the typedef named by vardecType within this compilation unit and carries on
        /// with the remaining path parts, which already exclude the base symbol. Chained typedefs
        /// recurse until a struct or a leaf is reached, and every failure is raised as an exception
        /// for the caller to catch and record.
        /// </summary>
        static uint AddressFollowingTypedef(uint baseAddress, List<string> structParts, TypeReference vardecType, CompilationUnit compilationUnit, Document elfDocument)
        {
            if (compilationUnit.TypeDefs == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) has no TypeDefs in which to find {1}", compilationUnit.Name, vardecType.Name));
            }

            TypeDefinition typeDef = Array.Find(compilationUnit.TypeDefs, def => def.Name == vardecType.Name);

            switch (typeDef.TypeReference.Namespace)
            {
                case TypeReference.TypeNamespace.Enumeration:
                case TypeReference.TypeNamespace.UnknownType:
                    // An empty path means the typedef itself was requested, so the address has not
                    // moved.
                    if (structParts.Count == 0)
                        return baseAddress;
                    else
                        throw new ApplicationException(string.Format("More fields are required in {0}, but {1} has none", vardecType.Name, typeDef.Name));

                case TypeReference.TypeNamespace.FunctionPointer:
                    throw new ApplicationException(string.Format("{0} is a function pointer field, looking up {1}", vardecType.Name, typeDef.Name));

                case TypeReference.TypeNamespace.Union:
                    throw new ApplicationException(string.Format("{0} is a union field, looking up {1}", vardecType.Name, typeDef.Name));

                case TypeReference.TypeNamespace.Typedef:
                    // The typedef's own TypeReference names the next typedef in the chain, and the
                    // same path parts are passed along unchanged.
                    return AddressFollowingTypedef(baseAddress, structParts, typeDef.TypeReference, compilationUnit, elfDocument);

                case TypeReference.TypeNamespace.Structure:
                    if (structParts.Count == 0)
                        return baseAddress;

                    return StructureAddress(baseAddress, structParts, typeDef.TypeReference, compilationUnit, elfDocument);

                default:
                    throw new ApplicationException("AddressFollowingTypedef:  Unexpected program execution path");
            }
        }

        /// <summary>
        /// Finds the byte size of the type named by vardecType. This is used when an array type has
        /// no recorded total size and the element stride is needed.
        /// </summary>
        static uint SizeInBytesFollowingTypedef(TypeReference vardecType, CompilationUnit compilationUnit)
        {
            if (compilationUnit.TypeDefs == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) has no TypeDefs in which to find {1}", compilationUnit.Name, vardecType.Name));
            }

            TypeDefinition typeDef = Array.Find(compilationUnit.TypeDefs, def => def.Name == vardecType.Name);

            if(typeDef.TypeReference.TypeModifiers != null)
            {
                // Any pointer modifier decides the size, because the element is the pointer and
                // not what it points to. The size defaults to 4 when the modifier does not record
                // one.
                foreach(TypeModifier modifier in typeDef.TypeReference.TypeModifiers)
                {
                    if(modifier is PointerModifier)
                    {
                        PointerModifier ptrModifier = modifier as PointerModifier;
                        return ptrModifier.SizeInBytesSpecified ? ptrModifier.SizeInBytes : 4;
                    }
                }
            }

            // An explicit size on the typedef's type is used before the type kind is considered.
            if (typeDef.TypeReference.SizeInBytesSpecified)
                return typeDef.TypeReference.SizeInBytes;

            switch (typeDef.TypeReference.Namespace)
            {
                case TypeReference.TypeNamespace.Typedef:
                    // Chained typedefs are followed until a size is found or the chain ends in a
                    // struct.
                    return SizeInBytesFollowingTypedef(typeDef.TypeReference, compilationUnit);

                case TypeReference.TypeNamespace.Structure:
                    return StructureSizeInBytes(typeDef.TypeReference, compilationUnit);

                default:
                    throw new ApplicationException("SizeInBytesFollowingTypedef:  Unexpected program execution path");
            }
        }

        /// <summary>
        /// Applies an index written on a struct member, such as "table[3]", to the member's
        /// address. StructureAddress passes null for the parent size, so the stride comes from the
        /// modifier's size or from the element type.
        /// </summary>
        static uint ArrayNotationHandler(TypeReference vardecType, string symbolWithIndexNotation, uint workingAddress, uint? arraySizeInBytesFromParent, CompilationUnit compilationUnit)
        {
            var baseSymbolSplit = symbolWithIndexNotation.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            string baseSymbol = baseSymbolSplit[0];
            string bracketedIndexNotation = baseSymbolSplit.Length > 1 ? baseSymbolSplit[1] : string.Empty;

            // "table[2][3]" splits into three pieces and is rejected, which matches the
            // single-index rule for base symbols in Main.
            if (baseSymbolSplit.Length > 2)
            {
                throw new ApplicationException(string.Format("VarDec address calculation for multi-dimensioned arrays not supported: {0} ", symbolWithIndexNotation));
            }

            if (vardecType == null)
            {
                throw new ApplicationException(string.Format("In Compilation Unit ({0}), definition for {1} could not be found", compilationUnit.Name, symbolWithIndexNotation));
            }

            //This if statement is copied at two locations.  Ensure they are in sync.
            if (vardecType.TypeModifiers != null && !string.IsNullOrEmpty(bracketedIndexNotation))
            {
                if (Array.Find(vardecType.TypeModifiers, typeModifier => typeModifier is ArrayModifier) != null)
                {
                    //Determine offset for index
                    return CalculatePositionOffsetInArray(baseSymbol, workingAddress, vardecType, bracketedIndexNotation, compilationUnit, arraySizeInBytesFromParent);
                    
                }
            }

            return workingAddress;
        }

        /// <summary>
        /// Turns one index, either numeric or an enumerator name, into a byte offset added to
        /// workingAddress. The stride is the total array size divided by the product of all
        /// dimension lengths, so a multi-dimensional array is treated as a flat run of elements. An
        /// array with an open or unknown bound raises an ApplicationException.
        /// </summary>
        static uint CalculatePositionOffsetInArray(string arrayName, uint workingAddress, TypeReference arrayTypeRefs, string bracketedIndexNotation, CompilationUnit compilationUnit, uint? arraySizeInBytes)
            {
            // arrayElements accumulates the product of the dimension lengths across every
            // ArrayModifier until one reports an open bound.
            uint arrayElements = 1;
            bool bNullArray = false;

            //Determine array size - information needed to ensure index is in range.
            foreach (TypeModifier arrayMod in arrayTypeRefs.TypeModifiers)
            {
                if(bNullArray)
                    break;
                else if (arrayMod is ArrayModifier)
                {
                    ArrayModifier arrayModifier = arrayMod as ArrayModifier;

                    // A size passed in by the caller takes precedence; otherwise the first
                    // ArrayModifier that records a size supplies the total.
                    if (!arraySizeInBytes.HasValue && arrayModifier.SizeInBytesSpecified)
                        arraySizeInBytes = arrayModifier.SizeInBytes;

                    if (arrayModifier.Dimensions != null)
                    {
                        //Handle multi dimensional arrays
                        foreach (DimensionInfo dimension in arrayModifier.Dimensions)
                        {
                            uint lowerBound = dimension.LowerBoundSpecified ? dimension.LowerBound : 0;
                            if (dimension.UpperBoundSpecified) //Additional constraints assume integer type
                            {
                                // An upper bound of uint.MaxValue with lower bound 0 is treated
                                // like a missing bound, which means an array with no usable
                                // length.
                                if (lowerBound == 0 && dimension.UpperBound == uint.MaxValue)
                                {
                                    bNullArray = true;
                                    break;
                                }

                                // Bounds are inclusive, so lower bound 0 and upper bound 9 give 10
                                // elements.
                                arrayElements *= (dimension.UpperBound - lowerBound + 1);
                            }
                            else
                            {
                                bNullArray = true; //No upper bound -- ignore this array (detected via TypeForm == Null).  If there are inner arrays we can still use them.
                                break;
                            }
                        }
                    }
                }
            }

            // An array with an open bound has no element count, so no offset can be derived for
            // it.
            if (bNullArray)
            {
                throw new ApplicationException(string.Format("In Compilation Unit {0}, while processing {1}[{2}], the array dimensions could not be extracted from ELF content.", compilationUnit.Name, arrayName, bracketedIndexNotation));
            }
            else //Calculate offset
            {
                uint index = 0;
                try
                {
                    // Any parse failure is taken to mean the index is a name instead of a number,
                    // and the name is then searched for among the unit's enumerators.
                    index = Utilities.ParseNumber(bracketedIndexNotation);
                }
                catch(Exception) //Likely not a number but a valid index somehow
                {
                    uint? enumeratorValue = null;

                    if (compilationUnit.Enums != null)
                    {
                        // The search stops at the first enumerator with a matching name in any
                        // enum of this compilation unit, and its value becomes the index.
                        Array.Find(compilationUnit.Enums, @enum =>
                        {
                            if (@enum.Enumerators != null)
                            {
                                return Array.Find(@enum.Enumerators, enumerator =>
                                {
                                    if (enumerator.Name == bracketedIndexNotation)
                                    {
                                        enumeratorValue = enumerator.Value;
                                        return true;
                                    }

                                    return false;
                                }) != null;
                            }

                            return false;
                        });
                    }

                    if(!enumeratorValue.HasValue)
                    {
                        throw new ApplicationException(string.Format("In Compilation Unit {0}, while processing {1}[{2}], Enumeration {2} could not be found in ELF//CompilationUnit[@Name = '{0}']/Enums", compilationUnit.Name, arrayName, bracketedIndexNotation));
                    }

                    index = enumeratorValue.Value;
                }

                // Index 0 always sits at the base address, so neither a size nor an element type
                // is needed for it.
                if (index > 0)
                {
                    if (!arraySizeInBytes.HasValue) //Array type does not define size
                    {
                        // With no total size known, the stride is the byte size of the array's
                        // element type, found through its typedef chain.
                        uint typeByteLength = SizeInBytesFollowingTypedef(arrayTypeRefs, compilationUnit);
                        workingAddress += index * typeByteLength;
                    }
                    else
                    {
                        // For example, 10 elements with a total size of 20 bytes give a stride of
                        // 2, so index 3 moves the address forward by 6.
                        workingAddress += index * (arraySizeInBytes.Value / arrayElements);
                    }
                }
            }

            return workingAddress;
        }

        /// <summary>
        /// Returns the SizeInBytes of the struct named by vardecType in this compilation unit. A
        /// missing struct list, a missing struct or an unrecorded size each throw an
        /// ApplicationException instead of returning a guess.
        /// </summary>
        static uint StructureSizeInBytes(TypeReference vardecType, CompilationUnit compilationUnit)
        {
            if (compilationUnit.Structs == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) has no structs in which to find {1}", compilationUnit.Name, vardecType.Name));
            }

            Struct s = Array.Find(compilationUnit.Structs, st => st.Name == vardecType.Name);

            if (s == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) does not define the struct ({1})", compilationUnit.Name, vardecType.Name));
            }

            if (!s.SizeInBytesSpecified)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) defines the struct ({1}) but does not define SizeInBytes", compilationUnit.Name, vardecType.Name));
            }

            return s.SizeInBytes;
        }

        /// <summary>
        /// Walks a dotted path through nested members. The struct is found by type name in this
        /// compilation unit, the member's Offset is added for the first part, any index on that
        /// part is applied, and the method then recurses on the rest. The method removes parts from
        /// the caller's list as it goes. For example, base 0x1000 with member "gain" at offset 8
        /// gives 0x1008.
        /// </summary>
        static uint StructureAddress(uint baseAddress, List<string> structParts, TypeReference vardecType, CompilationUnit compilationUnit, Document elfDocument)
        {
            // An empty list means there is no member to look up; Main relies on this exception
            // when a struct itself is requested.
            if (structParts == null || structParts.Count == 0 || string.IsNullOrEmpty(structParts[0]))
            {
                throw new ArgumentException("ComputeStructureAddress: Invalid argument: structParts");
            }

            if (compilationUnit.Structs == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) has no structs in which to find {1}", compilationUnit.Name, vardecType.Name));
            }

            Struct s = Array.Find(compilationUnit.Structs, st => st.Name == vardecType.Name);

            if (s == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) does not define the struct ({1})", compilationUnit.Name, vardecType.Name));
            }

            if (s.Members == null)
            {
                throw new ApplicationException(string.Format("Compilation Unit ({0}) defines the struct ({1}) with no members", compilationUnit.Name, vardecType.Name));
            }

            //Handle array notation for the  first parameter which is the structure element we are to follow.
            string fieldName = structParts[0].Split(new char[] {'[', ']'})[0];
            Member targetedStructMember = Array.Find(s.Members, member => member.Name == fieldName);

            if (targetedStructMember == null)
            {
                throw new ApplicationException(string.Format("Failed to find Member ({0}) in Struct ({1}) of Compilation Unit ({2})", structParts[0], s.Name, compilationUnit.Name));
            }

            if(!targetedStructMember.OffsetSpecified)
            {
                throw new ApplicationException(string.Format("Address computation of Member ({0}) in Struct ({1}) of Compilation Unit ({2}) not possible: missing Offset", structParts[0], s.Name, compilationUnit.Name));
            }

            baseAddress += targetedStructMember.Offset;

            //This copy of array notation handling is used on each lookup.
            if (fieldName.Length < structParts[0].Length)
            {
                baseAddress = ArrayNotationHandler(targetedStructMember.TypeReference, structParts[0], baseAddress, null, compilationUnit);
            }

            //Should now have address we are looking up.
            if (structParts.Count == 1)
                return baseAddress;

            //Get ready to eval next member
            structParts.RemoveAt(0);

            if (targetedStructMember.TypeReference == null)
            {
                throw new ApplicationException(string.Format("Type of Member ({0}) in Struct ({1}) of Compilation Unit ({2}) is unspecified", fieldName, s.Name, compilationUnit.Name));
            }

            switch (targetedStructMember.TypeReference.Namespace)
            {
                // These kinds have no members, so a path that goes on past them cannot be
                // resolved.
                case TypeReference.TypeNamespace.Enumeration:
                case TypeReference.TypeNamespace.UnknownType:
                case TypeReference.TypeNamespace.FunctionPointer:
                    throw new ApplicationException(string.Format("Member ({0}) in Struct ({1}) of Compilation Unit ({2}) cannot follow subfield {3}", fieldName, s.Name, compilationUnit.Name, structParts[0]));

                case TypeReference.TypeNamespace.Structure:
                    return StructureAddress(baseAddress, structParts, targetedStructMember.TypeReference, compilationUnit, elfDocument);

                case TypeReference.TypeNamespace.Union:
                    throw new ApplicationException(string.Format("Member ({0}) in Struct ({1}) of Compilation Unit ({2}) is a union", fieldName, s.Name, compilationUnit.Name));

                case TypeReference.TypeNamespace.Typedef:
                    return AddressFollowingTypedef(baseAddress, structParts, targetedStructMember.TypeReference, compilationUnit, elfDocument);

                default:
                    throw new ApplicationException("StructAddress: Unexpected program executon path");
            }
        }

        #region CommandLine switches and options support

        /// <summary>
        /// Records one online/offline section pair. Anything other than exactly two values prints a
        /// message, adds no pair and does not change the exit code, so parsing continues.
        /// </summary>
        private static void ApplicationPathsSwitch(string @switch, string[] value)
        {
            if (value != null && value.Length == 2)
            {
                Options.InitializedRamSections.Add(new InitializedRam { OnlineSectionName = value[0], OfflineSectionName = value[1] });
            }
            else
            {
                Console.Error.WriteLine("\nIncorrectly specified {0} switch\n", @switch);
            }
        }

        /// <summary>
        /// Prints the help text before the error messages written by the input checks in Main.
        /// </summary>
        private static void ShowUsage()
        {
            Console.Write(Options.Help);
        }

        #endregion
    }
}
