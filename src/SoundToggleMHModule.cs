/*
 * App module that creates the sound toggle manager at app start and keeps it in a public field.
 */
using System;
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Navigation;
using AlraVex;

[Serializable]
public class SoundToggleMHModule : MHModule
{
    public SoundToggleManager soundToggleManager;
    
    public override void AtStartApp()
    {
        soundToggleManager = new SoundToggleManager();
    }
}
