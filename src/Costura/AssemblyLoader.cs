/*
 * Resolves assembly load requests for the default load context. It first reuses an already loaded
 * assembly with the same name and culture, then falls back to assemblies embedded as manifest
 * resources in this assembly, which may be Deflate-compressed and may come with symbol files. The
 * static constructor fills the two name maps before any lookup. Attach must be called to hook
 * ResolveAssembly into the Resolving event, and it takes effect only once. Names that could not be
 * found are remembered, so later requests for them return null at once.
 */
namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards only nullCache. The two name maps are filled once in the static constructor and
        /// after that are only read.
        /// </summary>
        private static object nullCacheLock = new object();

        /// <summary>
        /// Keys are simple assembly names for which no embedded resource was found. The value is
        /// always true, so only whether a key is present matters.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<string, bool> nullCache = new global::System.Collections.Generic.Dictionary<string, bool>();
        /// <summary>
        /// Maps the lowercase key built by GetAssemblyResourceName to a manifest resource name.
        /// symbolNames uses the same keys for symbol resources and holds only some of them.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<string, string> assemblyNames = new global::System.Collections.Generic.Dictionary<string, string>();
        private static global::System.Collections.Generic.Dictionary<string, string> symbolNames = new global::System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Maps a null culture to an empty string, which is also the Name of the invariant culture,
        /// so both compare as equal.
        /// </summary>
        private static string CultureToString(global::System.Globalization.CultureInfo culture)
        {
            if (culture == null) return string.Empty;
            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture name match, ignoring
        /// case, or null if none does. Version and public key token are not compared.
        /// </summary>
        private static global::System.Reflection.Assembly ReadExistingAssembly(global::System.Reflection.AssemblyName name)
        {
            var currentDomain = global::System.AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, global::System.StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), global::System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the lookup key. For example, "Foo.Bar" with culture "de" gives "de.foo.bar". With
        /// no culture, or one with an empty name, it gives just "foo.bar".
        /// </summary>
        private static string GetAssemblyResourceName(global::System.Reflection.AssemblyName requestedAssemblyName)
        {
            var resourceName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                resourceName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + resourceName).ToLowerInvariant();
            }

            return resourceName;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0.
        /// </summary>
        private static void CopyTo(global::System.IO.Stream source, global::System.IO.Stream destination)
        {
            byte[] buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0) destination.Write(buffer, 0, read);
        }

        /// <summary>
        /// A resource ending in ".compressed" is fully inflated into memory, so the resource and
        /// Deflate streams can be disposed before returning. Other names return the raw resource
        /// stream.
        /// </summary>
        private static global::System.IO.Stream LoadStream(string fullName)
        {

            var thisAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var input = thisAssembly.GetManifestResourceStream(fullName))
                {
                    using (var decompressStream = new global::System.IO.Compression.DeflateStream(input, global::System.IO.Compression.CompressionMode.Decompress))
                    {
                        // Not wrapped in a using, because ownership passes to the caller. The
                        // position is reset to 0 so that reading starts at the first byte.
                        var output = new global::System.IO.MemoryStream();
                        CopyTo(decompressStream, output);
                        output.Position = 0;
                        return output;
                    }
                }
            }
            return thisAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the key has no entry in the given map. The caller relies on this to
        /// tell "not embedded" apart from a real stream.
        /// </summary>
        private static global::System.IO.Stream LoadStream(global::System.Collections.Generic.Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName)) return LoadStream(resourceName);
            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length and fills it with a single Read call, so the stream
        /// must report its length.
        /// </summary>
        private static byte[] ReadStream(global::System.IO.Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Loads the assembly bytes for the request's key, and the symbol bytes too when a symbol
        /// resource is mapped under the same key. Returns null when no assembly resource is mapped.
        /// </summary>
        private static global::System.Reflection.Assembly ReadFromEmbeddedResources(global::System.Collections.Generic.Dictionary<string, string> assemblyNames, global::System.Collections.Generic.Dictionary<string, string> symbolNames, global::System.Reflection.AssemblyName requestedAssemblyName)
        {
            var assemblyResourceName = GetAssemblyResourceName(requestedAssemblyName);

            byte[] assemblyBytes;
            using (var assemblyStream = LoadStream(assemblyNames, assemblyResourceName))
            {
                if (assemblyStream == null) return null;
                assemblyBytes = ReadStream(assemblyStream);
            }
            // Symbols are optional. A missing entry gives a null stream, and using accepts null,
            // so the plain Load at the end runs.
            using (var symbolsStream = LoadStream(symbolNames, assemblyResourceName))
            {
                if (symbolsStream != null)
                {
                    var symbolsBytes = ReadStream(symbolsStream);
                    return global::System.Reflection.Assembly.Load(assemblyBytes, symbolsBytes);
                }
            }

            return global::System.Reflection.Assembly.Load(assemblyBytes);
        }

        /// <summary>
        /// Handler for the Resolving event. Cached misses return null at once, loaded matches win
        /// next, and embedded resources come last. A miss is cached by simple name, so a later
        /// request for the same name with a different culture also returns null.
        /// </summary>
        public static global::System.Reflection.Assembly ResolveAssembly(global::System.Runtime.Loader.AssemblyLoadContext assemblyLoadContext, global::System.Reflection.AssemblyName assemblyName)
        {
            string requestedAssemblyName = assemblyName.Name;

            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(requestedAssemblyName)) return null;
            }

            var existing = ReadExistingAssembly(assemblyName);
            if (existing != null) return existing;

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[requestedAssemblyName] = true;
                }
                // For retargetable references, the runtime is asked to load the name directly
                // after the miss has been cached. That cache entry keeps this fallback from
                // running again for the same name.
                if ((assemblyName.Flags & global::System.Reflection.AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = global::System.Reflection.Assembly.Load(assemblyName);
                }
            }
            return assembly;
        }

        /// <summary>
        /// Registers each embedded assembly under its lowercase simple name. Only some of them also
        /// have a symbol entry. Culture-qualified keys are never added.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("bouncycastle.cryptography", "costura.bouncycastle.cryptography.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("enums.net", "costura.enums.net.dll.compressed");
            symbolNames.Add("enums.net", "costura.enums.net.pdb.compressed");
            assemblyNames.Add("extendednumerics.bigdecimal", "costura.extendednumerics.bigdecimal.dll.compressed");
            assemblyNames.Add("icsharpcode.sharpziplib", "costura.icsharpcode.sharpziplib.dll.compressed");
            symbolNames.Add("icsharpcode.sharpziplib", "costura.icsharpcode.sharpziplib.pdb.compressed");
            assemblyNames.Add("mathnet.numerics", "costura.mathnet.numerics.dll.compressed");
            assemblyNames.Add("microsoft.io.recyclablememorystream", "costura.microsoft.io.recyclablememorystream.dll.compressed");
            assemblyNames.Add("npoi.core", "costura.npoi.core.dll.compressed");
            symbolNames.Add("npoi.core", "costura.npoi.core.pdb.compressed");
            assemblyNames.Add("npoi.ooxml", "costura.npoi.ooxml.dll.compressed");
            symbolNames.Add("npoi.ooxml", "costura.npoi.ooxml.pdb.compressed");
            assemblyNames.Add("npoi.openxml4net", "costura.npoi.openxml4net.dll.compressed");
            symbolNames.Add("npoi.openxml4net", "costura.npoi.openxml4net.pdb.compressed");
            assemblyNames.Add("npoi.openxmlformats", "costura.npoi.openxmlformats.dll.compressed");
            symbolNames.Add("npoi.openxmlformats", "costura.npoi.openxmlformats.pdb.compressed");
            assemblyNames.Add("sixlabors.fonts", "costura.sixlabors.fonts.dll.compressed");
            assemblyNames.Add("sixlabors.imagesharp", "costura.sixlabors.imagesharp.dll.compressed");
            assemblyNames.Add("system.security.cryptography.pkcs", "costura.system.security.cryptography.pkcs.dll.compressed");
            assemblyNames.Add("system.security.cryptography.xml", "costura.system.security.cryptography.xml.dll.compressed");
        }

        /// <summary>
        /// Interlocked.Exchange makes sure that only the first call, across threads, goes on. A
        /// first call with subscribe false still sets the flag, so later calls cannot subscribe.
        /// </summary>
        public static void Attach(bool subscribe)
        {
            if (global::System.Threading.Interlocked.Exchange(ref isAttached, 1) == 1) return;

            if (subscribe)
                global::System.Runtime.Loader.AssemblyLoadContext.Default.Resolving += ResolveAssembly;
        }

        /// <summary>
        /// 0 until Attach has run once, then 1.
        /// </summary>
        static int isAttached;
    }
}
