/*
 * Replaces the updater plugin with a fresh copy. It unregisters loaded melons, downloads a zip
 * archive asynchronously, and when the download ends it extracts the archive to a temporary folder
 * under ./Mods, moves _7DaysToDie_Updater.dll into ./Plugins and cleans up. All file work happens
 * in the DownloadFileCompleted handler, so MiniUpdaterCall returns before any file changes. The
 * new plugin only takes effect after a restart, which the handler asks the user for.
 */
using MelonLoader;
using System;
using System.IO;
using System.Linq;
using System.Net;


namespace _7DaysToDie_ExtraMod
{
    internal static class MiniUpdater
    {
        public static string updaterPath = "https://updates.example/modrepo/archive/refs/heads/main.zip";



        public static void UnloadMod()
        {
            try
            {
                // Unregisters the melon named "7DaysToDie-Updater" if one is registered, then
                // every melon in the first loaded assembly. Any exception, including one from an
                // empty assembly list, is ignored.
                var melon = MelonMod.RegisteredMelons.FirstOrDefault(x => x.Info.Name == "7DaysToDie-Updater");
                if (melon != null)
                {
                    melon.Unregister();
                }

                var asm = MelonAssembly.LoadedAssemblies[0];
                asm.UnregisterMelons();
            }
            catch
            {

            }

        }

        public static void MiniUpdaterCall()
        {
            Core.logger.Msg("Searching for existing mod...");
            
            UnloadMod();

            Core.logger.Msg("Downloading new mod...");

            using (var client = new WebClient())
            {
                // Runs when the download ends; on error it logs and leaves the files untouched.
                client.DownloadFileCompleted += (sender, x) =>
                {
                    if (x.Error != null)
                    {
                        Core.logger.Error(x.Error);
                        return;
                    }

                    Core.logger.Msg("Downloaded file, unzipping...");
                    // The temporary folder is cleared first because extracting over existing files
                    // fails.
                    if (Directory.Exists("./Mods/_7DaysToDie_ExtraModTMP"))
                    {
                        Directory.Delete("./Mods/_7DaysToDie_ExtraModTMP", true);
                    }
                    System.IO.Compression.ZipFile.ExtractToDirectory("./Mods/_7DaysToDie_ExtraMod.zip", "./Mods/_7DaysToDie_ExtraModTMP");
                    Core.logger.Msg("Deleting zip...");
                    File.Delete("./Mods/_7DaysToDie_ExtraMod.zip");
                    Core.logger.Msg("Moving file");
                    try
                    {   
                        // The old plugin is deleted only when the archive's modrepo-main folder
                        // holds a replacement. A failed delete or move is logged and cleanup still
                        // continues.
                        if (File.Exists("./Mods/_7DaysToDie_ExtraModTMP/modrepo-main/_7DaysToDie_Updater.dll"))
                        {
                            File.Delete("./Plugins/_7DaysToDie_Updater.dll");
                        }

                        File.Move("./Mods/_7DaysToDie_ExtraModTMP/modrepo-main/_7DaysToDie_Updater.dll", "./Plugins/_7DaysToDie_Updater.dll");
                    }
                    catch (Exception e)
                    {
                        Core.logger.Error(e);
                    }
                    
                    Directory.Delete("./Mods/_7DaysToDie_ExtraModTMP", true);

                    Core.logger.Msg("\n\n\n\n\n\n\n\n\n\n\n");
                    Core.logger.Msg("Please restart game!");
                };

                client.DownloadProgressChanged += (sender, x) =>
                {
                    // Progress is logged only above 0 percent.
                    if (x.ProgressPercentage > 0)
                    {
                        Core.logger.Msg($"Downloading {x.ProgressPercentage}...");
                    }
                };

                client.DownloadFileAsync(new Uri(updaterPath), "./Mods/_7DaysToDie_ExtraMod.zip");
            }

            
            
        }
    }
}
