// Stand-in for the engine's Animator (UnityEngine): no clips play. It keeps its bools and the
// triggers set, and the host names per trigger the method its clip calls as an animation event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] Dictionary<string, string> events = new Dictionary<string, string>();
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>Every trigger set, in order, for the host to read.</summary>
        [NonSerialized] public readonly List<string> triggers = new List<string>();

        /// <summary>The clip of this trigger calls method on the object, as its animation event.</summary>
        public void SetEvent(string trigger, string method) => events[trigger] = method;

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            if (isActiveAndEnabled && events.TryGetValue(name, out string method)) gameObject.SendMessage(method);
        }
    }
}
