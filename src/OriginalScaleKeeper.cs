/*
 * Copies the parent CustomCanvasScaler's GetRelativeScaleToHolder into this object's local scale,
 * once on Start; it does not reapply on enable.
 */
using UnityEngine;
using Jalbelio.UI;

[ExecuteInEditMode]
public class OriginalScaleKeeper : MonoBehaviour
{
    private CustomCanvasScaler m_Scaler;

    private void Start()
    {
        m_Scaler = GetComponentInParent<CustomCanvasScaler>();

        Handle();
    }

    protected virtual void Update()
    {
    }

    protected virtual void Handle()
    {
        if(m_Scaler == null){
            return;
        }
        
        gameObject.transform.localScale = m_Scaler.GetRelativeScaleToHolder();
    }
}
