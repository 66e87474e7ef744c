/*
 * Checks a name against the platform's invalid file-name characters by building a regular
 * expression character class from them.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace BrivoVio.Library.Extension
{
    public static class IOExtension
    {
        /// <summary>
        /// ファイル名が有効であることを確認します。
        /// ファイル名でない名前の場合falseが返ります。
        /// 空文字や、ドットのみの名前もtrueとなります。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public static bool ValidateFileName(this string fileName)
        {
            string pattern = string.Join("", Path.GetInvalidFileNameChars());
            // Escape keeps metacharacters in the platform set from being read as regex syntax
            // inside the brackets; a null name makes IsMatch throw ArgumentNullException.
            Regex regex = new Regex(@"[" + Regex.Escape(pattern) + "]");
            return !regex.IsMatch(fileName);
        }
    }
}
