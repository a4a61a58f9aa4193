// Stand-in for the Universal Render Pipeline's post-processing volume and its motion blur. There is no
// renderer: the values are kept for the host to read. Written here from the game's calls; it is not URP's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// A post-processing setting, with whether it overrides the defaults.
    /// </summary>
    public class VolumeParameter<T>
    {
        public bool overrideState;

        public virtual T value { get; set; }
    }

    public sealed class ClampedFloatParameter : VolumeParameter<float>
    {
        private readonly float min;
        private readonly float max;
        private float current;

        public ClampedFloatParameter(float value, float min, float max)
        {
            this.min = min;
            this.max = max;
            this.value = value;
        }

        public override float value
        {
            get => current;
            set => current = Mathf.Clamp(value, min, max);
        }
    }

    public abstract class VolumeComponent : Object
    {
        public bool active = true;
    }

    /// <summary>
    /// The effects of a volume.
    /// </summary>
    public sealed class VolumeProfile : Object
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public sealed class Volume : Behaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
