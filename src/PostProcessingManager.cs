/*
 * Adds a persistent global post-processing volume whose profile is built at runtime with a
 * screen-space reflections override. CreatePostProcessing builds the volume, and SSR supplies the
 * configured effect settings.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace _7DaysToDie_ExtraMod
{
    public static class PostProcessingManager
    {
        public static void CreatePostProcessing()
        {
            GameObject go = new GameObject("ExtraMod Global PostProcessing");
            
            // The object is kept across scene loads, so the volume created here stays in place.
            Object.DontDestroyOnLoad(go);

            var volume = go.AddComponent<PostProcessVolume>();
            volume.isGlobal = true;
            volume.weight = 1f;
            // The volume is global with full weight, and priority 500 places it ahead of volumes
            // with lower priority when settings blend.
            volume.priority = 500f;

            var profile = volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.AddSettings(SSR());
        }

        public static PostProcessEffectSettings SSR()
        {
            var reflections = ScriptableObject.CreateInstance<ScreenSpaceReflections>();

            reflections.preset.value = ScreenSpaceReflectionPreset.Ultra;
            reflections.maximumIterationCount.value = 4096;
            reflections.resolution.value = ScreenSpaceReflectionResolution.FullSize;
            reflections.thickness.value = 1;
            reflections.maximumMarchDistance.value = 100;
            reflections.distanceFade.value = 0.5f;
            reflections.vignette.value = 0.15f;
            // enabled turns the effect on in this override, and active keeps these settings in use
            // within the profile.
            reflections.enabled.value = true;
            reflections.active = true;
            return reflections;
        }
    }
}
