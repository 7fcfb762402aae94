/*
 * Extends CanvasScaler's scale-with-screen-size mode. On screens taller than a height derived from
 * the width and defaultAspectRatio, the canvas keeps the full-screen scale factor. A child named
 * CanvasScaledHolder is then sized to defaultScreenSize and scaled down to the smaller layout
 * factor. Otherwise, LateUpdate resets the holder to unit scale. GetRelativeScaleToHolder lets
 * other components undo the holder's shrink.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Canvas))]
    public class CustomCanvasScaler : CanvasScaler
    {
        /// <summary>
        /// Layout factor; it differs from scaleFactor only in the taller-screen branch.
        /// </summary>
        protected float usedScaleFactor = 1.0f;
        protected Vector2 defaultScreenSize = new Vector2(1080,1920);
        protected Vector2 defaultAspectRatio = new Vector2(9,16); //just generaly for the game
        protected bool forceLateUpdate = false;
        protected GameObject scaledHolder;
        protected bool scaleAdjusted = false;
        //aux
        private Canvas canvas;
        /// <summary>
        /// Logarithm base used to blend the width and height ratios; the result does not depend on
        /// the base, provided it is above 1.
        /// </summary>
        protected float newLogBase = 2;

        //#### Handling Scale Mode
        protected override void HandleScaleWithScreenSize()
        {
            Vector2 currentRes = new Vector2(Screen.width, Screen.height);

            // Canvases that target a secondary display use that display's rendering size instead
            // of Screen's.
            int targetDisplay = canvas.targetDisplay;
            if (targetDisplay > 0 && targetDisplay < Display.displays.Length)
            {
                Display display = Display.displays[targetDisplay];
                currentRes = new Vector2(display.renderingWidth, display.renderingHeight);
            }           

            switch (m_ScreenMatchMode)
            {
            case ScreenMatchMode.MatchWidthOrHeight:
                {
                    float currentHeightRatio = AspectRatio.GetHeightFromWithAndRatio(currentRes.x, defaultAspectRatio);
                    if (currentHeightRatio == currentRes.y)
                    {
                        scaleFactor = usedScaleFactor = GetScaleFactorFromResolution(currentRes);
                    }
                    else if (currentHeightRatio < currentRes.y)
                    {
                        // Taller screen: layout uses the factor for the derived height, while the
                        // canvas keeps the full factor. For example, with reference 1080x1920,
                        // match 1, a derived height of 1920 and a screen of 1080x2340,
                        // usedScaleFactor is 1 and scaleFactor is about 1.22.
                        scaleAdjusted = true;
                        usedScaleFactor = GetScaleFactorFromResolution(new Vector2(currentRes.x, currentHeightRatio));
                        scaleFactor = GetScaleFactorFromResolution(currentRes);
                    }
                    else if (currentHeightRatio > currentRes.y)
                    {
                        scaleFactor = usedScaleFactor = GetScaleFactorFromResolution(currentRes);
                    }
                    break;
                }
            case ScreenMatchMode.Expand:
                // Expand and Shrink set only scaleFactor, so usedScaleFactor keeps its previous
                // value.
                scaleFactor = Mathf.Min(currentRes.x / m_ReferenceResolution.x, currentRes.y / m_ReferenceResolution.y);
                break;
            case ScreenMatchMode.Shrink:
                scaleFactor = Mathf.Max(currentRes.x / m_ReferenceResolution.x, currentRes.y / m_ReferenceResolution.y);
                break;
            }

            if (scaleAdjusted)
            {
                // In the example above this is 1 / 1.22 ≈ 0.82, the holder's uniform scale.
                float difScaleFactor = (float)usedScaleFactor / (float)scaleFactor;
                SetUIHolder(difScaleFactor, defaultScreenSize);
            }else{
                // Deferred: LateUpdate resets the holder to unit scale at the canvas's size.
                forceLateUpdate = true;
            }


            base.SetScaleFactor(scaleFactor);
            base.SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        /// <summary>
        /// Geometric blend of the two ratios. For example, with reference 1080x1920, resolution
        /// 1080x3840 and match 0.5, the logs are 0 and 1, the lerp is 0.5, and the result is 2^0.5
        /// ≈ 1.41.
        /// </summary>
        protected float GetScaleFactorFromResolution(Vector2 resolution)
        {
            float logWith = Mathf.Log(resolution.x / m_ReferenceResolution.x, newLogBase);
            float logheight = Mathf.Log(resolution.y / m_ReferenceResolution.y, newLogBase);
            float logWeightedAverage = Mathf.Lerp(logWith, logheight, m_MatchWidthOrHeight);
            float result = Mathf.Pow(newLogBase, logWeightedAverage);

            return result;
        }

        protected void SetUIHolder(float m_difScaleFactor, Vector2 m_screen)
        {
            if (scaledHolder == null)
            {
                GetScaledHolder();
            }
                
            if(scaledHolder != null)
            {
                scaledHolder.GetComponent<RectTransform>().sizeDelta = m_screen;
                scaledHolder.transform.localScale = m_difScaleFactor * new Vector3(1, 1, 1);
            }
        }

        public GameObject GetScaledHolder(){
            if(scaledHolder == null){
                // An existing direct child with this name is reused instead of creating a
                // duplicate.
                Transform m_sh = transform.Find("CanvasScaledHolder");
                if(m_sh == null){
                    scaledHolder = new GameObject("CanvasScaledHolder", typeof(RectTransform));
                    scaledHolder.transform.parent = this.transform;
                    scaledHolder.transform.localPosition = Vector3.zero;
                }else{
                    scaledHolder = m_sh.gameObject;
                }   
            }
            return scaledHolder;
        }

        public float GetUsedScaleFactor()
        {
            return usedScaleFactor;
        }

        public float GetRealScaleFactor()
        {
            return scaleFactor;
        }

        public bool HasScaleBeenAdjusted()
        {
            return scaleAdjusted;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            // Restores CanvasScaler's default values, so a disabled scaler leaves the canvas
            // unscaled.
            base.SetScaleFactor(1f);
            base.SetReferencePixelsPerUnit(100f);

            base.OnDisable();
        }

        protected override void Handle()
        {
            // Only the root canvas runs scaling; nested canvases take their scale from it.
            if (canvas == null || !canvas.isRootCanvas)
            {
                return;
            }

            base.Handle();
        }

        public Vector3 GetRelativeScaleToHolder(){
            var realS = GetRealScaleFactor();
            var usedS = GetUsedScaleFactor();
            // Above one only when the layout factor is below the real one. For example, 1.22 / 1
            // gives 1.22, the inverse of the holder's 0.82.
            if(usedS < realS){
                float relativeScale = realS/usedS;
                return relativeScale * Vector3.one;
            }
            return Vector3.one;
        }

		protected virtual void LateUpdate()
		{
			if (forceLateUpdate)
			{
                forceLateUpdate = false;
                SetUIHolder(1.0f, gameObject.GetComponent<RectTransform>().sizeDelta);
			}
		}


    }
}
