/*
 * Attaches a world-space health bar to each living entity that is neither a player nor a trader,
 * and keeps its fill and text in step with health through Harmony postfixes. CreateHealthbar
 * builds the hierarchy Healthbar, HealthbarBackground, HealthbarValue, HealthText under the
 * transform from GetHeadTransform. OnHealthChange depends on that exact child order: it finds the
 * bar by name and reaches the value with GetChild(0).GetChild(0). Bars are built when an entity is
 * added to the world, and later on demand when an update finds none. Local damage responses,
 * non-local damage responses and network damage packages all lead into OnHealthChange, while bars
 * of sleeping entities start hidden until the wake-up patch shows them.
 */
using HarmonyLib;

using UnityEngine;
using UnityEngine.UI;

using System;

namespace _7DaysToDie_ExtraMod
{
    public static class HealthbarSystem
    {
        /// <summary>
        /// Returns the entity's root transform and a fixed vertical offset of 1.85. Creation and
        /// lookup both go through this method, so bars are parented and searched under the same
        /// transform.
        /// </summary>
        public static Transform GetHeadTransform(EntityAlive __instance, out float offset)
        {
            offset = 1.85f;

            return __instance.transform;
        }

        /// <summary>
        /// These sizes are in canvas units; with the 0.003 canvas scale, 250 x 30 becomes 0.75 x
        /// 0.09 world units. OnHealthChange reads them again on each update.
        /// </summary>
        public static float HBHeight = 30;
        public static float HBWidth = 250;

