/*
 * Static lookup data for tower containers. Two predicates split containers into ground (A1–A9) and
 * above-ground (B1–B6, C, C1–C4) sets. GetContainerSize maps each container to a fixed Vector2.
 * Two public lists name the containers of default towers and of trick-or-treat towers. No state is
 * kept beyond those lists, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalbelio.Base;

namespace Jalbelio.Tower
{
	public static class TowerConstants
	{
		static public bool IsGroundContainer(Container container){
			// A new list is built on every call; Ladder, wall and tt_ containers all return false
			// here.
			List<Container> listOfContainers = new List<Container>{
				Container.A1, Container.A2, Container.A3, Container.A4, Container.A5, Container.A6, Container.A7, Container.A8, Container.A9
			};
			return listOfContainers.Contains(container);
		}

		static public bool IsAboveGroundContainer(Container container){
			// Plain C counts as above ground alongside C1–C4; no container is in both this set and
			// the ground set.
			List<Container> listOfContainers = new List<Container>{
				Container.B1, Container.B2, Container.B3, Container.B4, Container.B5, Container.B6, Container.C, Container.C1, Container.C2, Container.C3, Container.C4
			};
			return listOfContainers.Contains(container);
		}

		static public Vector2 GetContainerSize(Container container){
			// Starts at Vector2.zero and only a matching case overwrites it, so containers without
			// a case, such as B3–B6, C, Ladder or Walls, return (0, 0).
			Vector2 rez = Vector2.zero;
			switch (container)
			{
			case Container.C1:
				rez = new Vector2(114, 118);
				break;
			// C1, C2 and C3 share the second component, and their first components are 114, 228
			// and 342, steps of 114.
			case Container.C2:
				rez = new Vector2(228, 118);
				break;
			case Container.C3:
				rez = new Vector2(342, 118);
				break;
			case Container.C4:
				rez = new Vector2(145, 150);
				break;
			case Container.B1:
				rez = new Vector2(148, 102);
				break;
			case Container.B2:
				rez = new Vector2(272, 140);
				break;
			case Container.A1:
				rez = new Vector2(326, 224);
				break;
			case Container.A2:
				rez = new Vector2(326, 224);
				break;
			case Container.A3:
				rez = new Vector2(326, 224);
				break;
			// A4, A7, A8 and A9 share the second component with A1–A3, and their first components
			// are 74, 148, 222 and 296, steps of 74.
			case Container.A4:
				rez = new Vector2(74, 224);
				break;
			case Container.A5:
				rez = new Vector2(114, 230);
				break;
			case Container.A6:
				rez = new Vector2(190, 307);
				break;
			case Container.A7:
				rez = new Vector2(148, 224);
				break;
			case Container.A8:
				rez = new Vector2(222, 224);
				break;
			case Container.A9:
				rez = new Vector2(296, 224);
				break;
			// Every entry of trickOrTreatContainers has a case from here on, so none of them
			// returns zero.
			case Container.tt_small_deco:
				rez = new Vector2(107, 124);
				break;
			case Container.tt_medium_deco:
				rez = new Vector2(178, 190);
				break;
			case Container.tt_tall_deco:
				rez = new Vector2(169, 318);
				break;
			case Container.tt_kid:
				rez = new Vector2(169, 273);
				break;
			case Container.tt_small_banner:
				rez = new Vector2(185, 80);
				break;
			case Container.tt_floater:
				rez = new Vector2(178, 190);
				break;
			case Container.tt_big_banner:
				rez = new Vector2(530, 62);
				break;
			case Container.tt_house_doors:
				rez = new Vector2(123, 173);
				break;
			case Container.tt_house_garage:
				rez = new Vector2(220, 187);
				break;
			case Container.tt_house_large_windows:
				rez = new Vector2(165, 158);
				break;
			case Container.tt_house_medium_windows:
				rez = new Vector2(140, 134);
				break;
			case Container.tt_house_slim_windows:
				rez = new Vector2(93, 152);
				break;
			case Container.tt_house_roof_windows:
				rez = new Vector2(100, 100);
				break;
			case Container.tt_house_windows_tops:
				rez = new Vector2(180, 118);
				break;
			case Container.tt_house_small_roof:
				rez = new Vector2(60, 56);
				break;
			case Container.tt_house_horn:
				rez = new Vector2(100, 127);
				break;
			case Container.tt_house_walls_square:
				rez = new Vector2(300, 200);
				break;
			case Container.tt_house_walls_triangle:
				rez = new Vector2(326, 216);
				break;
			case Container.tt_house_roof_square:
				rez = new Vector2(300, 205);
				break;
			case Container.tt_house_roof_triangle:
				rez = new Vector2(580, 240);
				break;
			case Container.tt_house_nr_left:
				rez = new Vector2(235, 333);
				break;
			case Container.tt_house_nr_right:
				rez = new Vector2(235, 333);
				break;
			case Container.tt_backyard_tree:
				rez = new Vector2(320, 360);
				break;
			case Container.tt_backyard_item:
				rez = new Vector2(230, 250);
				break;
			}
			return rez;
		}

		/// <summary>
		/// Ladder pieces, every ground and above-ground container, plus X, Wallpaper and the wall
		/// pieces, which have no size above.
		/// </summary>
		static public List<Container> defaultContainers = new List<Container>(){
			Container.Ladder, Container.LadderBack,
			Container.A1, Container.A2, Container.A3, Container.A4, Container.A5, Container.A6, Container.A7, Container.A8, Container.A9,
			Container.B1, Container.B2, Container.B3,  Container.B4, Container.B5, Container.B6,
			Container.C, Container.C1, Container.C2, Container.C3, Container.C4,
			Container.X, Container.Wallpaper,
			Container.Walls, Container.WLeft, Container.WRight
		};

		/// <summary>
		/// None of these 24 counts as ground or above ground, and each has a size in
		/// GetContainerSize.
		/// </summary>
		static public List<Container> trickOrTreatContainers = new List<Container>(){
			Container.tt_small_deco, 
			Container.tt_medium_deco, 
			Container.tt_tall_deco,
			Container.tt_kid,
			Container.tt_small_banner,
			Container.tt_floater,
			Container.tt_big_banner,
			Container.tt_house_doors,
			Container.tt_house_garage,
			Container.tt_house_large_windows,
			Container.tt_house_medium_windows,
			Container.tt_house_slim_windows,
			Container.tt_house_roof_windows,
			Container.tt_house_windows_tops,
			Container.tt_house_small_roof,
			Container.tt_house_horn,
			Container.tt_house_walls_square,
			Container.tt_house_walls_triangle,
			Container.tt_house_roof_square,
			Container.tt_house_roof_triangle,
			Container.tt_house_nr_left,
			Container.tt_house_nr_right,
			Container.tt_backyard_tree,
			Container.tt_backyard_item,

		};
	}
}
