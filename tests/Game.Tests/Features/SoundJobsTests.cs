/*
 * Boots CHA1 twice on the same data directory. The first boot's sound setting is on. A tap on the
 * volume widget's SoundOff turns it off, and the second boot must read it as off. Boot clears all
 * listeners, waits up to 5 seconds for the SoundManager and a VolumeButton, then runs half a
 * second more.
 */
using System;
using System.IO;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Features
{
    /// <summary>The sound setting from the volume button the sound module attaches, across a restart.</summary>
    public class SoundJobsTests
    {
        /// <summary>
        /// A single owner is shared by the listeners of both boots.
        /// </summary>
        private static readonly object owner = new object();

        private static SoundManager Boot(string dataDir)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            EventBus.Instance.ClearAllEventListeners();
            Player.SceneSetup.Boot("cha1");
            SoundManager soundManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SoundManager>>(owner, e => soundManager = e.instance);
            Assert.True(Engine.RunUntil(() => soundManager != null && UnityEngine.Object.FindObjectOfType<VolumeButton>() != null, 5f));
            Engine.Run(0.5f);
            return soundManager;
        }

        [Fact]
        public void TheSoundToggleStaysAfterARestart()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "sound-tests-" + Guid.NewGuid().ToString("N"));
            Assert.True(Boot(dataDir).GetSoundEffectsSetting());

            // The player's press on the volume widget.
            Player.UiInspector.Tap(UnityEngine.Object.FindObjectOfType<VolumeButton>().transform.Find("Toggle/SoundOff").gameObject);
            // Two seconds of running let the change take effect before the restart reads it.
            Engine.Run(2f);

            Assert.False(Boot(dataDir).GetSoundEffectsSetting());
        }
    }
}
