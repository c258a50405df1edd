/*
 * Holds per-user settings stored as indented JSON in a settings file under the roaming
 * application-data folder. Load reads and deserializes that file. It falls back to a fresh
 * instance with default values when the file is missing, unreadable or malformed, or when it
 * deserializes to null. Save creates the folder and overwrites the file. The static path
 * properties and the resolved templates folder are marked JsonIgnore, so only the user-editable
 * values round-trip.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace dalteno.Services
{
    /// <summary>
    /// Uygulama ayarlari (kullaniciya ozel). AppData altindaki settings.json dosyasinda saklanir;
    /// dosya yoksa veya okunamazsa varsayilan ayarlar kullanilir.
    /// </summary>
    public class AppSettings
    {
        [JsonIgnore]
        public static string AppDataFolder
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ix-etiket-dev");
            }
        }

        [JsonIgnore]
        public static string SettingsFilePath
        {
            get { return Path.Combine(AppDataFolder, "settings.json"); }
        }

        [JsonProperty("defaultPrinter")]
        public string DefaultPrinter { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; } = 9123;

        [JsonProperty("autoStartService")]
        public bool AutoStartService { get; set; } = true;

        [JsonProperty("templatesFolder")]
        public string TemplatesFolder { get; set; }

        [JsonProperty("startMinimized")]
        public bool StartMinimized { get; set; }

        [JsonIgnore]
        public string ResolvedTemplatesFolder
        {
            get
            {
                // Kullanici kendi klasorunu belirlediyse onu kullan;
                // aksi halde AppData altindaki Templates klasorune dus.
                return string.IsNullOrWhiteSpace(TemplatesFolder)
                    ? Path.Combine(AppDataFolder, "Templates")
                    : TemplatesFolder;
            }
        }

        public static AppSettings Load()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    // Properties absent from the JSON keep their initializer values, e.g. a file
                    // holding only defaultPrinter still yields Port 9123 and AutoStartService
                    // true.
                    var loaded = JsonConvert.DeserializeObject<AppSettings>(json);
                    if (loaded != null) return loaded;
                }
            }
            catch
            {
                // Bir sorun varsa varsayilan ayarlarla devam et.
            }

            return new AppSettings();
        }

        public void Save()
        {
            // CreateDirectory does nothing when the folder already exists, and it must come before
            // the write, which would otherwise fail on a first save. Unlike Load, Save lets
            // exceptions reach the caller.
            Directory.CreateDirectory(AppDataFolder);
            var json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(SettingsFilePath, json);
        }
    }
}
