/*
 * Calls LanmeLia's Log overloads at Start; output needs enabledLogging and a debug build.
 */
using Jalbelio.Base;
using UnityEngine;

public class TestLanmeLia : LanmeLia
{
    public void Start()
    {
        base.Start();
        
        Log(new[] {"text1", "doi", "trei"});
        Log("text1",this.gameObject);
        Log("text1",3,5);
    }

    void Update()
    {

    }

}
