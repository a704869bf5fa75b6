/*
 * Builds the separate pieces of the NewMain scene that Build places and wires together: popups,
 * resource tokens, toggles, tooltips, the UI_Building prefab, the happiness bar, inventory slots,
 * the tutorial blocker and the world controllers. Each helper creates its objects with SceneKit
 * and returns the component, transform or object that Build hands to UI_Manager or
 * GameLoopManager. Token is the smallest piece, and Collected, InputSlot and InventorySlot each
 * reuse it, passing down the same resource sprite asset. Panel-local positions are measured from
 * the parent's centre, while children of a canvas use screen pixels on a 1920 by 1080 layout.
 */
using RealSnowAndRain;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Pelneno.Example.SceneKit;

namespace Pelneno.Example
{
    public static partial class NewMainScene
    {
        /// <summary>
        /// A popup: a blocker over the screen that closes it, a panel with a title and a close
        /// button, and the UI_Popup shell that fades them.
        /// </summary>
        sealed class Popup
        {
            /// <summary>
            /// The UI_Popup on the full-screen root. Build hands it to each popup-specific
            /// component's popup field and hooks its show and close events.
            /// </summary>
            internal readonly UI_Popup shell;
            /// <summary>
            /// Parent for everything placed inside the popup. Its own local origin is at its
            /// centre.
            /// </summary>
            internal readonly RectTransform panel;
            /// <summary>
            /// Some popups pass an empty title, and the popup component then receives this text to
            /// fill, as with the building name or the month name.
            /// </summary>
            internal readonly TMP_Text title;

            /// <summary>
            /// Width and height size the panel and place its corners. For the 700 by 620 settings
            /// popup, the close button lands at (300, 260), which is 50 in from the top-right
            /// corner. The title is width - 200 = 500 wide, spanning -250 to 250, so it stays clear
            /// of the button's 265 to 335.
            /// </summary>
            internal Popup(string name, Transform canvas, float width, float height, string title)
            {
                // The root is full screen so the blocker below it can cover the whole screen.
                var root = FullScreen(name, canvas);
                // The blocker is created before the panel, so the panel is a later sibling and
                // draws over it. Clicks on the panel land on the panel, and only clicks outside it
                // reach the blocker.
                var blocker = Button("Blocker", root, 960, 540, 1920, 1080, null, "popup_blocker");
                panel = Image("Panel", root, 960, 540, width, height, "popup_panel").rectTransform;
                this.title = Text("Title", panel, 0, height / 2 - 60, width - 200, 60, title);
                // The canvas group starts at alpha 0, so the popup is invisible until the shell
                // fades it in over 0.3 seconds.
                shell = root.Add<UI_Popup>(new
                {
                    canvasGroup = Group(root.gameObject, 0),
                    closeBtn = Button("Close", panel, width / 2 - 50, height / 2 - 50, 70, 70, "X"),
                    blockerBtn = blocker,
                    fadeDuration = 0.3f
                });
            }

            /// <summary>
            /// Puts a popup-specific component such as UI_SettingsPopup through the shell, so
            /// callers never need the root transform. The component's popup field is still set to
            /// shell separately in Build.
            /// </summary>
            internal T Add<T>(object values) where T : Component => shell.Add<T>(values);
        }

        /// <summary>
        /// The image has no sprite of its own, just a size by size square, 60 by default. The type
        /// defaults to None. Build passes raycastTarget false for the token prefab and the drag
        /// token so that they catch no pointer hits.
        /// </summary>
        static UI_ResourceToken Token(string name, Transform parent, float x, float y, UI_ResourceTokensSpritesSO tokens, ResourceType type = ResourceType.None, float size = 60, bool raycastTarget = true)
        {
            // Passing null for the sprite leaves the picture to UI_ResourceToken and the sprite
            // asset it receives.
            var image = Image(name, parent, x, y, size, size, null, raycastTarget);
            return image.Add<UI_ResourceToken>(new { tokensSpritesSO = tokens, image, type });
        }

        /// <summary>
        /// A 90 by 120 cell with the token 15 above the centre and the value text 45 below it. The
        /// inner token keeps type None, and only the cell's component carries the given type.
        /// </summary>
        static UI_PopupCollectedResource Collected(string name, Transform parent, float x, float y, UI_ResourceTokensSpritesSO tokens, ResourceType type)
        {
            var rt = Rect(name, parent, x, y, 90, 120);
            return rt.Add<UI_PopupCollectedResource>(new { resourceToken = Token("Token", rt, 0, 15, tokens), valueTMP = Text("Value", rt, 0, -45, 90, 30), type });
        }

