/*
 * Finds service providers by reflection. Any type that carries ServiceProviderAttribute and passes
 * the optional filter is instantiated and collected. Search first walks every assembly already
 * loaded into the AppDomain, then Install loads DLLs from the base directory and scans them into
 * the same list. Before a DLL is loaded, the nested CorFlagsReader parses its PE and CLI headers,
 * so files built for a processor architecture other than the running process's are skipped. Errors
 * on loaded assemblies abort the whole search with a ServiceException, while a failure on a
 * base-directory file only ends processing of that file.
 */
using SysaLix.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;



namespace SysaLix.Service.Discoverers
{
    public class ServiceDiscoverer : IServiceDiscoverer
    {
        /// <summary>
        /// Null means every attributed type is accepted.
        /// </summary>
        private readonly IServiceFilter _filter;

        /// <summary>
        /// If config is null or returns null, no filter is set and GetExportedTypesOnly stays
        /// false, so all types of loaded assemblies are scanned.
        /// </summary>
        public ServiceDiscoverer(Func<BuiltinDiscovererConfig, BuiltinDiscovererConfig> config)
        {
            var cfg = config?.Invoke(new BuiltinDiscovererConfig());
            if (cfg == null) return;

            _filter = cfg.Filter;
            GetExportedTypesOnly = cfg.ExportedTypesOnly;
        }