        public static void CreateHealthbar(EntityAlive __instance)
        {
            try
            {
                if (__instance == null)
                {
                    Dbug.DDebug("Null entity when creating healthbar.");
                    return;
                }

                // Players and traders get no bar; OnHealthChange and the wake-up patch apply the
                // same exclusion.
                if (__instance is EntityPlayer || __instance is EntityTrader)
                {
                    Dbug.DDebug($"Ignoring healthbar on entity {__instance.entityId} type of {__instance.entityType}");
                    return;
                }

                Dbug.DDebug($"Created healthbar for " + __instance.entityId.ToString() + "!");

                if (GUIBase.font == null)
                {
                    Dbug.DDebug("Creating GUI Font...");
                    // Takes the first Font Unity has loaded and caches it in GUIBase.font for all
                    // later bars. If no font is loaded, the index throws and the catch below logs
                    // it.
                    GUIBase.font = Resources.FindObjectsOfTypeAll(typeof(Font))[0] as Font;
                }

                Dbug.DDebug("Creating healthbar...");
                // Healthbar GameObject creation
                var healthbarObject = new GameObject("Healthbar");

                // Canvas creation
                var healthbarCanvas = healthbarObject.AddComponent<Canvas>();
                healthbarCanvas.renderMode = RenderMode.WorldSpace;

                // Canvas scaler
                var pixelScaler = healthbarCanvas.gameObject.AddComponent<CanvasScaler>();
                pixelScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                pixelScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

                Dbug.DDebug("Reparenting healthbar...");
                // Set healthbar parent to the entity
                healthbarObject.transform.SetParent(GetHeadTransform(__instance, out var Offset));

                // Set UI position, rotation and scale to be above the entities head
                healthbarCanvas.transform.localScale = Vector3.one * 0.003f;
                healthbarCanvas.transform.localRotation = Quaternion.identity;
                // Lifts the bar by the offset from GetHeadTransform, 1.85 units above the entity's
                // origin.
                healthbarObject.transform.localPosition = Vector3.up * Offset;

                Dbug.DDebug("Creating GUI Font...");

                #region UI Creation Stuff

                // Background GameObject creation
                var backgroundObject = new GameObject("HealthbarBackground");

                // Background creation
                var hpBackground = backgroundObject.AddComponent<Image>();
                hpBackground.color = new Color(0.25f, 0, 0);
                hpBackground.sprite = Core.uiSprite;
                hpBackground.type = Image.Type.Sliced;

                // Set parent to healthbar
                backgroundObject.transform.SetParent(healthbarObject.transform);

                // Set position, rotation and scale to be 0 and size
                backgroundObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                backgroundObject.GetComponent<RectTransform>().localScale = Vector3.one;
                backgroundObject.GetComponent<RectTransform>().localRotation = Quaternion.identity;
                backgroundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(HBWidth, HBHeight);

                // Value GameObject creation
                var valueObject = new GameObject("HealthbarValue");

                // Value creation
                var hpValue = valueObject.AddComponent<Image>();
                hpValue.color = new Color(0, 0.25f, 0);
                hpValue.fillMethod = Image.FillMethod.Horizontal;
                // The fill shrinks on damage because OnHealthChange resizes this RectTransform; it
                // does not change fillAmount.
                hpValue.fillAmount = 1;
                hpValue.type = Image.Type.Sliced;
                hpValue.sprite = Core.uiSprite;

                // Set parent to background
                valueObject.transform.SetParent(backgroundObject.transform);

                // Set position, rotation and scale to be 0 and size
                valueObject.GetComponent<RectTransform>().localPosition = Vector3.zero;
                valueObject.GetComponent<RectTransform>().localScale = Vector3.one;
                valueObject.GetComponent<RectTransform>().localRotation = Quaternion.identity;
                valueObject.GetComponent<RectTransform>().sizeDelta = new Vector2(HBWidth, HBHeight);

                // Text creation
                var textObject = new GameObject("HealthText");
                var txtRect = textObject.AddComponent<RectTransform>();

                // Set parent to value
                textObject.transform.SetParent(valueObject.transform);

                // Set size, position and rotation
                txtRect.sizeDelta = valueObject.GetComponent<RectTransform>().sizeDelta;
                txtRect.transform.localPosition = new Vector3(-10, 0, 0);
                txtRect.transform.localScale = Vector3.one;
                // Turns the text 180 degrees about Y relative to the value image.
                txtRect.transform.localEulerAngles = new Vector3(0, 180, 0);

                // Create the text component and set it's values
                var text = textObject.AddComponent<Text>();
                // Uses the same "current / max" format with zero decimals that OnHealthChange
                // writes; for example, 73.6 of 150 shows "74 / 150".
                text.text = __instance.Health.ToString("0") + " / " + __instance.Stats.Health.Max.ToString("0");
                text.font = GUIBase.font;
                text.color = Color.white;
                text.alignment = TextAnchor.MiddleLeft;
                #endregion

                Dbug.DDebug("Checking asleep...");
                // Sleeping entities start with the bar hidden; Patch_OnSleeperWakeup turns it back
                // on.
                if (__instance.IsSleeping)
                {
                    Dbug.DDebug("Sleeping entity...");
                    healthbarObject.SetActive(false);
                }

                Dbug.DDebug("Created healthbar!");
            }
            catch (Exception e)
            {
                // Any failure while building the bar is logged and swallowed, so the patched game
                // method still completes.
                Core.logger.Msg("Failed creating healthbar!");
                Core.logger.Error(e);
            }
        }

        // Actually handles healthbar
        [HarmonyPatch(typeof(EntityAlive), "OnAddedToWorld", new Type[] {})]
        private static class Patch_OnAddedToWorld
        {
            private static void Prefix()
            {
            }

            // Runs after EntityAlive.OnAddedToWorld, so each living entity entering the world gets
            // a bar attempt.
            private static void Postfix(EntityAlive __instance)
            {
                Dbug.DDebug("Harmony Patch : OnAddedToWorld");

                HealthbarSystem.CreateHealthbar(__instance);

                Dbug.DDebug("Harmony Patch Ended");
            }
        }

        [HarmonyPatch(typeof(NetPackageDamageEntity), "ProcessPackage", new Type[] { typeof(World), typeof(GameManager) })]
        private static class Patch_OnDamage
        {
            private static void Prefix()
            {
            }

            // __0 and __1 are the World and GameManager passed to ProcessPackage, bound by
            // position.
            private static void Postfix(NetPackageDamageEntity __instance, World __0, GameManager __1)
            {
                Dbug.DDebug("Harmony Patch : ProcessPackage");

                int entityId = Utils.GetEntityID(__instance);
                // An id of -1 is only logged and the lookup still runs. If the lookup yields no
                // EntityAlive, the as cast gives null and OnHealthChange returns early.
                if (entityId == -1)
                {
                    Dbug.DDebug($"Entity id was null for HealthbarSystem.Patch_OnDamage.PostFix!");
                }

                Patch_OnHealthChanged.OnHealthChange(__0.GetEntity(entityId) as EntityAlive);

                Dbug.DDebug("Harmony Patch Ended");
            }
        }

