/*
 * A serializable position with a rotation in quarter turns. Both derived properties group
 * rotations 0 and 2 against all other values.
 */
namespace Brivenex.City.Infrastructure
{
	using System;
	using UnityEngine;


	[Serializable]
    public class Action
    {
		[SerializeField]
		public Vector3 Position;

		[SerializeField]
		public byte UnitRotation;


        public Action()
        {
        }

		public Action(Vector3 position, byte unitRotation)
		{
			Position = position;
			UnitRotation = unitRotation;
		}

		/// <summary>
		/// True for rotation 0 or 2, false otherwise. UnitDirection gives the same split as 0 or 1;
		/// rotation 3, for example, gives false and 1.
		/// </summary>
		[DoNotSerialize]
		public bool DirectionValue
		{
			get
			{
				bool returnValue = (UnitRotation == 0 || UnitRotation == 2);

				return returnValue;
			}
		}

		[DoNotSerialize]
		public byte UnitDirection
		{
			get
			{
				byte returnValue = (byte)((UnitRotation == 0 || UnitRotation == 2) ? 0 : 1);

				return returnValue;
			}
		}
    }
}
