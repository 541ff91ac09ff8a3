// Stand-in for the Unity engine's animation classes (Animation, AnimationState, AnimationClip, Animator), so the
// game builds and runs headless on .NET. Nothing is animated: these only record which clip was played and the
// parameters that were set.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        public AnimationClip clip { get; private set; }
        public string name { get; private set; }
    }

    // Clips and names are kept in plain lists so that Instantiate copies them.
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        List<string> names = new List<string>();
        [System.NonSerialized] internal string playing;

        public AnimationClip clip { get; set; }

        // How clips get onto the component (the scene set-up calls it, as in Unity).
        public void AddClip(AnimationClip clip, string newName)
        {
            int i = names.IndexOf(newName);
            if (i >= 0) { clips[i] = clip; return; }
            clips.Add(clip);
            names.Add(newName);
        }
        public AnimationClip GetClip(string name)
        {
            int i = names.IndexOf(name);
            return i >= 0 ? clips[i] : null;
        }
        public int GetClipCount() { return clips.Count; }

        // Plays the default clip; false if it is not one of this component's clips.
        public bool Play()
        {
            int i = clip == null ? -1 : clips.IndexOf(clip);
            return i >= 0 && Play(names[i]);
        }
        // Records the named state as the one playing; false if there is no such state.
        public bool Play(string animation)
        {
            if (!names.Contains(animation)) return false;
            playing = animation;
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return clips.Select((c, i) => new AnimationState(c, names[i])).ToList().GetEnumerator();
        }
    }

    public class Animator : Behaviour
    {
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
    }
}
