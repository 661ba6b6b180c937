/*
 * Tags a sample point with names: it reads a source module's value and, for every configured range
 * containing it, appends that range's name hash to the BiomeData's Noises list. Init must run
 * after the ranges are set so each hash is filled in. Every GetValue overload returns 0, so the
 * module contributes only through those tags.
 */
using System;
using System.Collections.Generic;

namespace LibNoise
{
	public class NoiseSelecterName: IModule
	{
		[NonSerialized]
		public IModule SourceModule;

		[NonSerialized]
		public SList<NoiseNameValues> NameNoises = new SList<NoiseNameValues>(1);

		public NoiseSelecterName ()
		{
		}

		public NoiseSelecterName (IModule SourceModule, List<NoiseNameValues> Names)
		{
			for (int i = 0; i < Names.Count; i++) {
				NameNoises.Add(Names[i]);
			}
			this.SourceModule = SourceModule;
		}

		public override void Init ()
		{
			for (int i = 0; i < NameNoises.Count; i++) {
				if(!string.IsNullOrEmpty(NameNoises.array[i].Name)){
					NameNoises.array[i]._NameHashCode = NameNoises.array[i].Name.GetHashCode();
				}else{
					// Ranges with a null or empty name record hash 0.
					NameNoises.array[i]._NameHashCode = 0;
				}
			}
		}

		public override double GetValue (double x, double y, double z)
		{
			return 0;
		}
		
		public override double GetValue (double x, double z)
		{
			return 0;
		}

		public override double GetValue (double x, double y, double z, BiomeData Modules)
		{
			if (NameNoises.Count > 0) {
				double Value = SourceModule.GetValue (x, y, z, Modules);

				for (int i = 0; i < NameNoises.Count; i++) {
					// Ranges are half-open, with MinNoise inclusive and MaxNoise exclusive;
					// overlapping ranges each add their hash, and the source module is not queried
					// when no ranges exist.
					if (Value >= NameNoises.array[i].MinNoise && Value < NameNoises.array[i].MaxNoise) {
						Modules.Noises.Add(NameNoises.array[i]._NameHashCode);
					}
				}
			}
			return 0;
		}
		
		public override double GetValue (double x, double z, BiomeData Modules)
		{
			if (NameNoises.Count > 0) {
				double Value = SourceModule.GetValue (x, z, Modules);
				
				for (int i = 0; i < NameNoises.Count; i++) {
					if (Value >= NameNoises.array[i].MinNoise && Value < NameNoises.array[i].MaxNoise) {
						Modules.Noises.Add(NameNoises.array[i]._NameHashCode);
					}
				}
			}
			return 0;
		}

	}
}
