/*
 * Holds the parts of a 3D card. For a given number mesh, it shows the mesh in red for diamonds and
 * hearts and in black for every other suit, hiding the other colour's object.
 */
using AlraVex;
using UnityEngine;

namespace Jalbelio.CardAnimations
{
	public class Card3D : MonoBehaviour
	{
		public GameObject front;
		public GameObject back;
		public GameObject numberValue;
		public GameObject numberValueRed;
		public GameObject numberValueBlack;
		public CardSuit suit;
		public CardValue value;

		public void ApplyNumberMesh(Mesh m)
		{
			if (suit == CardSuit.DIAMOND || suit == CardSuit.HEART)
			{
				numberValueBlack.SetActive(false);
				numberValueRed.GetComponent<MeshFilter>().mesh = m;
			}
			else
			{
				numberValueRed.SetActive(false);
				numberValueBlack.GetComponent<MeshFilter>().mesh = m;
			}
		}
	}
}
