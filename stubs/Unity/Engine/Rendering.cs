// Stand-in for Unity (rendering, camera, screen, audio, animation): plain holders that draw and play nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 for width and height, whereas Unity reports the size of the
        /// current window or screen.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Only prints the file name to the console and ignores superSize, whereas Unity saves a
        /// screenshot image to that file.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize) { Console.Out.WriteLine("CaptureScreenshot: " + filename); }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= points.Length) Array.Resize(ref points, index + 1);
            points[index] = position;
        }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        /// <summary>
        /// Empty here, whereas Unity brings the layout of every canvas up to date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    // Screen, world and viewport points map one to one: a world point is its screen pixel.
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
        public Vector3 WorldToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Vector3 ViewportToWorldPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(new Vector3(p.x, p.y, 0), Vector3.forward); }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // Plays nothing; a clip counts as playing for its length (placeholder clips have none).
    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get { return playing && clip != null && (loop || Time.time - startedAt < clip.length); } }
        public float time { get { return isPlaying ? Time.time - startedAt : 0f; } set { startedAt = Time.time - value; } }
        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() { playing = false; }
    }

    public class Animator : MonoBehaviour
    {
        /// <summary>
        /// The events of the clip that plays each time the object is enabled: (seconds, method) pairs, sent with SendMessage,
        /// or (seconds, "field=value"): a script field the clip animates, set on the object's scripts that have it.
        /// </summary>
        public List<KeyValuePair<float, string>> clipEvents = new List<KeyValuePair<float, string>>();

        void OnEnable() { foreach (var e in clipEvents) StartCoroutine(Fire(e.Key, e.Value)); }

        IEnumerator Fire(float seconds, string method)
        {
            yield return new WaitForSeconds(seconds);
            string[] set = method.Split('=');
            if (set.Length == 1) { SendMessage(method); yield break; }
            foreach (MonoBehaviour m in GetComponents<MonoBehaviour>())
            {
                System.Reflection.FieldInfo f = m.GetType().GetField(set[0]);
                if (f != null) f.SetValue(m, System.Convert.ChangeType(set[1], f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Play and SetBool do nothing here, whereas Unity changes the animator's state or
        /// parameter.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void SetBool(string name, bool value) { }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
    }
}
