// Stand-in for Unity's CanvasGroup (no registry serves UnityEngine): interactable/blocksRaycasts/alpha for a UI subtree (read by Selectable.IsInteractable).
namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public float alpha = 1f;
    }
}
