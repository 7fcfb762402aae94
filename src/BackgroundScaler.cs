/*
 * Sets this Image's local scale from the parent CustomCanvasScaler's GetRelativeScaleToHolder, on
 * Start and on each later enable, in edit mode too.
 */
using UnityEngine;
using Jalbelio.UI;

[RequireComponent (typeof(UnityEngine.UI.Image))]
[ExecuteInEditMode]
public class BackgroundScaler : MonoBehaviour
{
    private UnityEngine.UI.Image m_Image;
    private CustomCanvasScaler m_Scaler;

    private void Start()
    {
        m_Image = GetComponent<UnityEngine.UI.Image>();
        m_Scaler = GetComponentInParent<CustomCanvasScaler>();

        Handle();
    }

    private void OnEnable()
    {
        Handle();
    }

    protected virtual void Update()
    {
    }

    protected virtual void Handle()
    {
        // On the first enable, OnEnable runs before Start has cached these, so that call returns
        // early.
        if(m_Image == null || m_Scaler == null){
            return;
        }

        m_Image.transform.localScale = m_Scaler.GetRelativeScaleToHolder();
    }
}
