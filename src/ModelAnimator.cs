using UnityEngine;


/// <summary>
/// Empty component. It exists so BelriLin.mono can find it on the AnimationManager object.
/// </summary>
public class ModelAnimator : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
	    
    }

    // Update is called once per frame
    void Update()
    {


    }
}
