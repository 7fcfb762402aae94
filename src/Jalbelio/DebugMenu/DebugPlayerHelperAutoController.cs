/*
 * Registers debug menu entries for the AI helper. On Start, if the SinglePlayerHelperMHModule is
 * found, it publishes six debug functions. Four overwrite the module's enabled and use_magic
 * properties with "true" or "false". Two set or clear
 * BaseHintStrategy.testOverrideChangeRandomUseMagic, and each logs whether the AI ignores its
 * magic chance.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;
using AlraVex;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Solitaire;

namespace Jalbelio.DebugMenu {
    public class DebugPlayerHelperAutoController : LanmeLia {

        private SinglePlayerHelperMHModule module;

        void Start() {
            module = GetMHModule<SinglePlayerHelperMHModule>();

            // Without the module nothing is registered, since every entry writes to it.
            if (module != null) {
                AddDebug();
            }
        }

        private void AddDebug() {
            EventBus.Instance.Publish(new AddDebugFunction { name = "AI Helper/Force enable SplitTest", function = () => {
                module.enabled.OverwriteValue("true"); } });
            EventBus.Instance.Publish(new AddDebugFunction { name = "AI Helper/Force disable SplitTest", function = () => {
                module.enabled.OverwriteValue("false"); } });
            EventBus.Instance.Publish(new AddDebugFunction { name = "AI Helper/Force enable magic", function = () => {
                module.use_magic.OverwriteValue("true"); } });
            EventBus.Instance.Publish(new AddDebugFunction { name = "AI Helper/Force disable magic", function = () => {
                module.use_magic.OverwriteValue("false"); } });

            //Change chance
            EventBus.Instance.Publish(new AddDebugFunction {
                name = "AI Helper/AI magic chance 100%",
                function = () => {
                    // The flag is static, so it applies to all hint strategies at once until the
                    // other entry clears it.
                    BaseHintStrategy.testOverrideChangeRandomUseMagic = true;
                    Debug.Log("Force AI to ignore chance - use magic when conditions are met.");
                }
            });
            EventBus.Instance.Publish(new AddDebugFunction {
                name = "AI Helper/AI magic chance normal",
                function = () => {
                    BaseHintStrategy.testOverrideChangeRandomUseMagic = false;
                    Debug.Log("AI use magic when conditions are met.");
                }
            });
        }
    }
}
