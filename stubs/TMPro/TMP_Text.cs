// Stand-in for TextMeshPro (TMPro): a text graphic. textInfo.linkInfo lists its
// <link="ID">…</link> spans, and FindIntersectingLink lays the visible characters in one line
// across the text's rect to find the link under a point. Nothing is rendered.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                var visible = 0;

                foreach (Match match in Regex.Matches(text, @"<link=""?([^"">]*)""?>(.*?)</link>|<[^>]*>|[^<]+|<"))
                {
                    if (match.Groups[1].Success)
                    {
                        var length = VisibleLength(match.Groups[2].Value);
                        links.Add(new TMP_LinkInfo { id = match.Groups[1].Value, firstCharacterIndex = visible, characterCount = length });
                        visible += length;
                    }
                    else
                    {
                        visible += VisibleLength(match.Value);
                    }
                }

                return new TMP_TextInfo { linkInfo = links.ToArray(), characterCount = visible };
            }
        }

        static int VisibleLength(string richText) => Regex.Replace(richText, "<[^>]*>", "").Length;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
        internal int characterCount;
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        internal int firstCharacterIndex;
        internal int characterCount;

        public string GetLinkID() => id;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index of the link under position, or -1. A null camera is an overlay canvas.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var rect = text.rectTransform.worldRect;
            var info = text.textInfo;

            if (info.characterCount == 0 || !rect.Contains(position))
            {
                return -1;
            }

            // Unlike TextMeshPro, which tests the laid-out character geometry and uses the camera,
            // this stub ignores camera and spreads the characters evenly across the rect: 10
            // visible characters in a rect 100 wide put a point 35 past xMin on character 3.
            int character = (int)((position.x - rect.xMin) / rect.width * info.characterCount);

            for (int i = 0; i < info.linkInfo.Length; i++)
            {
                var link = info.linkInfo[i];
                if (character >= link.firstCharacterIndex && character < link.firstCharacterIndex + link.characterCount)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