        /// <summary>
        /// Returns providers from loaded assemblies first, then from base-directory files; the
        /// array is empty when nothing matches.
        /// </summary>
        public IServiceProvider[] Search()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            List<IServiceProvider> list = new List<IServiceProvider>();
            foreach (var assembly in assemblies)
            {
                try
                {
                    // GetTypes throws ReflectionTypeLoadException when some types cannot be
                    // loaded, and the outer catch turns that into an assembly-level
                    // ServiceException.
                    var types = GetExportedTypesOnly ? assembly.GetExportedTypes() : assembly.GetTypes();
                    foreach (var type in types)
                    {
                        try
                        {
                            var attribute = type.GetCustomAttribute<ServiceProviderAttribute>();
                            if (attribute == null) continue;

                            if (_filter != null)
                            {
                                if (!_filter.AllowAdd(assembly, type, attribute))
                                {
                                    continue;
                                }
                            }

                            // The type needs a public parameterless constructor and must implement
                            // IServiceProvider; otherwise the cast or creation throws and is
                            // wrapped below.
                            var r = (IServiceProvider) Activator.CreateInstance(type);
                            list.Add(r);
                        }
                        catch (Exception ex)
                        {
                            // One failing type ends the whole search. Its ServiceException is
                            // caught by the assembly-level handler and wrapped again, so the
                            // original cause sits two levels down in InnerException.
                            throw new ServiceException($"不能创建类型[{type.FullName}]", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ServiceException($"不能解析程序集[{assembly.FullName}]", ex);
                }
            }

            // Assemblies in the base directory are scanned as well; those already loaded were
            // searched above and are skipped.
            Install(list);
            return list.ToArray();
        }

        /// <summary>
        /// Applies only to already-loaded assemblies; base-directory files are always scanned by
        /// exported types.
        /// </summary>
        public bool GetExportedTypesOnly { get; set; }


        #region 加载程序集

        public void Install(List<IServiceProvider> list)
        {
            // Dynamic assemblies are excluded because they have no file location. Paths compare
            // case-insensitively, so a loaded DLL found again with different casing is still
            // skipped.
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.Location), StringComparer.OrdinalIgnoreCase);
            // The handler is removed in finally, so it does not outlive this call even when
            // scanning throws.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += AssemblyResolve;
            try
            {
                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll",
                    SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        // An unreadable or non-PE file yields a null reader, and reading its
                        // architecture then throws into the catch below, which skips the file.
                        // Files that pass the check but fail to load or instantiate are skipped
                        // the same way. Providers added before such a failure stay in the list.
                        var meta = CorFlagsReader.ReadAssemblyMetadata(file);
                        bool correct = CheckProcessorArchitecture(meta);
                        if (correct && !loaded.Contains(file))
                        {
                            var runtimeAssembly = Assembly.LoadFrom(file);
                            LoadFromAssembly(runtimeAssembly, list);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            finally
            {
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= AssemblyResolve;
            }
        }

        private void LoadFromAssembly(Assembly runtimeAssembly, List<IServiceProvider> list)
        {
            // Only exported types are considered here; the search filter applies as above.
            foreach (var type in runtimeAssembly.GetExportedTypes())
            {
                var attribute = type.GetCustomAttribute<ServiceProviderAttribute>();
                if (attribute != null && (_filter == null || _filter.AllowAdd(runtimeAssembly, type, attribute)))
                {
                    var serviceInstance = (IServiceProvider) Activator.CreateInstance(type);
                    list.Add(serviceInstance);
                }
            }
        }

        /// <summary>
        /// MSIL files load in any process; otherwise a 32-bit process accepts only X86 and a 64-bit
        /// process only Amd64. A PE32+ file reports Amd64, so it is rejected in a 32-bit process
        /// and accepted in a 64-bit one.
        /// </summary>
        private static bool CheckProcessorArchitecture(CorFlagsReader meta)
        {
            if (meta.ProcessorArchitecture != ProcessorArchitecture.MSIL)
            {
                if (!Environment.Is64BitProcess)
                {
                    if (meta.ProcessorArchitecture != ProcessorArchitecture.X86)
                    {
                        return false;
                    }
                }
                else if (meta.ProcessorArchitecture != ProcessorArchitecture.Amd64)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a requested dependency by its full name through the normal load context.
        /// </summary>
        private Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return Assembly.Load(args.Name);
        }

        #endregion

        #region CorFlagsReader

        /// <summary>
        /// Reads the runtime version and CLI flags straight from a file's PE headers, without
        /// loading it as an assembly.
        /// </summary>
        internal class CorFlagsReader
        {
            [Flags]
            private enum CorBits : uint
            {
                ILOnly = 0x01,
                Requires32Bit = 0x02,
                ILLibrary = 0x04,
                StrongNameSigned = 0x08,
                NativeEntryPoint = 0x10,
                TrackDebugData = 0x10000,
                Prefers32Bit = 0x20000,
            }


            private enum PEFormat : ushort
            {
                PE32 = 0x10B,
                PE32Plus = 0x20B,
            }


            public int MajorRuntimeVersion { get; }

            public int MinorRuntimeVersion { get; }

            public ProcessorArchitecture ProcessorArchitecture { get; }

            public bool IsPureIL { get; }

            public bool Is32BitReq { get; }

            public bool Is32BitPref { get; }
            
            public bool IsSigned { get; }


            /// <summary>
            /// The architecture is decided in order. PE32+ always gives Amd64, whatever the flags.
            /// Otherwise Requires32Bit or a missing ILOnly flag gives X86. Only a PE32 file that is
            /// IL-only and lacks Requires32Bit gives MSIL.
            /// </summary>
            private CorFlagsReader(
                ushort majorRuntimeVersion,
                ushort minorRuntimeVersion,
                CorBits corflags,
                PEFormat peFormat)
            {
                MajorRuntimeVersion = majorRuntimeVersion;
                MinorRuntimeVersion = minorRuntimeVersion;

                IsPureIL = (corflags & CorBits.ILOnly) == CorBits.ILOnly;
                Is32BitReq = (corflags & CorBits.Requires32Bit) == CorBits.Requires32Bit;
                Is32BitPref = (corflags & CorBits.Prefers32Bit) == CorBits.Prefers32Bit;
                IsSigned = (corflags & CorBits.StrongNameSigned) == CorBits.StrongNameSigned;
                if (peFormat == PEFormat.PE32Plus)
                {
                    ProcessorArchitecture = ProcessorArchitecture.Amd64;
                    return;
                }

                if ((corflags & CorBits.Requires32Bit) == CorBits.Requires32Bit || !IsPureIL)
                {
                    ProcessorArchitecture = ProcessorArchitecture.X86;
                    return;
                }

                ProcessorArchitecture = ProcessorArchitecture.MSIL;
            }

            public static CorFlagsReader ReadAssemblyMetadata(string fileName)
            {
                using (var moduleStream =
                    new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    return ReadAssemblyMetadata(moduleStream);
                }
            }

            public static CorFlagsReader ReadAssemblyMetadata(byte[] assemblyAsByteArray)
            {
                using (var moduleStream = new MemoryStream(assemblyAsByteArray))
                {
                    return ReadAssemblyMetadata(moduleStream);
                }
            }

            /// <summary>
            /// Reads only enough of the PE headers to reach the CLI header. It finds the PE offset,
            /// checks the signature and magic, then reads the CLI directory entry. The section
            /// table maps that entry's RVA to a file offset, where the runtime version and flags
            /// are read. It returns null for streams under 64 bytes, an out-of-range PE offset, a
            /// bad signature, an unknown magic or an RVA that no section covers. It throws for a
            /// null stream or a truncated read.
            /// </summary>
            public static CorFlagsReader ReadAssemblyMetadata(Stream stream)
            {
                if (stream == null)
                {
                    throw new ArgumentNullException("stream");
                }

                long streamLength = stream.Length;
                if (streamLength < 64)
                {
                    // too small to be a PE/COFF file
                    return null;
                }

                // leaveOpen is true, so the stream stays with its caller; the file and byte-array
                // overloads close it through their own using blocks.
                using (var br = new BinaryReader(stream, new UTF8Encoding(), true))
                {
                    // Offset 60 of the DOS header holds the file offset of the PE signature.
                    stream.Position = 60;
                    uint headerOffset = br.ReadUInt32();
                    if (headerOffset == 0)
                        headerOffset = 128;

                    if ((long)headerOffset > streamLength - 256)
                    {
                        // headerOffset is past the end of the stream (with some extra for 
                        // the signature and COFF file header and the optional header)
                        return null;
                    }

                    stream.Position = headerOffset;
                    if (br.ReadUInt32() != 0x00004550) // PE\0\0
                    {
                        // bad signature
                        return null;
                    }

                    // Read COFF file header.
                    br.ReadUInt16(); // machine
                    // The section count sizes the table read below, and the optional header size
                    // locates where that table starts.
                    var sections = br.ReadUInt16();
                    br.ReadUInt32(); // timestamp
                    br.ReadUInt32(); // pointer to symbol table
                    br.ReadUInt32(); // symbol count
                    var optionalHeaderSize = br.ReadUInt16();
                    br.ReadUInt16(); // file attributes

                    PEFormat peFormat = (PEFormat)br.ReadUInt16();
                    switch (peFormat)
                    {
                        case PEFormat.PE32:
                        case PEFormat.PE32Plus:
                            break;

                        default:
                            // unknown format
                            return null;
                    }

                    // Advance from magic to 15th field of optional header.
                    // This field is "Size of the COM+ (CLR) Runtime Header."
                    stream.Position = headerOffset + (peFormat == PEFormat.PE32 ? 96 + 4 + 132 : 96 + 4 + 148);

                    var cliDirectoryRva = br.ReadUInt32();
                    // A PE with no CLI header still returns a reader with version 0 and no flags,
                    // so PE32 files come out as X86 and PE32+ files as Amd64.
                    if (cliDirectoryRva == 0)
                    {
                        // no CLI header
                        return new CorFlagsReader(0, 0, 0, peFormat);
                    }

                    // Skip to the section table.
                    var sectionTableOffset = headerOffset + 24 + optionalHeaderSize;

                    // Read section headers.
                    var sectionHeaders = new Section[sections];
                    for (var i = 0; i < sections; i++)
                    {
                        // Each section header is 40 bytes. Skipping the 8-byte name leaves
                        // VirtualSize, VirtualAddress, the unused raw size and the raw-data
                        // pointer in that order.
                        stream.Position = sectionTableOffset + (i * 40) + 8;
                        var h = new Section();
                        h.VirtualSize = br.ReadUInt32();
                        h.VirtualAddress = br.ReadUInt32();
                        br.ReadUInt32();
                        h.Pointer = br.ReadUInt32();
                        sectionHeaders[i] = h;
                    }

                    uint cliHeaderOffset = ResolveRva(sectionHeaders, cliDirectoryRva);
                    if (cliHeaderOffset == 0)
                    {
                        // couldn't resolve CLI header RVA
                        return null;
                    }

                    stream.Position = cliHeaderOffset + 4; // Advance to major/minor version. 
                    var majorRuntimeVersion = br.ReadUInt16();
                    var minorRuntimeVersion = br.ReadUInt16();
                    br.ReadUInt32(); // metadata directory
                    br.ReadUInt32(); // metadata size
                    var corFlags = (CorBits)br.ReadUInt32();

                    return new CorFlagsReader(
                        majorRuntimeVersion,
                        minorRuntimeVersion,
                        corFlags,
                        peFormat);
                }
            }

            /// <summary>
            /// Finds the section whose virtual range holds the RVA and rebases it onto that
            /// section's file position. For example, VirtualAddress 0x2000, size 0x1000 and Pointer
            /// 0x200 map RVA 0x2008 to 0x208. Zero means no section matched.
            /// </summary>
            private static uint ResolveRva(Section[] sections, uint rva)
            {
                foreach (var header in sections)
                {
                    if (rva >= header.VirtualAddress &&
                        rva < header.VirtualAddress + header.VirtualSize)
                    {
                        return rva - header.VirtualAddress + header.Pointer;
                    }
                }

                return 0;
            }

            private sealed class Section
            {
                public uint VirtualAddress;
                public uint VirtualSize;
                public uint Pointer;
            }
        }

        #endregion
    }
}
