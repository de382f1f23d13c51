// Stand-ins for Unity's UI (UnityEngine.UI), TextMeshPro (TMPro) and scene loading
// (UnityEngine.SceneManagement): plain holders of what the game's scripts set and read.
using System;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color;
    }

    public class RawImage : Component
    {
        public Texture2D texture;
    }

    public class GridLayoutGroup : Component
    {
        public Vector2 cellSize;
        public Vector2 spacing;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Only prints here; Unity's LoadScene loads the scene.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Console.WriteLine("LoadScene " + sceneBuildIndex);
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
        public UnityEngine.Color color;
    }

    public class TMP_InputField : UnityEngine.Component
    {
        public string text = "";
    }
}
