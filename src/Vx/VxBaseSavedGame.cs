/*
 * Gives a VX-family save file editable integer values, switches, variables and item counts, and
 * writes edits back. Each value a caller can change has a patchable proxy kept in one shared list;
 * the constructor, GetVariables and GetItems add to it, and Save applies all of them in a single
 * patch of the save stream. Names for switches, variables and items come from the game's data
 * files, found by walking up from the save file's folder. Subclasses choose the data folder and
 * file names and how the save data is read.
 */
using RpgMakerSaveEdit.Editing;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RpgMakerSaveEdit.Vx
{
    public abstract class VxBaseSavedGame : SavedGame
    {
        /// <summary>
        /// Every proxy Save patches; it only grows, and is never cleared here.
        /// </summary>
        private List<IPatchableRbValue> Proxies { get; } = new List<IPatchableRbValue>();

        private GameVariables? Variables { get; set; }

        /// <summary>
        /// Each mapping's proxied value is registered, and the mappings are exposed unchanged as
        /// Values.
        /// </summary>
        protected VxBaseSavedGame(IFile file, Stream stream,
            IReadOnlyList<RbIntegerProxy> mappings) : base(file, stream)
        {
            Proxies.AddRange(mappings.Select(m => m.ProxiedValue));
            Values = mappings.ToList<IGameValue<int>>();
        }

        public override bool CanEditVariables
        {
            get
            {
                // Any exception while locating the game or data folder counts as not editable
                // rather than propagating.
                try
                {
                    IDirectory gameDir = GetGameDirectory();
                    IDirectory dataDir = GetDataDirectory(gameDir);
                    return GetSystemFile(dataDir) != null;
                }
                catch
                {
                    return false;
                }
            }
        }

        protected abstract object[] ReadSaveData();

        public override IReadOnlyList<IGameValue<int>> Values { get; }

        public override void Save()
        {
            // The patch is computed from the current stream before the stream is rewritten.
            byte[] data = RbWriter.Patch(Stream, Proxies.ToArray());
            Stream.Position = 0;
            // Truncating before writing leaves no trailing bytes of the old content when the
            // patched data is shorter.
            Stream.SetLength(0);
            Stream.Write(data, 0, data.Length);
        }

        public override GameVariables GetVariables()
        {
            // A repeated call gives the values of the first, whose proxies are registered already.
            if (Variables.HasValue)
            {
                return Variables.Value;
            }

            // Nothing here catches exceptions, so a missing folder or file surfaces to the caller.
            IDirectory gameDir = GetGameDirectory();
            IDirectory dataDir = GetDataDirectory(gameDir);
            object gameData = ReadGameData(GetSystemFile(dataDir));
            string[] switchNames = VxMapper.GetSwitchNames(gameData);
            string[] variableNames = VxMapper.GetVariableNames(gameData);
            object[] saveData = ReadSaveData();
            var switches = VxMapper.GetSwitches(saveData, switchNames);
            IReadOnlyList<RbIntegerProxy> variables = VxMapper.GetVariables(saveData, variableNames);
            // Registered once, so Save patches each of them once.
            Proxies.Add(switches.Item1);
            Proxies.AddRange(variables.Select(v => v.ProxiedValue));

            Variables = new GameVariables(switches.Item2, variables);
            return Variables.Value;
        }

        public override IReadOnlyList<IGameValue<int>> GetItems()
        {
            try
            {
                IDirectory gameDir = GetGameDirectory();
                IDirectory dataDir = GetDataDirectory(gameDir);
                // A missing items, weapons or armors file gives an empty name list instead of
                // failing.
                string[] itemNames = GetItemNames(GetItemsFile(dataDir));
                string[] weaponNames = GetItemNames(GetWeaponsFile(dataDir));
                string[] armorNames = GetItemNames(GetArmorsFile(dataDir));
                var items = VxMapper.GetItems(ReadSaveData(), itemNames, weaponNames, armorNames);
                Proxies.AddRange(items.Item2);
                return items.Item1;
            }
            catch (System.Exception ex)
            {
                Log.LogException(ex);
            }

            return new IGameValue<int>[0];
        }

        protected string[] GetCustomMappings()
        {
            // The optional mappings file sits beside the save; when absent the result is an empty
            // array.
            IFile mappings = File.Directory.GetFile("SaveMappings.txt");
            return mappings?.ReadAllLines() ?? new string[0];
        }

        protected abstract IDirectory GetDataDirectory(IDirectory gameDirectory);

        protected abstract IFile GetSystemFile(IDirectory directory);

        protected abstract IFile GetArmorsFile(IDirectory directory);

        protected abstract IFile GetWeaponsFile(IDirectory directory);

        protected abstract IFile GetItemsFile(IDirectory directory);

        private static string[] GetItemNames(IFile file)
        {
            if (file != null)
            {
                // Data that is not an object array reaches the mapper as null.
                return VxMapper.GetItemNames(ReadGameData(file) as object[]);
            }

            return new string[0];
        }

        private IDirectory GetGameDirectory()
        {
            IDirectory directory = File.Directory;
            // A save in a folder named "save" in any letter case, such as Game/Save/Save01,
            // resolves to Game; otherwise the save's own folder is used.
            if (string.Equals("save", directory.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                directory = directory.Directory;
            }

            return directory;
        }

        private static object ReadGameData(IFile file)
        {
            // The reader's stream is disposed once the whole file has been parsed.
            using (var dataStream = file.OpenRead())
            {
                var dataReader = new RbReader(dataStream);
                return dataReader.ReadFile();
            }
        }
    }
}
