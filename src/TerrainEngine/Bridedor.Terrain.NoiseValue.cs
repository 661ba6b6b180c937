/*
 * One named, typed parameter of a noise node. Its scalar content is stored as the string Value and
 * converted on demand by the typed properties, which are XmlIgnore so only the string is written.
 * List kinds use Names, Curves or Doubles. The Names helpers keep the Names list in step with an
 * outside list of names.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using LibNoise;
using LibNoise.Modifiers;
using System.Xml.Serialization;
namespace TerrainEngine
{
    [System.Serializable]
    public class NoiseValue
    {
        public NoiseValue()
        {

        }
        /// <summary>
        /// Only the first eight members have explicit numbers; the rest continue from 8, so
        /// VOXELMODULE is 8 and POSTPROCESS is 14.
        /// </summary>
        public enum ValueTypes : int
        {
            MODULE = 0,
            FLOAT = 1,
            INT = 2,
            CURVE = 3,
            STRING = 4,
            NOISENAME = 5,
            BOOL = 6,
            ENUM = 7,
            VOXELMODULE,
            ANIMATIONCURVE,
            DOUBLELIST,
            DOUBLE,
            BIOMENAMEMODULE,
            VoxelNoiseModule, 
            POSTPROCESS
        }
        public string Name;
        public ValueTypes ValueType;
        public string Value = string.Empty;
        public string[] EnumValues;

        public List<NoiseNameValues> Names = new List<NoiseNameValues>();
        public List<CurveControlPoint> Curves = new List<CurveControlPoint>(); 
        public List<double> Doubles = new List<double>();

        [XmlIgnore]
        public int IntValue
        {
            get
            {
                // Reading writes "0" back into an empty Value, so the getter changes state.
                // int.Parse uses the current culture, and text that is not a number throws
                // FormatException.
                if (string.IsNullOrEmpty(Value))
                    Value = "0";
                return int.Parse(Value);
            }
            set
            {
                Value = value.ToString();
            }
        }
        /// <summary>
        /// Parse and ToString use the invariant culture, so text such as "0.5" reads the same
        /// under every culture.
        /// </summary>
        [XmlIgnore]
        public float FloatValue
        {
            get
            {
                if (string.IsNullOrEmpty(Value))
                    Value = "0";
                return float.Parse(Value, CultureInfo.InvariantCulture);
            }
            set
            {
                Value = value.ToString(CultureInfo.InvariantCulture);
            }
        }
        [XmlIgnore] 
        public double DoubleValue
        {
            get
            {
                if (string.IsNullOrEmpty(Value))
                    Value = "0";
                return double.Parse(Value, CultureInfo.InvariantCulture);
            }
            set
            {
                Value = value.ToString(CultureInfo.InvariantCulture); 
            }
        }
        [XmlIgnore]
        public bool BoolValue
        {
            get
            {
                // An empty Value is stored as "false". bool.Parse ignores case, so both "True" and
                // "false" are read.
                if (string.IsNullOrEmpty(Value))
                    Value = "false";
                return bool.Parse(Value);
            }
            set
            {
                // bool.ToString writes "True" or "False", which the getter reads back.
                Value = value.ToString();
            }
        }

        [XmlIgnore]
        public AnimationCurve AnimCurves = new AnimationCurve(); 

        /// <summary>
        /// Searches from the end, so with duplicate names the last match's index is returned.
        /// </summary>
        public int GetNameIndex(string Name)
        {
            for(int i =Names.Count-1; i >=0; i--)
            {
                if (Names[i].Name == Name)
                    return i;
            }
            return -1; 
        }

        public void RemoveNamesNotInList(List<string> L)
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for(int i =Names.Count-1; i>=0; i--)
            {
                if(!L.Contains(Names[i].Name))
                {
                    Names.RemoveAt(i); 
                }
            }
        }

        /// <summary>
        /// Existing entries keep their settings; only missing names are added, with default values.
        /// A name repeated in L is added once, because the second check finds the first.
        /// </summary>
        public void AddNamesFromList(List<string> L)
        {
            for(int i=0; i < L.Count; i++)
            {
                if(GetNameIndex(L[i]) == -1)
                {
                    NoiseNameValues V = new NoiseNameValues();
                    V.Name = L[i];
                    Names.Add(V); 
                }
            }
        }
    }
}
