using System.IO;

namespace CommonLib
{
    public static class FileUtils
    {
        /// <summary>
        /// Возвращает path, если такого файла нет, иначе то же имя с первым свободным номером
        /// перед расширением: log.log, log1.log, log2.log...
        /// </summary>
        public static string findFreeName(string path)
        {
            string dir = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            string res = path;
            for (int i = 1; File.Exists(res); i++)
                res = Path.Combine(dir, name + i + ext);
            return res;
        }
    }
}
