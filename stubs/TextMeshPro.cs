// Stand-in for TextMeshPro (TMPro): a text, an input field, and the string extension the game calls.
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public static class TMP_StringExtensions
    {
        // Each character's code: "3" gives { 51 }.
        public static int[] ToIntArray(this string text) => text.Select(c => (int)c).ToArray();
    }
}
