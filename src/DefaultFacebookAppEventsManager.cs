/*
 * Subclasses FacebookAppEventsManager without adding members, so the base behavior applies.
 */
using Facebook.Unity;
using Jalbelio.Base;
using UnityEngine;

public class DefaultFacebookAppEventsManager : FacebookAppEventsManager
{
}
