/*
 * Wraps SharpZipLib's FastZip to pack a folder into a password-protected zip and to unpack one.
 * Each runs inside Task.Run, so callers await the work off their own thread.
 */
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;

namespace EditorTools
{
    /// <summary>
    /// 加密压缩与解压
    /// </summary>
    public static class Zip
    {
        /// <summary>
        /// 把文件夹（含子文件夹）压缩为带密码的zip，缺少的上级文件夹会被创建
        /// </summary>
        public static Task Lock(string folder, string zipPath, string password)
        {
            return Task.Run(() =>
            {
                // false creates only the parent folders of zipPath, not a folder named after the
                // zip itself.
                storage.folders(zipPath, false);
                // The true argument makes CreateZip recurse into subfolders.
                new FastZip { Password = password }.CreateZip(zipPath, folder, true, null);
            });
        }

        /// <summary>
        /// 把带密码的zip解压到文件夹，文件夹不存在时创建
        /// </summary>
        public static Task open(string zipPath, string folder, string password)
        {
            return Task.Run(() =>
            {
                // true also creates the target folder itself, so extraction has somewhere to write
                // even on a fresh path.
                storage.folders(folder, true);
                new FastZip { Password = password }.ExtractZip(zipPath, folder, null);
            });
        }
    }
}
