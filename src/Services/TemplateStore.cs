using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dalteno.Models;
using Newtonsoft.Json;

namespace dalteno.Services
{
    /// <summary>
    /// Sablonlari bir klasorde {id}.json dosyalari olarak saklar. Dosya adi sablonun kimligidir.
    /// </summary>
    public class TemplateStore
    {
        public string Folder { get; private set; }

        public TemplateStore(string folder)
        {
            Folder = folder;
        }

        /// <summary>
        /// Every template in the folder, ordered by file name. A file that can't be read is
        /// skipped, so one broken file does not hide the others.
        /// </summary>
        public List<LabelTemplate> List()
        {
            var list = new List<LabelTemplate>();
            if (!Directory.Exists(Folder)) return list;
            foreach (string file in Directory.GetFiles(Folder, "*.json").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try { list.Add(Load(file)); }
                catch { }
            }
            return list;
        }

        /// <summary>
        /// Null when id is empty or no such file exists.
        /// </summary>
        public LabelTemplate Get(string id)
        {
            if (!Exists(id)) return null;
            return Load(PathFor(id));
        }

        public bool Exists(string id)
        {
            return !string.IsNullOrWhiteSpace(id) && File.Exists(PathFor(id));
        }

        public void Save(LabelTemplate template)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathFor(template.Id), JsonConvert.SerializeObject(template, Formatting.Indented));
        }

        public void Delete(string id)
        {
            if (Exists(id)) File.Delete(PathFor(id));
        }

        private string PathFor(string id)
        {
            return Path.Combine(Folder, id + ".json");
        }

        /// <summary>
        /// The file name wins over an id stored inside the file, since it is what Delete and Save
        /// use.
        /// </summary>
        private static LabelTemplate Load(string file)
        {
            var tpl = JsonConvert.DeserializeObject<LabelTemplate>(File.ReadAllText(file));
            tpl.Id = Path.GetFileNameWithoutExtension(file);
            return tpl;
        }
    }
}
