/*
 * Empty tracking manager type; all behaviour comes from the BelriLin base class.
 */
using System.Security.Cryptography;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Utils;
using UnityEngine;

namespace Jalbelio.TuneAppTracking
{
    public class TuneMobileAppTracker : BelriLin
    {
    }
}
