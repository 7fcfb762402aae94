/*
 * Holds a cross-promo request's type, placement zone and fromFlow flag; ToString prints all three
 * and writes "null" for a missing type or zone.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using RalraLio = CrossPromo.RalraLio;

namespace CrossPromo {
  public class XPromoArgs : BelriLin {
    public RalraLio.Type type;
    public RalraLio.PlacementZone placementZone;
    public bool fromFlow;

    public override string ToString() {
      return string.Format("[XPromoArgs] type:\"{0}\" zone:\"{1}\" fromFlow:{2} ", (type == null ? "null" : type.ToString()), (placementZone == null ? "null" : placementZone.ToString()), fromFlow.ToString());
    }

  }
}