        /// <summary>
        /// The label sits to the left at x -100 and the switch to the right at x 180, on the same
        /// row y. The button starts with the off sprite, and UI_Toggle receives both sprites
        /// together with that same Image.
        /// </summary>
        static UI_Toggle Toggle(string name, Transform panel, float y, string label)
        {
            Text(name + "Label", panel, -100, y, 300, 60, label);
            var button = Button(name, panel, 180, y, 120, 60, null, "toggle_off");
            return button.Add<UI_Toggle>(new { button, image = button.GetComponent<Image>(), offSprite = Sprite("toggle_off"), onSprite = Sprite("toggle_on") });
        }

        /// <summary>
        /// A 414 by 126 box whose text is 380 by 110, leaving margins of 17 at the sides and 8 at
        /// top and bottom. Build uses it both for the pooled tooltip prefab and for the master
        /// tooltip.
        /// </summary>
        static UI_Tooltip Tooltip(string name, Transform parent)
        {
            var rt = Rect(name, parent, 0, 0, 414, 126);
            var content = Text("Content", rt, 0, 0, 380, 110);
            // The text catches no raycasts, and neither does the background image, which is passed
            // false.
            content.raycastTarget = false;
            return rt.Add<UI_Tooltip>(new
            {
                backgroundIMG = Image("Background", rt, 0, 0, 414, 126, "tooltip_background", false),
                contentTMP = content,
                canvasGroup = Group(rt.gameObject, 0),
                fadeDuration = 0.2f
            });
        }

        /// <summary>
        /// The UI_Building prefab: an input handler at the centre, four input slots (laid in a ring
        /// by UI_Building), the output slot, the rewards row and an animator whose collect clips
        /// end with AnimationEventOnCollectionEnd.
        /// </summary>
        static GameObject BuildingPrefab(Transform holder, GameObject tokenPrefab, UI_ResourceTokensSpritesSO tokens, UI_BuildingSlotsIconsSO slotIcons)
        {
            // The root is 300 by 300, so the output at y -180 (70 tall, spanning -215 to -145)
            // hangs partly below the bottom edge at -150. The rewards row sits at +180 and the
            // tooltip point at +260.
            var root = Rect("UI_Building", holder, 0, 0, 300, 300);
            var animator = root.Add<Animator>();
            foreach (var clip in new[] { "collect", "collectOnFake" })
            {
                // Each of the two collect parameters gets a clip 0.5 long that calls
                // AnimationEventOnCollectionEnd at its end.
                animator.clips.Add(new Animator.Clip { parameter = clip, time = 0.5f, function = nameof(UI_Building.AnimationEventOnCollectionEnd) });
            }

            var output = Image("Output", root, 0, -180, 70, 70, null, false);
            var outputOverlay = Image("Overlay", output.transform, 0, 0, 70, 70, null, false);
            var slots = Rect("Slots", root);
            // Slot1 to Slot4 are all created at the Slots origin. With inputSlotsRadius 110, a
            // 60-wide slot's inner edge sits at 80, outside the 120-wide centre's radius of 60.
            for (int i = 1; i <= 4; i++)
            {
                InputSlot("Slot" + i, slots, tokens, slotIcons);
            }
            // The centre image keeps its raycast target because its UI_InputHandler needs pointer
            // hits. The filled icon under it is passed false.
            var centre = Image("Center", root, 0, 0, 120, 120, "building_center");

            root.Add<UI_Building>(new
            {
                outputRT = output.rectTransform,
                outputSlotIMG = output,
                outputSlotOverlayIMG = outputOverlay,
                outputSlotOverlayCanvasGroup = Group(outputOverlay.gameObject, 0),
                inputSlotsParentRT = slots,
                rewardsParentRT = Rect("Rewards", root, 0, 180),
                filledIconGO = Image("Filled", centre.transform, 0, 0, 60, 60, "filled_icon", false).gameObject,
                animator,
                centralInputHandler = centre.Add<UI_InputHandler>(new { disableTouchCamera = true }),
                tooltipPosition = Rect("TooltipPosition", root, 0, 260),
                slotIconsSO = slotIcons,
                resourceTokenPrefab = tokenPrefab,
                inputSlotsRadius = 110f,
                rewardTokensHorizontalSpace = 70f
            });
            return root.gameObject;
        }

