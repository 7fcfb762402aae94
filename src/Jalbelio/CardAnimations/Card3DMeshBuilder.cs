/*
 * Keeps named Vector4 entries in a serializable list, because Unity does not serialize
 * dictionaries. It also builds mesh names from a card's suit and value, and creates textured quad
 * meshes.
 */
using System.Collections.Generic;
using AlraVex;
using UnityEngine;

namespace Jalbelio.CardAnimations
{
	[System.Serializable]
	public class Card3DMeshBuilder : ScriptableObject
	{
		[System.Serializable]
		public class Card3DMeshData
		{
			public string name;
			public Vector4 values;

			public Card3DMeshData(string name, Vector4 values)
			{
				this.name = name;
				this.values = values;
			}
		}

		public Vector3 cardScale;
		public Vector3 cardNumberRelativeSize;

		[SerializeField]
		private List<Card3DMeshData> meshDataRaw = new List<Card3DMeshData>();
		/// <summary>
		/// A new dictionary is built on every read. A repeated name in the list makes
		/// Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, Vector4> meshData {
			get
			{
				Dictionary<string, Vector4> dic =  new Dictionary<string, Vector4>();
				foreach(var item in meshDataRaw)
				{
					dic.Add(item.name, item.values);
				}
				return dic;
			}
		}

		/// <summary>
		/// Number cards get only the lower-cased suit text. Jack, queen and king also get the
		/// upper-cased value text appended.
		/// </summary>
		public string GetMeshNameForCard(CardSuit suit, CardValue value)
		{
			string meshName = CardDebug.CardSuitVerbose[suit].ToLower();
			
			switch (value)
			{
				case CardValue.JACK:
				case CardValue.QUEEN:
				case CardValue.KING:
					meshName += CardDebug.CardValueText[value].ToUpper();
					break;
			}
			return meshName;
		}

		public string GetMeshNameForCardExceptKing(CardSuit suit, CardValue value)
		{
			string meshName = CardDebug.CardSuitVerbose[suit].ToLower();
			if (value == CardValue.KING)
			{
				meshName += CardDebug.CardValueText[value].ToUpper();
			}
			return meshName;
		}

		public Mesh GenerateQuadMesh(string meshName, Vector2 bottomLeft, float width, float height)
		{
			// The quad is always one unit tall and width/height units wide, centred on the origin.
			// For example, a 0.2 by 0.4 UV region gives x from -0.25 to 0.25 and y from -0.5 to
			// 0.5, and the UVs map its corners onto that region.
			float ratio = width / height;
			Mesh quad = new Mesh();
			quad.name = meshName;
			
			var vertices = new Vector3[4] { new Vector3(-ratio / 2, .5f, 0), new Vector3(ratio / 2, .5f, 0), new Vector3(-ratio / 2, -.5f, 0), new Vector3(ratio / 2, -.5f, 0) };
			var uv = new Vector2[4] { new Vector2(bottomLeft.x, bottomLeft.y + height),
									new Vector2(bottomLeft.x + width, bottomLeft.y + height),
									new Vector2(bottomLeft.x, bottomLeft.y),
									new Vector2(bottomLeft.x + width, bottomLeft.y) };
			var triangles = new int[6] { 0, 1, 2, 1, 3, 2 };
			
			quad.vertices = vertices;
			quad.uv = uv;
			quad.triangles = triangles;

			return quad;
		}

		public void ClearData()
		{
			meshDataRaw.Clear();
		}

		public void AddData(string name, Vector4 values)
		{
			meshDataRaw.Add(new Card3DMeshData(name, values));
		}

		public Vector4 GetMeshData(string name)
		{
			foreach(var card in meshDataRaw)
			{
				if(card.name == name)
				{
					return card.values;
				}
			}

			// A missing name yields Vector4.zero. With duplicate names, the first entry wins.
			return Vector4.zero;
		}
	}
}
