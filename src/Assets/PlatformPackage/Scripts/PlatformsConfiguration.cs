using System;
using System.IO;
using UnityEngine;

// Save/Load config for platforms
namespace LorreNix.PlatformPackage
{
    public class PlatformsConfiguration
    {
        // La member Singleton is static, which allow it to be shared throught the whole app.
        //  It is defined to be null until the app fetches information from the configuration file.
        [NonSerialized]
        public static PlatformsConfiguration Singleton;

        // Source of the save. Will use the "AppData/LocalLow/Solvira/SolviraData/" directory from user
        public static string path = 
            $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}Low/Solvira/SolviraData/platforms.cfg";

        public float maximalHeaveFactor = 1f;
        // These two TickInformation stands for the baseline of the SimRig.
        //  A baseline indicates the position which should be considered as :
        //      ticks = 0, or 1g at each servovalve.
        public TickInformation leftBaseline;
        public TickInformation rightBaseline;

        // The platformModel is here in case we need to add new configuration parameter
        // The service can operate withou it, but can't store any configuration anymore.
        public PlatformModel platformModel;
        public static void LoadFromFile()
        {
            try
            {
                // Mobility config file will be stored like a json object, which can be deserialized.
                Singleton = JsonUtility.FromJson<PlatformsConfiguration>(File.ReadAllText(path));
            }
            catch
            {
                // A missing, unreadable or malformed file all end in the same reset to defaults.
                // The next Save then overwrites the file with those defaults.
                Singleton = null;
            }

            // Reset the data when nothing could be deserialized.
            if (Singleton == null)
            {
                Singleton = new PlatformsConfiguration();
                Singleton.leftBaseline = new TickInformation();
                Singleton.rightBaseline = new TickInformation();
            }
        }

        //Update current baseline for left and right platform
        public static void Update(TickInformation leftBaseline, TickInformation rightBaseline)
        {
            if (Singleton == null)
            {
                // LoadFromFile always leaves Singleton non-null, so the assignments below cannot
                // hit null.
                LoadFromFile();
            }
            Singleton.leftBaseline = leftBaseline;
            Singleton.rightBaseline = rightBaseline;
            // Each baseline change rewrites the whole file at once, including maximalHeaveFactor
            // and platformModel.
            Save();
        }
        // Write config in the config file.
        public static void Save()
        {
            // Both folders in path must exist before File.WriteAllText, which does not create
            // directories.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira");
            }
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData");
            }

            // If nothing has loaded yet, Save still creates the folders but writes no file.
            if (Singleton != null)
            {
                File.WriteAllText(path, JsonUtility.ToJson(Singleton));
            }
        }
    }
}
