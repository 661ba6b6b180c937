/*
 * Describes one blueprint, built up field by field from text through the setter methods. The
 * numeric fields start at -1 and StructureType starts at NONE, and both mean "not set yet".
 * Complete reports whether every field has been filled. Setting the structure type also derives
 * Subtype, so no separate call is needed for it.
 */
using UnityEngine;
using Brivenex.City.Structure;

namespace Brivenex.UserInterface.Blueprint
{
    public class Data
    {
        [SerializeField]
        public string Name;
        [SerializeField]
        public string Path_Data;
        [SerializeField]
        public string Path_Image;
        /// <summary>
        /// Complete treats -1 as unset, so a parsed value of -1 also counts as missing.
        /// </summary>
        [SerializeField]
        public int Value = -1;
        [SerializeField]
        public StructureType StructureType = StructureType.NONE;
        [SerializeField]
        public int Subtype = -1;
        [SerializeField]
        public int UnitRotation = -1;
        [SerializeField]
        public int Width = -1;
        [SerializeField]
        public int Length = -1;
        [SerializeField]
        public int Stories = -1;

        public void SetName(string text)
        {
            Name = text;
        }

        /// <summary>
        /// int.Parse throws FormatException on non-numeric text and OverflowException outside the
        /// int range. In either case the field keeps its old value. The same holds for the other
        /// numeric setters.
        /// </summary>
        public void SetValue(string text)
        {
            Value = int.Parse(text);
        }

        public void SetStructureType(string text)
        {
            // Enum.Parse matches member names case-sensitively and throws ArgumentException for an
            // unknown name. For example, "HOSPITAL" parses to HOSPITAL, and SetSubtype then sets
            // Subtype to 6.
            StructureType = (StructureType)System.Enum.Parse(typeof(StructureType), text);
            SetSubtype();
        }

        /// <summary>
        /// The twelve listed types map to 1 through 12. Every other value, NONE included, maps to
        /// 13, so after this runs Subtype is never -1.
        /// </summary>
        public void SetSubtype()
        {
            switch (StructureType)
            {
                case StructureType.HOUSE:
                    Subtype = 1;
                    break;
                case StructureType.GROCERY_STORE:
                    Subtype = 2;
                    break;
                case StructureType.DEPARTMENT_STORE:
                    Subtype = 3;
                    break;
                case StructureType.POLICE_STATION:
                    Subtype = 4;
                    break;
                case StructureType.FIRE_STATION:
                    Subtype = 5;
                    break;
                case StructureType.HOSPITAL:
                    Subtype = 6;
                    break;
                case StructureType.RECYCLING_PLANT:
                    Subtype = 7;
                    break;
                case StructureType.RESTAURANT:
                    Subtype = 8;
                    break;
                case StructureType.ENTERTAINMENT:
                    Subtype = 9;
                    break;
                case StructureType.SALON:
                    Subtype = 10;
                    break;
                case StructureType.PARK:
                    Subtype = 11;
                    break;
                case StructureType.SCHOOL:
                    Subtype = 12;
                    break;
                default:
                    Subtype = 13;
                    break;
            }
        }

        public void SetUnitRotation(string text)
        {
            UnitRotation = int.Parse(text);
        }

        public void SetWidth(string text)
        {
            Width = int.Parse(text);
        }

        public void SetLength(string text)
        {
            Length = int.Parse(text);
        }

        public void SetStories(string text)
        {
            Stories = int.Parse(text);
        }

        public void SetPath_Image(string text)
        {
            Path_Image = text;
        }

        public void SetPath_Data(string text)
        {
            Path_Data = text;
        }

        /// <summary>
        /// Checks run in field order and return false at the first unset field. The Subtype check
        /// fails only if SetStructureType was never called.
        /// </summary>
        public bool Complete()
        {
            if(string.IsNullOrEmpty(Name))
            {
                return false;
            }
            if(Value == -1)
            {
                return false;
            }
            if(StructureType == StructureType.NONE)
            {
                return false;
            }
            if(Subtype == -1)
            {
                return false;
            }
            if(UnitRotation == -1)
            {
                return false;
            }
            if(Width == -1)
            {
                return false;
            }
            if(Length == -1)
            {
                return false;
            }
            if(Stories == -1)
            {
                return false;
            }
            if(string.IsNullOrEmpty(Path_Image))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Path_Data))
            {
                return false;
            }
            return true;
        }
    }
}
