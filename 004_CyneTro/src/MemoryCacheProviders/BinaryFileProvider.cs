/*
 * Keeps a list of T records in one UTF-8 text file as indented JSON and offers async read, add,
 * update and delete over it. Every call reads the whole file into a list. Each change edits that
 * list and then overwrites the whole file through SaveAllAsync. The constructor seeds a missing
 * file with an empty JSON array, so later reads find valid content.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CyneTro.MemoryCacheProviders
{
    public class BinaryFileProvider<T> where T : class, Models.IBaseModel
    {
        private readonly string _filePath;

        public BinaryFileProvider(string filePath)
        {
            _filePath = filePath;
            EnsureFileExists();
        }

        private void EnsureFileExists()
        {
            if (!File.Exists(_filePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                // Create a new empty file
                SaveAllAsync(new List<T>()).Wait();
            }
        }

        public async Task<List<T>> GetAllAsync()
        {
            using (StreamReader reader = new StreamReader(_filePath, Encoding.UTF8))
            {
                string jsonText = await reader.ReadToEndAsync();
                var data = JsonConvert.DeserializeObject<List<T>>(jsonText);
                // An empty file or the JSON text null deserializes to null, so callers still get
                // an empty list.
                return data ?? new List<T>();
            }
        }

        public async Task AddAsync(T entity)
        {
            var entities = await GetAllAsync();
            // Ids freed at the top are handed out again: with ids 2 and 5 the new record gets 6,
            // and if 6 is then deleted the next add gets 6 again.
            var maxId = entities.Count > 0 ? entities.Max(e => e.Id) : 0; // Get max Id or start from 0
            //increment the entity.Id by one if the list contains items otheriwse this assingment will be set to 0 +1 = 1
            entity.Id = maxId + 1;
            entities.Add(entity);
            await SaveAllAsync(entities);
        }

        public async Task UpdateAsync(Predicate<T> match, T updatedEntity)
        {
            var entities = await GetAllAsync();
            var index = entities.FindIndex(match);
            if (index != -1)
            {
                // Only the first match is replaced, and updatedEntity is stored exactly as given,
                // including its Id. With no match nothing is written.
                entities[index] = updatedEntity;
                await SaveAllAsync(entities);
            }
        }

        public async Task DeleteAsync(Predicate<T> match)
        {
            var entities = await GetAllAsync();
            entities.RemoveAll(match);
            await SaveAllAsync(entities);
        }

        private async Task SaveAllAsync(List<T> entities)
        {
            string jsonString = JsonConvert.SerializeObject(entities, Formatting.Indented);
            using (StreamWriter writer = new StreamWriter(_filePath, false, Encoding.UTF8))
            {
                await writer.WriteAsync(jsonString);
            }
        }
    }
}
