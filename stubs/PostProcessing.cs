/*
 * Stand-in for Unity's post-processing package (UnityEngine.Rendering.PostProcessing), which can't be
 * had here: the volume, the profile and the reflection settings that the mod builds. No rendering.
 */
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public ParameterOverride<bool> enabled = new ParameterOverride<bool>();
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            // Unlike the package, which throws when the profile already holds an effect of the
            // same type, this stub adds a second one without a check.
            settings.Add(effect);
            return effect;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight;
        public float priority;
        public PostProcessProfile profile;
    }

    public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill, Custom }

    public enum ScreenSpaceReflectionResolution { Downsampled, FullSize, Supersampled }

    public class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ParameterOverride<ScreenSpaceReflectionPreset> preset = new ParameterOverride<ScreenSpaceReflectionPreset>();
        public ParameterOverride<int> maximumIterationCount = new ParameterOverride<int>();
        public ParameterOverride<ScreenSpaceReflectionResolution> resolution = new ParameterOverride<ScreenSpaceReflectionResolution>();
        public ParameterOverride<float> thickness = new ParameterOverride<float>();
        public ParameterOverride<float> maximumMarchDistance = new ParameterOverride<float>();
        public ParameterOverride<float> distanceFade = new ParameterOverride<float>();
        public ParameterOverride<float> vignette = new ParameterOverride<float>();
    }
}
