using System.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TalveTia.Utils
{
    public static class FileSystemManager
    {
        /// <summary>
        /// Resolves the name against AppDataDirectory, the same base that LoadJsonData and
        /// SaveJsonData use.
        /// </summary>
        public static bool FileExists(string fileName)
        {
            return File.Exists(Path.Combine(FileSystem.AppDataDirectory, fileName));
        }

        /// <summary>
        /// A missing file always counts as changed. Otherwise the whole stored text is read and
        /// compared exactly, so any formatting difference causes a rewrite.
        /// </summary>
        private static bool ShouldUpdateFile(string filePath, string json)
        {
            if (!File.Exists(filePath))
            {
                return true;
            }

            var lastJson = File.ReadAllText(filePath);
            return json != lastJson;
        }

        /// <summary>
        /// Load an JSON file from the app data directory.
        /// </summary>
        public static T LoadJsonData<T>(string fileName)
        {
            var filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);
            // Throws if the file does not exist, so check FileExists first.
            var json = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Automatically serializes the data object to JSON and stores it into a file.
        ///
        /// This method checks whether the object is changed since the last save; if it
        /// is unchanged it silently ignores the call. 
        /// </summary>
        /// <returns>True if the JSON is successfully saved.</returns>
        public static bool SaveJsonData<T>(string fileName, T data)
        {
            var filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);
            var json = JsonConvert.SerializeObject(data);

            // False means the content was unchanged and nothing was written. Write errors surface
            // as exceptions, not as false.
            if (!ShouldUpdateFile(filePath, json)) return false;
            File.WriteAllText(filePath, json);
            return true;
        }

        /// <summary>
        /// Saves data in as string (overloaded method for saving lists and other
        /// elements that must be serialized manually).
        ///
        /// This method checks whether the json is changed since the last save; if it
        /// is unchanged it silently ignores the call.
        /// </summary>
        /// <returns>True if the JSON is successfully saved.</returns>
        public static bool SaveJsonData(string fileName, string json)
        {
            var filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);
            if (!ShouldUpdateFile(filePath, json)) return false;
            File.WriteAllText(filePath, json);
            return true;
        }
    }
}
