using UnityEngine;
using static Pelneno.Example.SceneKit;

namespace Pelneno.Example
{
    /// <summary>
    /// The scene "Menu": camera, event system, AudioManager, and the menu with its start button,
    /// label and loading bar.
    /// </summary>
    public static class MenuScene
    {
        public static void Build()
        {
            CameraAndEvents();
            Audio();

            var canvas = Canvas("MenuCanvas");
            Image("Background", canvas, 960, 540, 1920, 1080, "menu_background", false);
            Text("Title", canvas, 960, 760, 900, 160, "Pelneno");
            var label = Text("Label", canvas, 960, 420, 700, 60, "Tap Start to play");
            var start = Button("Start", canvas, 960, 560, 360, 120, "Start");
            var track = Image("LoadingTrack", canvas, 960, 300, 800, 20, "loading_track", false);
            // The bar hangs from the track's left edge, so its right offset is its width.
            var loadingBar = Image("LoadingBar", Rect("LoadingStart", track.transform, -400), 400, 0, 800, 20, "loading_bar", false);

            Node("Menu").transform.Add<Menu>(new
            {
                startBtn = start,
                labelGO = label.gameObject,
                loadingBarRT = loadingBar.rectTransform
            });
        }
    }
}
