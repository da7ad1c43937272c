// Stand-in for the parts of UnityEngine that the scripts only set and read (Unity is not served here): sound,
// camera, particles, meshes and textures keep their state; nothing is heard or drawn.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public float volume = 1;
        public bool loop;
        public AudioClip clip;

        public bool isPlaying { get; private set; }
        public AudioClip lastOneShot { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
    }

    public class ParticleEmitter : Component
    {
        public Vector3 localVelocity;
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }
}
