/*
 * Provides logging helpers that write through the mod's MelonLoader logger, plus a debug trace.
 * DebuggerMode stores trace messages in a fixed array and in a growing text buffer that Core
 * prints and clears every quarter second. Harmony postfixes on NetPackage.write and
 * EntityAlive.OnAddedToWorld feed the trace with each written package and each entity added to the
 * world.
 */
using HarmonyLib;

using System;

using UnityEngine;

namespace _7DaysToDie_ExtraMod
{
    public static class Dbug
    {
        /// <summary>
        /// Prints only when Utils.IsDebug is true, in dark gray so it stands apart from normal
        /// messages.
        /// </summary>
        public static void DDebug(string str)
        {
            if (Utils.IsDebug)
            {
                Core.logger.Msg(ConsoleColor.DarkGray, str);
            }
        }

        public static void Debug(string str)
        {
            Core.logger.Msg(ConsoleColor.Gray, str);
        }

        public static void Log(string str)
        {
            Core.logger.Msg(str);

        }

        public static void Warning(string str)
        {
            Core.logger.Warning(str);
        }

        public static void Error(string str)
        {
            Core.logger.Error(str);
        }
    }

    public static class DebuggerMode
    {       // max Debug Message Store
        /// <summary>
        /// Sets the size of DebugLogs only when the array is created. Changing maxDebug later does
        /// not resize the array.
        /// </summary>
        public static int maxDebug = 4096;

        public static string[] DebugLogs = new string[maxDebug];
        /// <summary>
        /// Starts at -1 so the first message goes to index 0.
        /// </summary>
        public static int currentDebug = -1;

        public static string DebugAutoLog = "";

        public static void DebugItem(string msg)
        {
            currentDebug++;
            // Once the array is full, the index stays on the last slot. Every later message
            // overwrites index 4095, and entries 0–4094 keep the first messages.
            if (currentDebug >= maxDebug)
            {
                currentDebug = maxDebug - 1;
            }
            DebugLogs[currentDebug] = msg;

            // A newline is added only between messages, so the buffer never starts with a blank
            // line after Core clears it.
            if (string.IsNullOrEmpty(DebugAutoLog))
            {
                DebugAutoLog += msg;
            }
            else
            {
                DebugAutoLog += "\n" + msg;
            }
        }

        [HarmonyPatch(typeof(NetPackage), "write", new Type[] { typeof(PooledBinaryWriter) })]
        public static class NetPackDebugW
        {
            private static void Prefix()
            {
            }

            // Runs after write returns, so the package has already been written when it is logged.
            private static void Postfix(NetPackage __instance)
            {
                DebuggerMode.DebugPackage("Writing", __instance);
            }
        }


        /// <summary>
        /// Records a written package as its direction label, its GetLength() value and its full
        /// type name, but only in debug mode.
        /// </summary>
        public static void DebugPackage(string type, NetPackage package)
        {
            if (!Utils.IsDebug) return;
            Type packageType = package.GetType();

            // High-frequency types such as position updates, chunks, time, weather and audio are
            // dropped unless Z is held. Holding Z logs everything.
            if (!Input.GetKey(KeyCode.Z))
            {
                // IGNORE THESE
                if (packageType == typeof(NetPackageAddRemoveBuff) ||
                    packageType == typeof(NetPackageEntityStatsBuff) ||
                    packageType == typeof(NetPackageEntityLookAt) ||
                    packageType == typeof(NetPackageWeather) ||
                    packageType == typeof(NetPackageWorldTime) ||
                    packageType == typeof(NetPackageEntityPosAndRot) ||
                    packageType == typeof(NetPackageEntityRelPosAndRot) ||
                    packageType == typeof(NetPackageConfigFile) ||
                    packageType == typeof(NetPackageChunk) ||
                    packageType == typeof(Audio.NetPackageAudio)
                    )
                {
                    return;
                }
            }

            DebugItem($"{type} " +
                $"{package.GetLength()} " +
                $"{packageType}");
        }

        [HarmonyPatch(typeof(EntityAlive), "OnAddedToWorld", new Type[] { })]
        public static class EntityAlive_OnAddedToWorld
        {
            private static void Prefix()
            {

            }

            private static void Postfix(EntityAlive __instance)
            {
                // Records the name, type and id of each living entity as it joins the world.
                DebuggerMode.DebugItem($"OnAddedToWorld : Entity {__instance.EntityName}[{__instance.entityType}] {__instance.entityId}");
            }
        }

    }
}
