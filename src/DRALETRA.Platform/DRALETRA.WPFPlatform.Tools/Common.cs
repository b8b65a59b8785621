/*
 * Returns the process's current working directory, which can differ from the folder holding the
 * executable.
 */
using System;

namespace DRALETRA.Platform.Tools
{
    public class Common
    {
        /// <summary>
        /// 当前目录
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return Environment.CurrentDirectory;
        }
    }
}
