// Stand-in for the Unity engine (part 5: cameras, sprites, animation and sound): Camera, Renderer,
// SpriteRenderer, Sprite, Animator, AnimationClip, AudioSource, AudioClip, and UnityEngine.Audio's AudioMixer.
// Nothing is drawn or heard: these keep the values that the scripts set and answer from them.
// Written for this project from the callers in src/; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic = true;
        [SerializeField] float m_OrthographicSize = 5f;
        const double FieldOfView = 60.0;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main =>
            Runtime.roots.ToList().SelectMany(r => Runtime.Walk(r, false))
                .Where(o => o.CompareTag("MainCamera"))
                .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c is not null && c.enabled);

        // Screen pixels (origin bottom left) plus z = distance in front of the camera, to world space.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float half = Screen.height / 2f;
            float size = orthographic ? m_OrthographicSize : p.z * (float)Math.Tan(FieldOfView * Math.PI / 360.0);
            var local = new Vector3((p.x - Screen.width / 2f) / half * size, (p.y - half) / half * size, p.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] int m_SortingOrder;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
    }

    // Assets: the host makes blank ones with new (Unity would load them from the project).
    public sealed class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    // Keeps the parameters that are set; there is no state machine.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [SerializeField] float m_Speed = 1f;
        [SerializeField] AnimatorCullingMode m_CullingMode;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public AnimatorCullingMode cullingMode { get => m_CullingMode; set => m_CullingMode = value; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    // Plays in game time: isPlaying holds for the clip's length (always while looping) after Play.
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Mute, m_Loop, m_PlayOnAwake = true;
        bool playing;
        double playStart;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        // Plays when its object becomes active (scene load, SetActive, Instantiate).
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

        public bool isPlaying => isActiveAndEnabled && playing && m_Clip is not null && (m_Loop || Runtime.time - playStart < m_Clip.length);
        public void Play() { if (!isActiveAndEnabled) return; playing = true; playStart = Runtime.time; }
    }
}

namespace UnityEngine.Audio
{
    // Keeps the exposed parameters that are set.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
