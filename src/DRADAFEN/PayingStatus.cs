/*
 * Paying-status tiers from nonPayer to whale. The any member is marked obsolete as an error, so
 * any use of it fails to compile, yet it still holds 0 and makes nonPayer 1.
 */
using UnityEngine;

namespace DRADAFEN
{
    [SerializeField]
    public enum PayingStatus
    {
        [System.Obsolete("Use PayingStatusHelper.any", true)]
        any,
        nonPayer,
        regular,
        dolphin,
        whale
    }
}
