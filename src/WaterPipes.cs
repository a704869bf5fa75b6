/*
 * Scrolls a water texture along pipe renderers to animate flow.
 */
using UnityEngine;

namespace Pelneno
{
    public class WaterPipes : MonoBehaviour
    {
        private float flowSpeed;
        private Renderer[] waterRenderers;
        private int materialIndex = 1;

        private void Start()
        {
            flowSpeed = GameLoopManager.Instance.Config.waterPipesFlowSpeed;
            waterRenderers = GetComponentsInChildren<Renderer>();

            // With a single child renderer the water uses material 0 and flows the other way;
            // otherwise it uses material 1.
            if (waterRenderers.Length == 1)
            {
                flowSpeed *= -1;
                materialIndex = 0;
            }
        }

        // Update is called once per frame
        void Update()
        {
            for (int i = 0; i < waterRenderers.Length; i++)
            {
                // The offset comes from total elapsed time rather than adding up steps; e.g. speed
                // 0.5 at 4 s gives 2.
                waterRenderers[i].materials[materialIndex].mainTextureOffset = new Vector2(flowSpeed * Time.time, 0);
            }
        }
    }
}
