/*
 * An editor node of the noise graph: a window rectangle, display flags and its list of NoiseValue
 * parameters. GetInputs lists every connection slot to a callback and stores back the ids it
 * changes. InitObject pushes the parameters into a runtime module object by reflection. It matches
 * each value's Name to a public property or field, converts the text by the member's type and
 * resolves module ids through the container, then calls the object's Init. Values that fail to
 * apply are removed from the window.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using LibNoise;
using LibNoise.Modifiers; 

namespace TerrainEngine
{
    [System.Serializable]
    public class NoiseWindow
    {
        public int UniqueId;
        public string Name = string.Empty;
        public Rect Position = new Rect();
        public bool IsViewable = true;
        public bool IsPreview;
        public bool IsContainer;
        /// <summary>
        /// Excluded from both Unity and XML serialization, so it is false after loading.
        /// </summary>
        [System.NonSerialized]
        [XmlIgnore]
        public bool IsLinked;

        public List<NoiseValue> Values = new List<NoiseValue>();

        public NoiseWindow()
        {

        }

        public bool IsBiome
        {
            get
            {
                // True only when a value named "BiomeName" exists and its text is not empty.
                return !string.IsNullOrEmpty(GetValue("BiomeName")); 
            }
        }
        /// <summary>
        /// Like HasValue and GetValue, this searches from the end, so the last of several
        /// same-named values wins.
        /// </summary>
        public int GetValueIndex(string Name)
        {
            for (int i = Values.Count - 1; i > -1; i--)
            {
                if (Values[i].Name == Name)
                    return i;
            }
            return -1;
        }
        public bool HasValue(string Name)
        {
            for (int i = Values.Count - 1; i > -1; i--)
            {
                if (Values[i].Name == Name)
                    return true;
            }
            return false;
        }

        public bool HasInput
        {
            get
            {
                // Decided only by the window's Name through a static lookup, not by this window's
                // values.
                return BiomeNoisesContainer.HasInput(Name);
            }
        }

        public bool HasOuput
        {
            get
            {
                return BiomeNoisesContainer.HasOuput(Name);
            }
        }

        /// <summary>
        /// The callback gets the slot's type, name, id by reference and slot index. It returns true
        /// when it changed the id, and only then is the id stored back.
        /// </summary>
        public delegate bool InputDelegate( NoiseValue.ValueTypes VType, string Name, ref int Id, int Index);
        /// <summary>
        /// Slot indices run through two passes. Module-typed values get their position in Values.
        /// The entries of every value's Names list then continue numbering from Values.Count.
        /// Example: with 3 values and 2 names in Values[1], those names get indices 3 and 4.
        /// </summary>
        public void GetInputs(InputDelegate del)
        {
            NoiseValue V = null;
            int ind = 0;
            for (; ind < Values.Count; ind++)
            {
                V = Values[ind];
                if (V.ValueType == NoiseValue.ValueTypes.MODULE || V.ValueType == NoiseValue.ValueTypes.VOXELMODULE || V.ValueType == NoiseValue.ValueTypes.POSTPROCESS)
                {
                    // The id of the connected module is kept as the value's integer text; an empty
                    // value reads as 0.
                    int i = V.IntValue;
                    if (del(V.ValueType, V.Name, ref i,ind ))
                    {
                        V.IntValue = i;
                    }
                   
                }
            }
            // Every name entry is reported with the output type the container gives for this
            // window's name, whatever value owns it.
            NoiseValue.ValueTypes Type = BiomeNoisesContainer.GetOutputType(Name); 
            for (int i = 0; i < Values.Count; i++)
            {
                for (int ii =0; ii < Values[i].Names.Count; ii++)
                {
                    NoiseNameValues Nam = Values[i].Names[ii];
                    // The entry is a copy whose ModuleId is passed by reference, so it is written
                    // back to the list only when the callback reports a change.
                    if (del(Type, Nam.Name, ref Nam.ModuleId,ind ))
                    {
                        Values[i].Names[ii] = Nam;
                    }
                    ind++;
                }
            }
        }
        public string GetValue(string Name)
        {
            for (int i = Values.Count - 1; i > -1; i--)
            {
                if (Values[i].Name == Name)
                    return Values[i].Value;
            }
            // Returns null when the name is absent, which callers can tell apart from an empty
            // string value.
            return null;
        }
        /// <summary>
        /// Seed is added only to an int member named "Seed". Module-typed members get
        /// Container.GetModule(id), with the id taken from IntValue.
        /// </summary>
        public void InitObject(HeightNoisesContainer Container, object obj, int Seed = 0)
        {
            System.Type T = obj.GetType();
            System.Type TargetType;
            NoiseValue Value; 
            
            // Iterates backwards because the catch removes Values[i], which would otherwise shift
            // entries not yet visited.
            for(int i = Values.Count-1; i>=0; i--)
            {
                Value = Values[i]; 
                // A public property wins over a public field of the same name.
                System.Reflection.PropertyInfo PropInfo = T.GetProperty(Value.Name);
                System.Reflection.FieldInfo Finfo = T.GetField(Value.Name);
                if (PropInfo != null)
                {
                    TargetType = PropInfo.PropertyType;
                }
                else if (Finfo != null)
                {
                    TargetType = Finfo.FieldType;
                }
                else
                {
                    // A value with no matching member is skipped and kept in the list.
                    continue; 
                }

                try
                {

                    if (TargetType == typeof(bool))
                    {
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, Value.BoolValue, null);
                        else
                            Finfo.SetValue(obj, Value.BoolValue);
                    }
                    else if (TargetType.IsEnum)
                    {
                        // IntValue indexes EnumValues and the chosen text is parsed into the
                        // target enum. An index out of range or an unknown name throws, and the
                        // value is removed.
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, System.Enum.Parse(TargetType, Value.EnumValues[Value.IntValue]), null);
                        else
                            Finfo.SetValue(obj, System.Enum.Parse(TargetType, Value.EnumValues[Value.IntValue]));

                    }
                    else if (TargetType == typeof(string))
                    {
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, Value.Value, null);
                        else
                            Finfo.SetValue(obj, Value.Value);
                    }
                    else if (TargetType == typeof(int))
                    {
                        // Example: a stored Seed of 5 with Seed argument 100 sets 105, so one
                        // window can yield different noise per world seed.
                        if (Value.Name == "Seed")
                        {
                            if (PropInfo != null)
                                PropInfo.SetValue(obj, Value.IntValue + Seed, null);
                            else
                                Finfo.SetValue(obj, Value.IntValue + Seed);
                        }
                        else
                        {
                            if (PropInfo != null)
                                PropInfo.SetValue(obj, Value.IntValue, null);
                            else
                                Finfo.SetValue(obj, Value.IntValue);
                        }
                    }
                    else if (TargetType == typeof(float))
                    {
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, Value.FloatValue, null);
                        else
                            Finfo.SetValue(obj, Value.FloatValue);
                    }
                    else if (TargetType == typeof(double))
                    {
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, Value.DoubleValue, null);
                        else
                            Finfo.SetValue(obj, Value.DoubleValue);
                    }
                    else if (TargetType == typeof(CustomKeyFrame[]))
                    {
                        // continue skips only this value. The Init call after the loop still runs.
                        if (Value.AnimCurves == null)
                            continue; 
                        CustomKeyFrame[] frames = null;
                        Keyframe[] Keys=  Value.AnimCurves.keys;
                        // Converts Unity keyframes into the CustomKeyFrame array; frames starts
                        // null and is filled through ref.
                        LibNoise.Modifiers.AnimationCurveOutput.ConvertTo(Keys, ref frames);
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, frames, null);
                        else 
                            Finfo.SetValue(obj, frames);
                    }
                    else if (TargetType == typeof(SList<NoiseNameValues>))
                    {

                        // Each ModuleId is resolved twice and cast with as. Whichever interface
                        // the module lacks is left null, so an entry can hold a plain module or a
                        // voxel module.
                        SList<NoiseNameValues> modules = new SList<NoiseNameValues>(Value.Names.Count);
                        for (int z = 0; z < Value.Names.Count; z++)
                        {
                            modules.Add(new NoiseNameValues
                            {
                                MinNoise = Value.Names[z].MinNoise,
                                MaxNoise = Value.Names[z].MaxNoise,
                                Alpha = Value.Names[z].Alpha,
                                Name = Value.Names[z].Name,
                                NoiseModule = Container.GetModule((int)Value.Names[z].ModuleId) as IModule,
                                VoxelModule = Container.GetModule((int)Value.Names[z].ModuleId) as IVoxelModule,
                            }); 
                        }
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, modules, null);
                        else
                            Finfo.SetValue(obj, modules);
                    }
                    else if (TargetType == typeof(SList<CurveControlPoint>))
                    {
                        // A new list is built and filled from Curves, so the target does not hold
                        // the Curves list itself.
                        SList<CurveControlPoint> curve = new SList<CurveControlPoint>(Value.Curves.Count); 

                        for (int z = 0; z < Value.Curves.Count; z++)
                            curve.Add(Value.Curves[z]);
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, curve, null);
                        else
                            Finfo.SetValue(obj, curve);
                    }
                    else if (TargetType == typeof(SList<double>))
                    {
                        SList<double> curve = new SList<double>(Value.Doubles.Count);
                        for (int z = 0; z < Value.Doubles.Count; z++)
                            curve.Add(Value.Doubles[z]);
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, curve, null);
                        else
                            Finfo.SetValue(obj, curve);
                    }
                    else if (TargetType == typeof(LibNoise.IModule))
                    {
                        // For a Teleporter an id of 0 is not used directly; the container picks
                        // the id through GetTeleporter.
                        if (obj is Teleporter)
                        {
                            int id = Value.IntValue;
                            if (Value.IntValue == 0)
                            {
                                id = Container.GetTeleporter(obj as Teleporter);
                            }
                            if (PropInfo != null)
                                PropInfo.SetValue(obj, Container.GetModule(id), null);
                            else
                                Finfo.SetValue(obj, Container.GetModule(id));
                        }
                        else
                        {
                            if (PropInfo != null)
                                PropInfo.SetValue(obj, Container.GetModule(Value.IntValue), null);
                            else
                                Finfo.SetValue(obj, Container.GetModule(Value.IntValue));
                        }
                    }
                    else if (TargetType == typeof(IVoxelModule))
                    {
                        // The container's object is set without a type check. If it does not fit
                        // the member, SetValue throws and the value is removed in the catch.
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, Container.GetModule(Value.IntValue), null);
                        else
                            Finfo.SetValue(obj, Container.GetModule(Value.IntValue));
                    }
                    else if (TargetType == typeof(IPostProcess))
                    {
                        if (PropInfo != null)
                            PropInfo.SetValue(obj, Container.GetModule(Value.IntValue), null);
                        else
                            Finfo.SetValue(obj, Container.GetModule(Value.IntValue));
                    }
                }
                catch (System.Exception E)
                {
                    // Any failure drops this value from the window for good before the error is
                    // logged, so a later save no longer contains it.
                    Values.RemoveAt(i);
                    Debug.LogError("TargetType:" + TargetType + ",Obj:" + obj + ",Id:" + UniqueId + ",Value:" + Value.Value + ",Name:" + Value.Name + "," + i + "\n" + E.ToString());
                    continue;
                }
            }
            // IVoxelModule is tested first, so an object implementing both interfaces gets only
            // the voxel Init.
            if(obj is IVoxelModule)
            {
                (obj as IVoxelModule).Init();
            }
            else if (obj is LibNoise.IModule)
            {
                (obj as LibNoise.IModule).Init(); 
            }
        }
    }
}
