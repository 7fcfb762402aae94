/*
 * Marks an item as insertable into tower containers: the serialized slots array lists the
 * containers it fits, and both serialization callbacks rebuild the inherited labels from it as
 * lowercase, trimmed enum names, so A1 becomes "a1".
 */
using Jalbelio.Base;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower
{
	[DisallowMultipleComponent]
	public class TowerContainerInsertable : Insertable, ISerializationCallbackReceiver {

		[SerializeField]
		private Container[] _slots;
		public Container[] slots { get { return _slots; } set { _slots = value;}}

		public bool duplicateItem = true;

		public void OnBeforeSerialize()
		{
			if (_slots == null) return;
			List<string> labelArray = new List<string>(_slots.Length);
			foreach(Container slot in _slots)
			{
				labelArray.Add(slot.ToString().ToLower().Trim());
			}
			labels = labelArray.ToArray();
		}

		public void OnAfterDeserialize()
		{
			if (_slots == null) return;
			List<string> labelArray = new List<string>(_slots.Length);
			foreach(Container slot in _slots)
			{
				labelArray.Add(slot.ToString().ToLower().Trim());
			}
			labels = labelArray.ToArray();
		}

		/// <summary>
		/// Linear scan; true as soon as any listed container equals the requested one.
		/// </summary>
		public bool FitsInContainer(Container container){
			foreach (Container slot in _slots) {
				if (slot == container) {
					return true;
				}
			}
			return false;
		}
	}
}
