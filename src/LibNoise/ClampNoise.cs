/*
 * Reshapes Input's output around a band: values within Size of Middle map by their distance from
 * Middle onto a ramp, square-rooted when Squared, offset by Bias and clamped to [-1, 1]. Values
 * outside the band become 1.0. Input must be set before any call. Inside and Outside are optional,
 * and each is evaluated only on its own branch.
 */
using System;

namespace LibNoise
{
	public class ClampNoise: IModule
	{
		public ClampNoise ()
		{
		}
		
		public double Size = 0.1;
		public double Middle = 0.0;
		public double Bias = 0.0;
		public bool Squared = true;
		public IModule Input;
		public IModule Inside;
		public IModule Outside;
		
		public override double GetValue (double x, double z)
		{
			double ret = Input.GetValue(x,z);
			// The band includes both ends; at distance exactly Size the ramp reaches 1 plus Bias.
			if(ret >= Middle-Size && ret <= Middle+Size)
			{
				ret = ret-Middle;
				if(ret < 0.0)
					ret = -ret;
				
				if(Inside != null)
					Inside.GetValue(x,z);
				
				// With defaults Middle 0, Size 0.1 and Bias 0, input -0.025 gives distance 0.025,
				// ratio 0.25 and square root 0.5. With Size 0, only an exact match enters, and 0/0
				// yields NaN, which passes both clamps.
				ret = (Squared ? Math.Sqrt(ret/Size) : ret/Size) + Bias;
				
				if(ret > 1.0)
					ret = 1.0;
				// The ramp itself is never negative, so only a Bias below -1 reaches this clamp.
				if(ret < -1.0)
					ret = -1.0;
			}
			else
			{
				if(Outside != null)
					Outside.GetValue(x,z);
				ret = 1.0;
			}
			return ret;
		}
		public override double GetValue (double x, double z, BiomeData Modules)
		{
			double ret = Input.GetValue(x,z,Modules);
			if(ret >= Middle-Size && ret <= Middle+Size)
			{
				ret = ret-Middle;
				if(ret < 0.0)
					ret = -ret;
				
				if(Inside != null)
					Inside.GetValue(x,z,Modules);
				
				ret = (Squared ? Math.Sqrt(ret/Size) : ret/Size) + Bias;
				
				if(ret > 1.0)
					ret = 1.0;
				if(ret < -1.0)
					ret = -1.0;
			}
			else
			{
				if(Outside != null)
					Outside.GetValue(x,z,Modules);
				ret = 1.0;
			}
			return ret;
		}
		public override double GetValue (double x, double y, double z)
		{
			double ret = Input.GetValue(x,y,z);
			if(ret >= Middle-Size && ret <= Middle+Size)
			{
				ret = ret-Middle;
				if(ret < 0.0)
					ret = -ret;
				
				if(Inside != null)
					Inside.GetValue(x,y,z);
				ret = (Squared ? Math.Sqrt(ret/Size) : ret/Size) + Bias;
				
				if(ret > 1.0)
					ret = 1.0;
				if(ret < -1.0)
					ret = -1.0;
			}
			else
			{
				if(Outside != null)
					Outside.GetValue(x,y,z);
				ret = 1.0;
			}
			return ret;
		}
		
		public override double GetValue (double x, double y, double z, BiomeData Modules)
		{
			double ret = Input.GetValue(x,y,z,Modules);
			if(ret >= Middle-Size && ret <= Middle+Size)
			{
				ret = ret-Middle;
				if(ret < 0.0)
					ret = -ret;
				
				if(Inside != null)
					Inside.GetValue(x,y,z,Modules);
				ret = (Squared ? Math.Sqrt(ret/Size) : ret/Size) + Bias;
				
				if(ret > 1.0)
					ret = 1.0;
				if(ret < -1.0)
					ret = -1.0;
			}
			else
			{
				if(Outside != null)
					Outside.GetValue(x,y,z,Modules);
				ret = 1.0;
			}
			return ret;
		}
	}
}
