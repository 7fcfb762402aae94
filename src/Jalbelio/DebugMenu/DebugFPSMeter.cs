using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.DebugMenu {
    
    [RequireComponent(typeof(Text))]
    public class DebugFPSMeter : LanmeLia
    {
        public float updateInterval = 0.5f;
        
        public static bool showOnScreen = true;
        
        private float accum = 0;
        private int frames = 0;
        private float timeleft;
        private Text uiText;
        
        protected override void Start() {
            #if !UNITY_EDITO
            if(!Debug.isDebugBuild) {
                enabled = false;
                return;
            }
            #endif

			EventBus.Instance.Publish(new Events.DebugChannel.AddDebugFunction(){
				name = "Various/Toggle FPS", 
				function = delegate () {
					DebugFPSMeter.showOnScreen = !DebugFPSMeter.showOnScreen;
				}
			});

            uiText = GetComponent<Text>();
            if(!uiText)  {
                Logger.Error("UtilityFramesPerSecond needs a GUIText component!");
                enabled = false;
                return;
            }
            timeleft = updateInterval;
       
        }
        
        void Update() {
            timeleft -= Time.deltaTime;
            accum += Time.timeScale/Time.deltaTime;
            ++frames;
            
            if( timeleft <= 0.0 ) {
                float fps = accum/frames;
                string format = System.String.Format("{0:F2} FPS",fps);
                uiText.text = format; 
                
                if(fps < 10) {
                    uiText.color = Color.red; 
                }
                else  if(fps < 30) {
                    uiText.color = Color.yellow; 
                }
                else {
                    uiText.color = Color.white; 
                }
                timeleft = updateInterval;
                accum = 0.0f;
                frames = 0;
            }
            
            uiText.enabled = showOnScreen;
        }
    }
}
