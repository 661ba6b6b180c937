/*
 * Turns a structure into a construction plan: resets the plan's key, base height and lists, splits
 * doors and windows into FramedItems, and adds sole plates for each level above the first. Each
 * sole plate follows one edge of a level's outline, and set_Plate turns the two edge points into a
 * direction and a length.
 */
namespace Brivenex.City.Construction {
	using UnityEngine;
	using System;
	using Brivenex.City.Construction.Structure;
	using Brivenex.Items;
	using System.Collections.Generic;
	using Brivenex.City.Design;
	
	public class Planner {
		public int Key;
		public float BaseHeight;
		public bool Complete;
		
		public List<Section> Sections;
		
		public List<DesignData> FramedItems;
		public List<DesignData> UsedItems;
		
		public Planner () {}
		
		public void create_ConstructionPlan ( int key, Brivenex.City.Construction.Structure.Structure structure, float baseHeight ) {
			Complete = false;
			Key = key;
			BaseHeight = baseHeight;
			
			/* Lists */
			if(Sections != null) {
				Sections.Clear();
			} else {
				Sections = new List<Section>();
			}
			
			if(FramedItems != null) {
				FramedItems.Clear();
			} else {
				FramedItems = new List<DesignData>();
			}
			
			if(UsedItems != null) {
				UsedItems.Clear();
			} else {
				UsedItems = new List<DesignData>();
			}
			
			// Works on a copy so removing framed items leaves structure.Items unchanged.
			List<DesignData> items = new List<DesignData>(structure.Items);
			
			/* Separate Doors and Windows */
			for(int j = items.Count - 1; j >= 0; j--) {
				if(items[j].ItemType == ItemType.DOORS || items[j].ItemType == ItemType.WINDOWS) {
					FramedItems.Add(items[j]);
					items.RemoveAt(j);
				}
			}
			
			for(int i = 0; i < structure.Levels.Count; i++) {
				/* Outside points of the level */
				Points[] outsidePoints = structure.Levels[i].OutsidePoints;
				
				/* Sole Plates */
				if(i > 0) {
					set_SolePlate(outsidePoints, structure.Center);
				}
			}
		}
		
		private void set_SolePlate (Points[] points, Vector3 structureCenter) {
			/* Loop Through all Points */
			for(int i = 0; i < points.Length; i++) {
				Point[] linePoints = points[i].Array;
				
				/* Loop For Extended Points */
				for(int j = 1; j <= linePoints.Length; j++) {
					// The extra last step joins the final point back to the first, closing the
					// outline: four points give edges 0-1, 1-2, 2-3 and 3-0.
					if(j == linePoints.Length) {
						set_Plate(SectionAction.SOLE_PLATE, linePoints[j - 1].Vector, linePoints[0].Vector, 2.875f, 0.125f, structureCenter);
					} else {
						set_Plate(SectionAction.SOLE_PLATE, linePoints[j - 1].Vector, linePoints[j].Vector, 2.875f, 0.125f, structureCenter);
					}
				}
			}
		}
		
		private void set_Plate (SectionAction type, Vector3 point_0, Vector3 point_1, float initial, float final, Vector3 structureCenter) {
			// Direction comes from the x and z coordinates only, while length is the full 3D
			// distance between the points.
			set_Plate(type, Brivenexf.GetUnitDirection( point_0.x, point_0.z, point_1.x, point_1.z), point_0, initial, final, Mathf.Abs( Vector3.Distance(point_0, point_1) ), structureCenter );
		}
		
		private void set_Plate (SectionAction type, byte direction, Vector3 point, float initial, float final, float length, Vector3 structureCenter) {
		}
	}
}
