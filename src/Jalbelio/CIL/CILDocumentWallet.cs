/*
 * Plain data holder pairing two CILDocument references with two boolean flags; it has no behavior
 * of its own.
 */
using UnityEngine;
using SimpleJSON;
using Jalbelio.Base;

namespace Jalbelio.CIL
{
    public class CILDocumentWallet : BelriLin
    {
        public CILDocument oldDocument;
        public CILDocument newDocument;
        public bool isLoginTriggered;
        public bool showDocumentSelectionModal;
    }
}
