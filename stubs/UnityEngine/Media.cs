// Stand-in for the Unity engine's animation, sound and look (Animation, AnimationState,
// AnimationClip, Animator, AnimatorStateInfo, AudioSource, AudioClip, Renderer, Material, Sprite).
// Nothing is drawn or heard: a clip or sound plays for its length over its speed, art is a named
// placeholder.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        internal readonly AnimationClip clip;
        internal bool enabled;
        internal float time;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public string name { get; }

        public float speed { get; set; } = 1f;
    }

    /// <summary>
    /// Plays one clip at a time, once; it stops when its length has passed at its speed.
    /// </summary>
    public class Animation : Component
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return states.Find(state => state.name == name); }
        }

        public bool isPlaying
        {
            get { return states.Exists(state => state.enabled); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState(clip, newName));
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        /// <summary>
        /// Stops the other clips; a clip already playing goes on from where it is.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState played = this[animation];
            if (played == null)
            {
                return false;
            }
            foreach (AnimationState state in states)
            {
                if (state != played)
                {
                    Rewind(state);
                }
            }
            played.enabled = true;
            return true;
        }

        public void Stop()
        {
            states.ForEach(Rewind);
        }

        internal void Advance(float deltaTime)
        {
            foreach (AnimationState state in states)
            {
                if (state.enabled && (state.time += deltaTime * state.speed) >= state.clip.length)
                {
                    Rewind(state);
                }
            }
        }

        static void Rewind(AnimationState state)
        {
            state.enabled = false;
            state.time = 0;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public bool IsName(string name)
        {
            return state == name;
        }
    }

    /// <summary>
    /// No controller runs: the placeholder controller's states are named in states, and the
    /// value last given to an integer parameter picks the state it is in.
    /// </summary>
    public class Animator : Component
    {
        readonly Dictionary<string, int> parameters = new Dictionary<string, int>();
        int current;

        public string[] states = new string[0];

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
            current = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return parameters.TryGetValue(name, out value) ? value : 0;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(current < states.Length ? states[current] : null);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>
    /// Plays its clip once, for the clip's length.
    /// </summary>
    public class AudioSource : Component
    {
        float time;

        public AudioClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        internal void Advance(float deltaTime)
        {
            if (isPlaying && (time += deltaTime) >= clip.length)
            {
                isPlaying = false;
            }
        }
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class Sprite : Object
    {
    }
}
