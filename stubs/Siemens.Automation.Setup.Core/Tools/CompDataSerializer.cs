// Stand-in for Siemens.Automation.Setup.Core.Tools.CompDataSerializer of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Compresses data for the registry and files: strings as UTF-8, other serializable objects by the BinaryFormatter, then GZip.
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// Extension methods that compress data to bytes and back.
    /// </summary>
    public static class CompDataSerializer
    {
        /// <summary>Serializes and GZip-compresses <paramref name="data"/>.</summary>
        public static byte[] CompressData<T>(this T data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    if (data is string)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes((string)(object)data);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        new BinaryFormatter().Serialize(zip, data);
                    }
                }
                return output.ToArray();
            }
        }

        /// <summary>Decompresses bytes made by <see cref="CompressData{T}"/> back to <typeparamref name="T"/>.</summary>
        public static T DecompressData<T>(this byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                if (typeof(T) == typeof(string))
                {
                    using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
                    {
                        return (T)(object)reader.ReadToEnd();
                    }
                }
                return (T)new BinaryFormatter().Deserialize(zip);
            }
        }
    }
}
