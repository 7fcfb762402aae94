/*
 * A serializable MHModule subclass that adds no members of its own.
 */
using System;

[Serializable]
public class BackButtonMHModule : MHModule
{

}
