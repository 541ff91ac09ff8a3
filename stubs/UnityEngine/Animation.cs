// Stand-in for the Unity engine's animation classes (Animation, AnimationState, AnimationClip, Animator), so the
// game builds and runs headless on .NET. Nothing is animated.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationClip : Object { }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip) { this.clip = clip; }
        public AnimationClip clip { get; private set; }
    }

    // Clips and names are kept in plain lists so that Instantiate copies them.
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        List<string> names = new List<string>();

        public AnimationClip clip { get; set; }

        public AnimationClip GetClip(string name)
        {
            int i = names.IndexOf(name);
            return i >= 0 ? clips[i] : null;
        }
        public int GetClipCount() { return clips.Count; }
        public void AddClip(AnimationClip clip, string newName) { clips.Add(clip); names.Add(newName); }

        // Plays the default clip; false if it is not one of this component's clips.
        public bool Play()
        {
            int i = clip == null ? -1 : clips.IndexOf(clip);
            return i >= 0 && Play(names[i]);
        }
        // False if there is no such state.
        public bool Play(string animation)
        {
            return names.Contains(animation);
        }

        public IEnumerator GetEnumerator()
        {
            return clips.Select(c => new AnimationState(c)).ToList().GetEnumerator();
        }
    }

    // The controller's parameters are kept (no state machine plays them).
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
    }
}
