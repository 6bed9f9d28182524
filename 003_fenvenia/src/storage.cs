/*
 * Persists objects with BinaryFormatter, optionally through an AES CryptoStream, and deep-copies
 * them by serializing and deserializing. save writes through crypt into a new file. read and load
 * first gather the full byte array, from disk or over HTTP, and share one private read that
 * decrypts and deserializes it. Data must be read back with the same key text it was saved with,
 * since crypt derives both AES key and IV from that text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace EditorTools
{
    /// <summary>
    /// 存取（BinaryFormatter）与深拷贝；key不为空时用AES加密
    /// </summary>
    public static class storage
    {
        /// <summary>
        /// 保存，缺少的上级文件夹会被创建
        /// </summary>
        public static void save<T>(string path, T obj, string key = "")
        {
            folders(path, false);
            // File.Create truncates an existing file. The inner using disposes the CryptoStream
            // first, which writes the final padded block before the file closes.
            using (var file = File.Create(path))
            using (var stream = crypt(file, key, true))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        /// <summary>
        /// 读取
        /// </summary>
        public static T read<T>(string path, string key = "")
        {
            return read<T>(File.ReadAllBytes(path), key);
        }

        /// <summary>
        /// 从文件或网址（http、https、ftp）读取
        /// </summary>
        public static async Task<T> load<T>(string path, string key)
        {
            byte[] bytes;
            if (StringUtil.url(path))
            {
                using (var client = new HttpClient())
                {
                    // GetByteArrayAsync throws on a non-success HTTP status.
                    bytes = await client.GetByteArrayAsync(path);
                }
            }
            else
            {
                // The file read runs on the thread pool, so the await does not block the caller.
                bytes = await Task.Run(() => File.ReadAllBytes(path));
            }
            return read<T>(bytes, key);
        }

        /// <summary>
        /// 深拷贝
        /// </summary>
        public static T copy<T>(T obj)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                // Rewinding is required; otherwise Deserialize would start reading at the end of
                // the written data.
                stream.Position = 0;
                // Every object in the graph must be serializable. Non-serialized fields come back
                // with default values; a copied bass, for example, has h 0.
                return (T)formatter.Deserialize(stream);
            }
        }

        private static T read<T>(byte[] bytes, string key)
        {
            using (var stream = crypt(new MemoryStream(bytes), key, false))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// key为空时原样返回，否则包一层AES（密钥与IV取自key的SHA256）
        /// </summary>
        private static Stream crypt(Stream stream, string key, bool write)
        {
            if (string.IsNullOrEmpty(key))
            {
                return stream;
            }
            var aes = Aes.Create();
            // SHA256 yields 32 bytes, so AES uses a 256-bit key. The IV is that hash's first 16
            // bytes, so one key text always gives the same key and IV.
            var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            aes.Key = hash;
            var iv = new byte[16];
            Array.Copy(hash, iv, 16);
            aes.IV = iv;
            return write ? new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write)
                : new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read);
        }

        /// <summary>
        /// 逐级创建path的上级文件夹（self为true时连同path本身）；路径中的\和/都当作分隔符
        /// </summary>
        internal static void folders(string path, bool self)
        {
            var separators = new[] { '\\', '/' };
            // Starting the search at index 1 skips a leading separator. Each prefix that ends at a
            // separator is created in turn; for example, "data\save\a.dat" creates "data" and then
            // "data\save".
            for (int i = path.IndexOfAny(separators, 1); i > 0; i = path.IndexOfAny(separators, i + 1))
            {
                Directory.CreateDirectory(path.Substring(0, i));
            }
            if (self)
            {
                // With self true the path itself is also created, as extraction in Zip.open
                // requires.
                Directory.CreateDirectory(path);
            }
        }
    }
}