        static void InputSlot(string name, Transform parent, UI_ResourceTokensSpritesSO tokens, UI_BuildingSlotsIconsSO slotIcons)
        {
            // The 60 by 60 icon carries the input handler itself. Its token is 50 wide, so 5 of
            // the slot shows on each side.
            var icon = Image(name, parent, 0, 0, 60, 60);
            var overlay = Image("Overlay", icon.transform, 0, 0, 60, 60);
            icon.Add<UI_BuildingInputSlot>(new
            {
                slotIconIMG = icon,
                slotIconOverlayIMG = overlay,
                resourceToken = Token("Token", icon.transform, 0, 0, tokens, ResourceType.None, 50),
                canvasGroup = Group(icon.gameObject, 1),
                slotIconOverlayCanvasGroup = Group(overlay.gameObject, 0),
                inputHandler = icon.Add<UI_InputHandler>(new { disableTouchCamera = true }),
                slotIconsSO = slotIcons
            });
        }

        /// <summary>
        /// The happiness bar with its icon and goal star, and the strike meter below it. Returns
        /// the icon, where collected Happiness flies.
        /// </summary>
        static RectTransform Happiness(Transform hud, TextsSO texts)
        {
            // The background is 640 by 100 at the top centre. The icon at x -270 (spanning -305 to
            // -235) and the star at +270 both fit inside its half-width of 320.
            var background = Image("Happiness", hud, 960, 1000, 640, 100, "happiness_background_white");
            var bar = Rect("Bar", background.transform, 0, 0, 400, 30);
            Image BarImage(string name, string sprite)
            {
                // Each bar starts at zero width at x -200, the left end of the 400-wide bar.
                var image = Image(name, bar, -200, 0, 0, 30, sprite, false);
                // With the pivot on the left edge, a bar image grows rightward from -200 as its
                // width is set. Change is created before Progress, so Progress draws over it.
                image.rectTransform.pivot = new Vector2(0, 0.5f);
                return image;
            }
            var change = BarImage("Change", "progress_bar_change");
            var progress = BarImage("Progress", "progress_bar_red");
            var icon = Button("Icon", background.transform, -270, 0, 70, 70, null, "happiness_sad");
            // The strike meter sits at y 925, below the background's bottom edge at 950.
            var strikes = Button("Strikes", hud, 960, 925, 170, 50, null, "strikes_background");
            Image Strike(int i)
            {
                // The x position is 50 * (i - 2), so the three strikes sit at -50, 0 and 50.
                var image = Image("Strike" + i, strikes.transform, 50 * (i - 2), 0, 40, 40, "strike");
                // Zero scale hides a strike until it is scaled up. Commands.Show also treats a
                // zero scale as hidden.
                image.transform.localScale = Vector3.zero;
                return image;
            }

            var happiness = background.Add<UI_HappinessProgress>(new
            {
                backgroundIMG = background,
                progressBarChangeIMG = change,
                progressBarIMG = progress,
                starIMG = Image("Star", background.transform, 270, 0, 60, 60, "star_white", false),
                happinessIconIMG = icon.GetComponent<Image>(),
                penalty1IMG = Strike(1),
                penalty2IMG = Strike(2),
                penalty3IMG = Strike(3),
                penaltyTooltipOriginRT = Rect("PenaltyTooltipPosition", strikes.transform, 0, -110),
                descTooltipOriginRT = Rect("DescriptionTooltipPosition", icon.transform, 230, -110),
                backgroundSpriteWhite = Sprite("happiness_background_white"),
                backgroundSpriteRed = Sprite("happiness_background_red"),
                starSpriteWhite = Sprite("star_white"),
                starSpriteRed = Sprite("star_red"),
                progressBarSpriteYellow = Sprite("progress_bar_yellow"),
                progressBarSpriteOrange = Sprite("progress_bar_orange"),
                progressBarSpriteRed = Sprite("progress_bar_red"),
                happinessSpriteSad = Sprite("happiness_sad"),
                happinessSpriteSmily = Sprite("happiness_smiling"),
                happinessSpriteHappy = Sprite("happiness_happy"),
                happinessSpriteSadRed = Sprite("happiness_sad_red"),
                happinessSpriteSmilyRed = Sprite("happiness_smiling_red"),
                happinessSpriteHappyRed = Sprite("happiness_happy_red"),
                textsSO = texts
            });
            // The listeners are added here because both buttons exist before the
            // UI_HappinessProgress they call.
            icon.onClick.AddListener(happiness.ShowDescriptionTooltip);
            strikes.onClick.AddListener(happiness.ShowPenaltyTooltip);
            return icon.GetComponent<RectTransform>();
        }

