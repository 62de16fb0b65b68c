// Stand-in for the Unity engine: the components that the scripts set. Nothing is drawn and nothing is played.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; }
        public float range { get; set; }
        public float spotAngle { get; set; }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        // A stable hash (FNV-1a), so that a saved state still names the same animation.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        // Nothing is animated.
        public void Play(int stateNameHash)
        {
        }
    }

    public class ParticleSystem : Component
    {
        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public void Clear()
        {
        }

        public void Play()
        {
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;

        public void Play()
        {
        }
    }
}
