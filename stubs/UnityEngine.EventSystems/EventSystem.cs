// Stand-in for Unity's EventSystem (no registry serves UnityEngine.EventSystems): tracks the current event system and its selected GameObject.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // A MonoBehaviour (like Unity's UIBehaviour) so the host sends it OnEnable/OnDisable.
    public class EventSystem : MonoBehaviour
    {
        // Enabled systems, most recently enabled first; current is the first.
        static readonly List<EventSystem> systems = new List<EventSystem>();
        [System.NonSerialized] GameObject selected;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }

        protected virtual void OnEnable()
        {
            systems.Remove(this);
            systems.Insert(0, this);
        }

        protected virtual void OnDisable()
        {
            systems.Remove(this);
        }
    }

    public class BaseEventData
    {
    }
}
