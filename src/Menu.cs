/*
 * Loads the NewMain scene in the background after the start button is clicked. A bar shows the
 * progress, and scene activation is held back until loading reaches 0.9.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pelneno
{
    public class Menu : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] Button startBtn;
        [SerializeField] GameObject labelGO;
        [SerializeField] RectTransform loadingBarRT;

        float loadingBarWidth;

        void Awake()
        {
            startBtn.onClick.AddListener(() => LoadGame());

            // The bar's full width comes from its right offset in the layout, and progress scales
            // it from there.
            loadingBarWidth = loadingBarRT.offsetMax.x;
        }

        async void LoadGame()
        {
            // A second click before the scene switches would start a second load.
            startBtn.interactable = false;
            AudioManager.Instance.PlayResourceAdded();
            labelGO.SetActive(false);
            await UniTask.NextFrame();

            AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("NewMain");

            asyncOperation.allowSceneActivation = false;

            while (!asyncOperation.isDone)
            {
                UpdateLoadingBar(asyncOperation.progress);
                
                // While activation is held back, Unity's reported progress stops at 0.9, so
                // releasing activation there lets isDone become true.
                if (asyncOperation.progress >= 0.9f)
                {
                    asyncOperation.allowSceneActivation = true;
                }

                await UniTask.NextFrame();
            }
        }

        void UpdateLoadingBar(float progress)
        {
            float loadingWidth = loadingBarWidth * progress;
            // Example: a width of 400 at progress 0.5 sets the right offset to 200.
            loadingBarRT.offsetMax = new Vector2(loadingWidth, loadingBarRT.offsetMax.y);
        }
    }
}
