/*
 * Builds data file paths: getPath prefixes a name with the streaming-assets folder and a slash,
 * while getLocalPath returns the name unchanged.
 */
using UnityEngine;

namespace Common
{
    public class FileUtils
    {
        private FileUtils()
        {
        }
    
        private static string DATA_ROOT_PATH = string.Format("{0}/", Application.streamingAssetsPath);

        //  获取数据根目录
        public static string getPath(string file)
        {
            return DATA_ROOT_PATH + file;
        }

        //  获取数据本地目录
        public static string getLocalPath(string file)
        {
            return file;
        }
    }
}
