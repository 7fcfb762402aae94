/*
 * A tower slot holding one container type; both serialization callbacks set the inherited labels
 * to that container's lowercase, trimmed name, and ExecuteInEditMode lets OnEnable run in the
 * editor too.
 */
using UnityEngine;
using Jalbelio.Base;

namespace Jalbelio.Tower
{
	[DisallowMultipleComponent, ExecuteInEditMode]
	public class TowerContainerSlot : Slot, ISerializationCallbackReceiver
	{
		[SerializeField]
		public Container _slot;
		public string groupId = string.Empty;
		private RectTransform m_rectTransform;

		private Container? lastContainerType;

		public void OnBeforeSerialize()
		{
			labels = new string[]{_slot.ToString().ToLower().Trim()};
		}

		public void OnAfterDeserialize()
		{
			labels = new string[]{_slot.ToString().ToLower().Trim()};
		}

		void OnEnable()
		{
			m_rectTransform = GetComponent<RectTransform> ();
		}

		public bool IsPartOfGroup()
		{
			return !string.IsNullOrEmpty(groupId);
		}
	}
}
