/*
 * Fills the chunked list from a file holding a JSON array. LoadItems reads the whole file, turns
 * "&amp;" back into "&" and deserializes the result into Items. A missing or empty file leaves
 * Items unchanged, sets error and returns false.
 */
using System.Collections.Generic;
using System.IO;
using BackupAndRestoration.Extensions;
using Newtonsoft.Json;

namespace BackupAndRestoration.Entities
{
    public class JsonEntities<T> : EnumerateEntities<T>
    {

        public JsonEntities()
        {
        }

        public bool LoadItems(string path, out string error)
        {
            error = null;
            
            if (!File.Exists(path))
            {
                error = string.Format("JsonEntities - The file '{0}' not found", path);
                return false;
            }
            
            string json = File.ReadAllText(path);
            if (string.IsNullOrEmpty(json))
            {
                error = string.Format("JsonEntities - The file '{0}' is Empty", path);
                return false;
            }

            // Replacing Items here does not reset the base class's private read cursor.
            Items = JsonConvert.DeserializeObject<List<T>>(json.HtmlDecode());
            return true;
        }
            
    }
}
