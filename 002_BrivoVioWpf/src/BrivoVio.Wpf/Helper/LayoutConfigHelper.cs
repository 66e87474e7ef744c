/*
 * Stores HUD layout presets as indented JSON files named "<name>.json" in a Layouts folder under
 * app storage. The folder is seeded by copying every file from a predefined Layouts folder.
 * Serialization records short type names so derived layout types survive a round trip, and a
 * nested binder limits deserialization to a fixed list of layout types. Names starting with five
 * underscores are hidden from the preset list; the two "previous" names use that prefix.
 */
using BrivoVio.Library.Extension;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Wpf.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace BrivoVio.Wpf.Helper
{
    public class LayoutConfigHelper
    {
        private readonly FilePathHelper _filePathHelper;

        /// <summary>
        /// This folder is the seed source copied by SetupDefaultLayoutIfNotExists. It is never
        /// written.
        /// </summary>
        private string PreDefinedLayoutConfigPath => Path.Combine(_filePathHelper.PreDefinedPath, "Layouts");

        private string LayoutConfigPath => Path.Combine(_filePathHelper.AppStoragePath, "Layouts");

        /// <summary>
        /// Returns a fresh copy of the array each time, so callers cannot change the stored names.
        /// </summary>
        public IReadOnlyList<string> InitialConfigNames => initialConfigNames.ToList().AsReadOnly();

        /// <summary>
        /// The five-underscore prefix keeps this entry out of GetLayoutPresetNames while it is
        /// still stored as a normal preset file.
        /// </summary>
        public string PreviousLeftConfigName => "_____l_previous";

        public string PreviousRightConfigName => "_____r_previous";

        /// <summary>
        /// Seeding is skipped only when a file for every one of these names is already in storage.
        /// </summary>
        private readonly string[] initialConfigNames = new[]
        {
            "Default(RHD)",
            "Default(LHD)",
        };


        public LayoutConfigHelper(FilePathHelper filePathHelper)
        {
            _filePathHelper = filePathHelper;
        }

        /// <summary>
        /// A missing folder gives an empty list. Otherwise the list holds file names without
        /// extension, minus hidden names, in the order the file system returns them.
        /// </summary>
        public IReadOnlyList<string> GetLayoutPresetNames()
        {
            if (!Directory.Exists(LayoutConfigPath))
            {
                return new List<string>(0);
            }

            return Directory.GetFiles(LayoutConfigPath, "*.json")
                .Select(x => Path.GetFileNameWithoutExtension(x))
                .Where(x => !x.StartsWith("_____", StringComparison.InvariantCulture)).ToList().AsReadOnly();
        }

        public bool LayoutExists(string name)
        {
            // Path.ChangeExtension replaces any existing extension. "Preset.v2" maps to
            // "Preset.json", and "Default(RHD)" maps to "Default(RHD).json".
            return File.Exists(Path.Combine(LayoutConfigPath, Path.ChangeExtension(name, "json")));
        }

        public void SaveLayoutPreset(string name, HudPersistentContainer persistentContainer)
        {
            // A rejected name throws ArgumentException with a localized message before anything
            // touches the disk.
            if (!name.ValidateFileName())
            {
                throw new ArgumentException(
                    BrivoVio.Wpf.Properties.Resources.The_characters___________________________________are_not_legal_in_a_name_,
                    nameof(name));
            }

            if (!Directory.Exists(LayoutConfigPath))
            {
                Directory.CreateDirectory(LayoutConfigPath);
            }

            // With TypeNameHandling.Auto, a $type entry is written only where the runtime type
            // differs from the declared type. The binder makes that entry the bare class name.
            var content = JsonConvert.SerializeObject(
                persistentContainer,
                Formatting.Indented,
                new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new LayoutConfigBinder() }
            );
            // An existing preset with the same name is overwritten without a check.
            File.WriteAllText(Path.Combine(LayoutConfigPath, Path.ChangeExtension(name, "json")), content);
        }

        /// <summary>
        /// Makes an independent copy by serializing and then deserializing with the same settings.
        /// A layout type missing from the binder's list serializes fine but makes the copy throw.
        /// </summary>
        public HudPersistentContainer DeepCopy(HudPersistentContainer persistentContainer)
        {
            var content = JsonConvert.SerializeObject(
                persistentContainer,
                Formatting.Indented,
                new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new LayoutConfigBinder() }
                );
            var ret = JsonConvert.DeserializeObject<HudPersistentContainer>(content, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new LayoutConfigBinder() });
            if (ret == null)
            {
                throw new ArgumentException(null, nameof(persistentContainer));
            }
            return ret;
        }

        public HudPersistentContainer LoadLayoutPreset(string name)
        {
            // A missing file throws FileNotFoundException here, because LayoutExists is not
            // consulted.
            var content = File.ReadAllText(Path.Combine(LayoutConfigPath, Path.ChangeExtension(name, "json")), Encoding.UTF8);
            var persistentContainer = JsonConvert.DeserializeObject<HudPersistentContainer>(content, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new LayoutConfigBinder() });
            // A file whose JSON is the literal null deserializes to null and is reported as
            // FileFormatException.
            if (persistentContainer == null)
            {
                throw new FileFormatException();
            }

            return persistentContainer;
        }

        /// <summary>
        /// Tries the names in order and returns the first that exists and loads. Unreadable or
        /// invalid files are skipped, and null is returned if none works. A call with a single
        /// string binds to the single-name overload, which throws instead of returning null.
        /// </summary>
        public HudPersistentContainer? LoadLayoutPreset(params string[] names)
        {
            foreach (var name in names)
            {
                try
                {
                    if (LayoutExists(name))
                        return LoadLayoutPreset(name);
                }
                catch (Exception)
                {
                    // ignore.
                }
            }

            return null;
        }

        public void SetupDefaultLayoutIfNotExists()
        {
            // The seed is copied again whenever any initial preset is missing, not only when the
            // folder is new.
            if (Directory.Exists(LayoutConfigPath))
            {
                var containsAll = InitialConfigNames.All(LayoutExists);
                if (containsAll)
                {
                    return;
                }
            }
            else
            {
                Directory.CreateDirectory(LayoutConfigPath);
            }

            // Every predefined file is copied with overwrite, so same-named presets already in
            // storage are replaced by the shipped versions. A missing predefined folder throws
            // DirectoryNotFoundException.
            foreach (var file in Directory.EnumerateFiles(PreDefinedLayoutConfigPath))
            {
                File.Copy(file, Path.Combine(LayoutConfigPath, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// Resolves $type entries against a fixed list of permitted types and writes types by their
        /// short name only.
        /// </summary>
        private class LayoutConfigBinder : ISerializationBinder
        {
            public IList<Type> KnownTypes { get; }

            public LayoutConfigBinder()
            {
                KnownTypes = new List<Type>()
                {
                    typeof(HudPersistentContainer),
                    typeof(CommonHudLayout),
                    typeof(AccelerometerHudLayout),
                    typeof(SpeedMeterHudLayout),
                    typeof(ReadOnlyCollection<CommonHudLayout>),
                    typeof(OverlayHudLayout),
                    typeof(TextHudLayout),
                };
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                // Lookup compares only Type.Name and ignores the assembly name. For the generic
                // entry that name is "ReadOnlyCollection`1", so any $type with that name binds to
                // the CommonHudLayout collection. Two listed types with the same Name would make
                // SingleOrDefault throw.
                var t = KnownTypes.SingleOrDefault(t => t.Name == typeName);
                if (t == default)
                {
                    // Any unlisted name throws ArgumentException, which stops the whole
                    // deserialization.
                    throw new ArgumentException("許可されないクラスです", nameof(typeName));
                }

                return t;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                // Writing no assembly name keeps the JSON down to the bare class name, which is
                // all BindToType reads.
                assemblyName = null;
                typeName = serializedType.Name;
            }
        }
    }
}