        [HarmonyPatch(typeof(EntityAlive), "ProcessDamageResponseLocal", new Type[] { typeof(DamageResponse) })]
        private static class Patch_OnHealthChangedLocal
        {
            public static void Prefix() {
            }
            public static void Postfix(EntityAlive __instance, DamageResponse __0)
            {
                Dbug.DDebug("Harmony Patch : ProcessDamageResponseLocal");

                // The postfixes for local and non-local damage responses both use the same
                // updater.
                Patch_OnHealthChanged.OnHealthChange(__instance);

                Dbug.DDebug("Harmony Patch Ended");
            }
        }

        [HarmonyPatch(typeof(EntityAlive), "ProcessDamageResponse", new Type[] { typeof(DamageResponse) })]
        private static class Patch_OnHealthChanged
        {
            public static void Prefix() {
            }

            public static void Postfix(EntityAlive __instance, DamageResponse __0)
            {
                Dbug.DDebug("Harmony Patch : ProcessDamageResponseLocal");

                OnHealthChange(__instance);

                Dbug.DDebug("Harmony Patch Ended");
            }

            public static void OnHealthChange(EntityAlive __instance)
            {
                if (__instance == null)
                {
                    return;
                }

                // If player then don't waste our time
                if (__instance is EntityPlayer || __instance is EntityTrader)
                {
                    return;
                }

                // Looks for the bar up to three times and builds one after each miss. For example,
                // if an earlier build failed, the first pass misses and creates the bar, and the
                // second pass finds it and breaks out.
                int i = 0;
                Transform healthbar;
                do
                {
                    healthbar = HealthbarSystem.GetHeadTransform(__instance, out _).Find("Healthbar");

                    if (healthbar != null)
                    {
                        break;
                    }

                    i++;
                    CreateHealthbar(__instance);
                } while (i < 3);

                // Relies on the hierarchy from CreateHealthbar: Healthbar, then background, then
                // value.
                var valueObject = healthbar.GetChild(0).GetChild(0);
                // Disable healthbar if entity is dead
                if (__instance.Health <= 0)
                {
                    // A dead entity's bar is hidden, but its size and text below are still
                    // updated.
                    healthbar.gameObject.SetActive(false);
                }

                // Size the health value object to the health percent
                var healthPercent = __instance.Health / __instance.Stats.Health.Max;
                valueObject.GetComponent<RectTransform>().sizeDelta = new Vector2(HBWidth * healthPercent, HBHeight);
                valueObject.GetComponent<RectTransform>().localPosition = new Vector2((HBWidth * healthPercent - HBWidth) / 2, 0);
                // The text is the value's first child, so it moves with the fill.
                valueObject.GetChild(0).GetComponent<Text>().text = __instance.Health.ToString("0") + " / " + __instance.Stats.Health.Max.ToString("0");
            }
        }

        [HarmonyPatch(typeof(EntityAlive), "ConditionalTriggerSleeperWakeUp", new Type[] {})]
        private static class Patch_OnSleeperWakeup
        {
            public static void Prefix() {
            }

            public static void Postfix(EntityAlive __instance)
            {
                Dbug.DDebug("Harmony Patch : ConditionalTriggerSleeperWakeup");

                if (__instance is EntityPlayer || __instance is EntityTrader)
                {
                    return;
                }
                try
                {
                    // The patched method may leave the entity asleep, so the bar is shown only
                    // when the entity is now awake.
                    if (!__instance.IsSleeping)
                    {
                        var healthbar = HealthbarSystem.GetHeadTransform(__instance, out _).Find("Healthbar");
                        // If no bar exists, Find returns null and the exception from .gameObject
                        // is swallowed by the empty catch.
                        healthbar.gameObject.SetActive(true);
                    }
                }
                catch {

                }

                Dbug.DDebug("Harmony Patch Ended");
            }
        }
    }
}
