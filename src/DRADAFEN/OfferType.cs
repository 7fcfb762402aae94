/*
 * Four offer kinds: any at 0, then none, sale and megasale at 3.
 */
using UnityEngine;

namespace DRADAFEN
{
    [SerializeField]
    public enum OfferType
    {
        any,
        none,
        sale,
        megasale
    }
}
