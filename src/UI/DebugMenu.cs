/*
 * The debug menu that F2 opens: a button for each of the mod's switches, its label showing the
 * state, the newest trace message, refreshed each frame, and a Close button.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace _7DaysToDie_ExtraMod.UI
{
    public class DebugMenu : GUIBase
    {
        public override string UIName => "DebugMenu";

        private Text traceText;

        public override void Create()
        {
            base.Create();

            CreateSwitch("Mod Enabled", () => Utils.ModEnabled, value => Utils.ModEnabled = value);
            CreateSwitch("Debug", () => Utils.IsDebug, value => Utils.IsDebug = value);
            CreateSwitch("Auto Debug", () => Utils.AutoDebug, value => Utils.AutoDebug = value);
            CreateSpacer(holder, 10);
            traceText = CreateText(holder, "", Color.white, false, 60);
            CreateButton(holder, "Close", Close);
        }

        /// <summary>
        /// A button that flips the flag and shows its new state in its label.
        /// </summary>
        private void CreateSwitch(string name, Func<bool> get, Action<bool> set)
        {
            CreateButton(holder, $"{name} : {get()}", (btn, text) =>
            {
                set(!get());
                text.text = $"{name} : {get()}";
            });
        }

        public override void OnGUI()
        {
            // The coroutine may first run inside base.Create, before the text exists; currentDebug
            // is -1 until the first trace message.
            if (traceText != null && DebuggerMode.currentDebug >= 0)
            {
                traceText.text = DebuggerMode.DebugLogs[DebuggerMode.currentDebug];
            }
        }
    }
}
