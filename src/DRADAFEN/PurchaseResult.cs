/*
 * Five purchase outcomes, with success at 0 and skippedFlow at 4.
 */
using UnityEngine;

namespace DRADAFEN
{
    public enum PurchaseResult
    {
        success,
        canceled,
        failed,
        notValid,
        skippedFlow
    }
}
