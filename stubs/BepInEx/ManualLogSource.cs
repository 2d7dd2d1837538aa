// Stands in for BepInEx.Logging.ManualLogSource: a plug-in's named log, written to the console and appended to
// BepInEx/LogOutput.log under the game root, as the loader's log listeners do.
using System;
using System.IO;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            string line = "[Info   :" + SourceName + "] " + data;
            Console.WriteLine(line);
            if (string.IsNullOrEmpty(Paths.GameRootPath)) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Paths.LogOutputPath));
                File.AppendAllText(Paths.LogOutputPath, line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
