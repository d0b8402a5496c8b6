// Stand-in for Unity (UnityEngine, UnityEngine.EventSystems, UnityEngine.Rendering.PostProcessing):
// the built-in components the game uses (camera, audio, canvas, grid, post-processing, pointer events).
// Nothing is rendered or played; written from the game's calls.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main => Engine.MainCamera();
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;

        double playingUntil = double.NegativeInfinity;

        /// <summary>Prints "Play CLIP on OBJECT"; isPlaying stays true for the clip's length in game time.</summary>
        public void Play()
        {
            if (clip == null) return;
            Console.Out.WriteLine("Play " + clip.name + " on " + gameObject.name);
            Console.Out.Flush();
            playingUntil = Engine.time + clip.length;
        }

        public bool isPlaying => Engine.time < playingUntil;
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float planeDistance = 100f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public class GridLayout : Behaviour
    {
        public Vector3 cellSize = new Vector3(1, 1, 0);

        /// <summary>The cell times cellSize (no gap).</summary>
        public Vector3 CellToLocal(Vector3Int cellPosition) =>
            new Vector3(cellPosition.x * cellSize.x, cellPosition.y * cellSize.y, cellPosition.z * cellSize.z);
    }

    public sealed class Grid : GridLayout { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour { }
}
