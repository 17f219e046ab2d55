/*
 * Loads and caches PNG images, reads and writes game saves as JSON files under a saves folder, and
 * builds random starting company and town lists from companies.json and towns.json, all with paths
 * relative to the working directory. One shared instance is created lazily through Instance. Save
 * files are named after the first player's name, and GetSaveFileInfos reuses GetSavedVirtualDB to
 * summarise every readable save. File access and deserialization failures are caught and reported
 * as null or false instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Json;

using DataClass;

namespace ComercioModule {
    public sealed class FileModule {
        /// <summary>
        /// volatile together with the second null check inside the lock lets Instance construct
        /// exactly one FileModule even when threads race on first access.
        /// </summary>
        private static volatile FileModule instance;
        private static object syncRoot = new Object();

        /// <summary>
        /// Cache keyed by image name; failed loads are stored as null, so a missing file is read
        /// once and afterwards returns null from the cache.
        /// </summary>
        private Dictionary<string, Image> images;

        private FileModule() {
            images = new Dictionary<string, Image>();
        }

        public static FileModule Instance {
            get {
                if (instance == null) {

                    lock (syncRoot) {
                        if (instance == null)
                            instance = new FileModule();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns null for a null, empty or whitespace key without touching the cache; otherwise
        /// images/&lt;key&gt;.png is loaded once and then reused, e.g. key "coin" reads
        /// images/coin.png.
        /// </summary>
        public Image GetImage(string key) {
            if (string.IsNullOrWhiteSpace(key))
                return null;
            else if (images.ContainsKey(key))
                return images[key];

            Image image = null;

            try {
                image = Image.FromFile(Path.Combine("images", key + ".png"));
            }
            catch {
                image = null;
            }

            images[key] = image;
            return image;
        }

        /// <summary>
        /// Opens saves/&lt;name&gt;.vdb and deserializes it as JSON; a missing file, bad JSON or
        /// any other exception yields null, as does content that is not a VirtualDB.
        /// </summary>
        public VirtualDB GetSavedVirtualDB(string SaveFileName) {
            VirtualDB vdb = null;
            try {
                using (FileStream fs = new FileStream(Path.Combine("saves", SaveFileName + ".vdb"), FileMode.Open)) {
                    DataContractJsonSerializer jsonFormatter = new DataContractJsonSerializer(typeof(VirtualDB));
                    vdb = jsonFormatter.ReadObject(fs) as VirtualDB;
                }
            }
            catch {
                return null;
            }
            return vdb;
        }

        /// <summary>
        /// Writes vdb to saves/&lt;first player name&gt;.vdb, replacing any earlier file; returns
        /// false when anything throws, including a null vdb, an empty PlayerInfos list or an I/O
        /// error.
        /// </summary>
        public bool SaveVirtualDB(VirtualDB vdb) {
            DataContractJsonSerializer jsonFormatter = new DataContractJsonSerializer(typeof(VirtualDB));
            try {
                if (!Directory.Exists("saves")) {
                    Directory.CreateDirectory("saves");
                }
                using (FileStream fs = new FileStream(Path.Combine("saves", vdb.PlayerInfos[0].Name + ".vdb"), FileMode.Create)) {
                    jsonFormatter.WriteObject(fs, vdb);
                }
            }
            catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Includes a top-level .vdb file only if it deserializes, has at least one player, and has
        /// a company whose PlayerName equals that player's name; returns an empty list when the
        /// saves folder is absent.
        /// </summary>
        public List<SaveFileInfo> GetSaveFileInfos() {
            List<SaveFileInfo> resultList = new List<SaveFileInfo>();
            if (Directory.Exists("saves")) {
                var fileNames = Directory.EnumerateFiles("saves", "*.vdb", SearchOption.TopDirectoryOnly);
                foreach (var n in fileNames) {
                    string fn = Path.GetFileNameWithoutExtension(n);
                    VirtualDB vdb = GetSavedVirtualDB(fn);
                    if (vdb != null) {
                        PlayerInfo player = vdb.PlayerInfos.Count > 0 ? vdb.PlayerInfos[0] : null;
                        Company owner = vdb.Companys.Find((Company c) => c.PlayerName == player?.Name);
                        if (player != null && owner != null)
                            resultList.Add(new SaveFileInfo(fn, player, owner));
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// True only when saves/&lt;name&gt;.vdb existed and File.Delete succeeded; a missing
        /// folder or file, or a failed delete, returns false.
        /// </summary>
        public bool DeleteSaveFile(string saveFileName) {
            if (Directory.Exists("saves")) {
                string path = Path.Combine("saves", saveFileName + ".vdb");
                if (File.Exists(path)) {
                    try {
                        File.Delete(path);
                        return true;
                    }
                    catch {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Draws count distinct names at random from the JSON string array in companies.json, each
        /// becoming a company with no player and 1,000,000 gold; returns null if count &lt; 1, the
        /// file cannot be read or parsed, or too few names remain.
        /// </summary>
        public Company[] GetInitialCompanyList(int count, string except = "") {
            if (count < 1)
                return null;

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(string[]));

            List<string> names = new List<string>();
            FileStream fs = null;
            StreamReader reader = null;
            MemoryStream memory = null;
            try {
                fs = new FileStream("companies.json", FileMode.Open);
                reader = new StreamReader(fs);
                memory = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                names.AddRange(ser.ReadObject(memory) as string[]);
            }
            catch {
                return null;
            }
            finally {
                if (memory != null)
                    memory.Close();
                if (reader != null)
                    reader.Close();
                if (fs != null)
                    fs.Close();
            }

            if (!string.IsNullOrWhiteSpace(except)) {
                // Removes only the first occurrence. Example: five names minus the excluded one
                // leaves four, so count 4 succeeds and count 5 returns null.
                names.Remove(except);
            }

            if (names.Count < count)
                return null;

            Random rand = new Random();
            List<Company> resultList = new List<Company>();
            for (int i = 1; i <= count; i++) {
                int index = rand.Next(0, names.Count);
                resultList.Add(new Company { Name = names[index], PlayerName = "", Gold = 1000000 });
                // Removing the chosen name makes the draw without replacement, so no name is
                // picked twice unless the file repeats it.
                names.RemoveAt(index);
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Reads the Town array from towns.json, randomly drops towns until count remain, and
        /// assigns map coordinates; returns null for count &lt; 1, a read or parse failure, or
        /// fewer towns than count.
        /// </summary>
        public Town[] GetInitialTownList(int count) {
            if (count < 1)
                return null;

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Town[]));

            List<Town> towns = new List<Town>();

            FileStream fs = null;
            StreamReader reader = null;
            MemoryStream memory = null;
            try {
                fs = new FileStream("towns.json", FileMode.Open);
                reader = new StreamReader(fs);
                memory = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                towns.AddRange(ser.ReadObject(memory) as Town[]);
            }
            catch {
                return null;
            }
            finally {
                if (memory != null)
                    memory.Close();
                if (reader != null)
                    reader.Close();
                if (fs != null)
                    fs.Close();
            }

            if (towns.Count < count)
                return null;

            Random rand = new Random();

            while (towns.Count > count) {
                towns.RemoveAt(rand.Next(0, towns.Count));
            }

            // Random.Next excludes its upper bound, so the first town gets x and y from 10 to 14
            // and the others from 10 to 94.
            towns[0].x = rand.Next(10, 15);
            towns[0].y = rand.Next(10, 15);

            for (int i = 1; i < towns.Count; i++) {
                // Each attempt places the town randomly and accepts it if it is at least j from
                // every earlier town; j shrinks from 80 to 11 over 70 attempts, and if none fits
                // the last position is kept. Example: with one town at (12,12), a try at (90,40)
                // is about 82.9 away and passes at j = 80.
                for (int j = 80; j > 10; j--) {
                    towns[i].x = rand.Next(10, 95);
                    towns[i].y = rand.Next(10, 95);
                    bool fit = true;
                    for (int k = 0; k < i; k++) {
                        if (Math.Sqrt(Math.Pow(towns[k].x - towns[i].x, 2) + Math.Pow(towns[k].y - towns[i].y, 2)) < j) {
                            fit = false;
                            break;
                        }
                    }
                    if (fit) {
                        break;
                    }
                }
            }

            return towns.ToArray();
        }
    }
}
