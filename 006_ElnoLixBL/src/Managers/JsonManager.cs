using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ElnoLix.BL.Model;

namespace ElnoLix.BL.Managers
{
    public class JsonManager : BaseManager
    {
        public JsonManager() { }

        /// <summary>
        /// Method generates a local file containing the input data in .json format.
        /// </summary>
        /// <param name="items">Data to be initted in the file</param>
        /// <param name="path">The path where the file is to be created</param>
        /// <returns>The name of the file and creates the file in the specified path</returns>
        public string GenerateJsonFromPostItems(List<PostItemBigQueryModel> items, string path)
        {
            string[] content = new string[items.Count];
            for (int index = 0; index < items.Count; index++)
            {
                string jsonString = JsonConvert.SerializeObject(items[index]);
                content[index] = jsonString;
            }
            // Keeps the first 15 characters of a culture-formatted date, so the name changes with
            // the day only; Remove throws if the formatted text is shorter. Slashes are stripped
            // so they are not read as folders.
            string fileName = string.Format("Items_{0}", DateTime.Now.Date).Remove(15).Replace("/", "");
            // WriteAllLines overwrites, so a second batch on the same day replaces the earlier
            // file. An empty list writes an empty file.
            File.WriteAllLines(Path.Combine(path, fileName + ".json"), content);
            return fileName;
        }
    }
}