        static void InventorySlot(Transform parent, float x, float y, ResourceType type, UI_ResourceTokensSpritesSO tokens, TextsSO texts)
        {
            // The slot is named after its resource type, for example Energy, which Commands.Find
            // can then match.
            var slot = Image(type.ToString(), parent, x, y, 120, 120, "inventory_background");
            // The red overlay's group starts at alpha 0, so the slot first shows its normal
            // background.
            var overlay = Image("Overlay", slot.transform, 0, 0, 120, 120, "inventory_background_red");
            slot.Add<UI_ResourceInventory>(new
            {
                token = Token("Token", slot.transform, 0, 10, tokens, type),
                valueTMP = Text("Value", slot.transform, 0, -45, 100, 30),
                bgIMG = slot,
                bgOverlayCanvasGroup = Group(overlay.gameObject, 0),
                dragListener = slot.Add<UI_InventoryDragListener>(),
                animator = slot.Add<Animator>(),
                tooltipOriginRT = Rect("TooltipPosition", slot.transform, 0, 150),
                bgNormal = Sprite("inventory_background"),
                bgRed = Sprite("inventory_background_red"),
                textsSO = texts,
                type,
                tooltipOrigin = TooltipOrigin.BottomLeft
            });
        }

        /// <summary>
        /// Nothing in the game calls it; it starts hidden, at alpha 0 and blocking no raycasts.
        /// </summary>
        static void TutorialBlocker(Transform canvas)
        {
            var rt = FullScreen("TutorialBlocker", canvas);
            var group = Group(rt.gameObject, 0);
            // With blocksRaycasts off, the hidden blocker lets every click through to what lies
            // below it.
            group.blocksRaycasts = false;
            rt.Add<UI_TutorialBlocker>(new
            {
                areaOfInterest = Rect("Area", rt).Add<LayoutElement>(),
                topBlocking = Image("Top", rt, 960, 1080, 1920, 0, "tutorial_blocker").Add<LayoutElement>(),
                leftBlocking = Image("Left", rt, 0, 540, 0, 1080, "tutorial_blocker").Add<LayoutElement>(),
                canvasGroup = group
            });
        }

        static DayAndNightController DayAndNight()
        {
            var root = Node("DayAndNight");
            var sunAndStars = Node("SunAndStars", root.transform);
            // The night colour is used at both ends of the ambient gradient.
            var night = new Color(0.1f, 0.1f, 0.3f);
            // Sun intensity is 0 at positions 0 and 1, 0.2 at the quarters and 1 at 0.5, and the
            // gradient is white at 0.5. So startingPosition 0.5 begins at the brightest point of
            // both curves. Heat (1.3) is the only weather intensity above normal (1).
            return root.transform.Add<DayAndNightController>(new
            {
                sunStarTR = sunAndStars.transform,
                sun = Node("Sun", sunAndStars.transform).AddComponent<Light>(),
                moon = Node("Moon", sunAndStars.transform).AddComponent<Light>(),
                startingPosition = 0.5f,
                dayProgression = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)),
                sunIntensity = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 0.2f), new Keyframe(0.5f, 1), new Keyframe(0.75f, 0.2f), new Keyframe(1, 0)),
                ambientColor = new Gradient { colorKeys = new[] { new GradientColorKey(night, 0), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(night, 1) } },
                fullCycleDuration = 2f,
                normalSunIntensity = 1f,
                cloudsSunIntensity = 0.7f,
                rainSunIntensity = 0.5f,
                snowSunIntensity = 0.6f,
                heatSunIntensity = 1.3f
            });
        }

        /// <summary>
        /// Rain, snow, and the ground whose material turns snowy.
        /// </summary>
        static WeatherController Weather()
        {
            var root = Node("Weather");
            var ground = new Material { name = "ground" };
            // Ground sits at the scene root, not under Weather. The material created above is both
            // given to its renderer and passed as groundMaterial.
            Node("Ground").AddComponent<Renderer>().materials = new[] { ground };
            return root.transform.Add<WeatherController>(new
            {
                rainParticleController = Node("Rain", root.transform).AddComponent<RainParticleCollisionProcess>(),
                snowParticleController = Node("Snow", root.transform).AddComponent<SnowParticleCollisionProcess>(),
                groundMaterial = ground
            });
        }

        /// <summary>
        /// Two pipes, each with a pipe material and the water material that flows.
        /// </summary>
        static void WaterPipes()
        {
            var root = Node("WaterPipes");
            foreach (var pipe in new[] { "PipeToCity", "PipeToFarm" })
            {
                // Each pipe gets two materials, pipe at index 0 and water at index 1.
                Node(pipe, root.transform).AddComponent<Renderer>().materials = new[] { new Material { name = "pipe" }, new Material { name = "water" } };
            }
            // WaterPipes is added only after both pipes exist under the root.
            root.AddComponent<WaterPipes>();
        }
    }
}
