using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace _7DaysToDie_ExtraMod
{
    public static class PostProcessingManager
    {
        public static void CreatePostProcessing()
        {
            GameObject go = new GameObject("ExtraMod Global PostProcessing");
            
            Object.DontDestroyOnLoad(go);

            var pp = go.AddComponent<PostProcessVolume>();
            pp.isGlobal = true;
            pp.weight = 1f;
            pp.priority = 500f;

            var vol = pp.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            vol.AddSettings(SSR());
        }

        public static PostProcessEffectSettings SSR()
        {
            var tmp = ScriptableObject.CreateInstance<ScreenSpaceReflections>();

            tmp.preset.value = ScreenSpaceReflectionPreset.Ultra;
            tmp.maximumIterationCount.value = 4096;
            tmp.resolution.value = ScreenSpaceReflectionResolution.FullSize;
            tmp.thickness.value = 1;
            tmp.maximumMarchDistance.value = 100;
            tmp.distanceFade.value = 0.5f;
            tmp.vignette.value = 0.15f;
            tmp.enabled.value = true;
            tmp.active = true;
            return tmp;
        }
    }
}
