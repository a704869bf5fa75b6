using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
 
/// <summary>
/// On click, opens the link ID of a TMP link tag as a URL.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class OpenHyperlink : MonoBehaviour, IPointerClickHandler
{
    TMP_Text m_textMeshPro;
     
    void Start()
    {
        m_textMeshPro = GetComponent<TMP_Text>();
    }
     
    public void OnPointerClick(PointerEventData eventData)
    {
        // The null camera fits a Screen Space Overlay canvas. A result of -1 means no link is
        // under the pointer.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_textMeshPro, Input.mousePosition, null);
     
        if (linkIndex != -1)
        {
            // was a link clicked?
            TMP_LinkInfo linkInfo = m_textMeshPro.textInfo.linkInfo[linkIndex];
             
            // open the link id as a url, which is the metadata we added in the text field
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
