using System;
using System.Text.RegularExpressions;

namespace FenriZo.TLLInterface
{
    /// <summary>
    /// Converts the tags of a path into the folders they stand for
    /// </summary>
    public class TagToPathConvertor
    {
        /// <summary>
        /// Replace each tag [Name], where Name is a name of Environment.SpecialFolder, by that folder's path
        /// </summary>
        /// <param name="path">Path with tags, e.g. [ApplicationData]/Vendor/app.lic</param>
        public static string ReplacePathTags(string path)
        {
            return Regex.Replace(path, @"\[(\w+)\]", tag => Enum.IsDefined(typeof(Environment.SpecialFolder), tag.Groups[1].Value)
                ? Environment.GetFolderPath(Enum.Parse<Environment.SpecialFolder>(tag.Groups[1].Value))
                : tag.Value);
        }
    }
}
