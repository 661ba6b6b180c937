/*
 * Holds each adjustable roof setting as a serialized public field. Most numeric settings are
 * paired with an r_ property that clamps writes to a fixed range, and an r_...Value property that
 * converts to and from a 0-to-1 slider fraction through the private slider helpers. Material
 * settings are filled lazily: their r_ getters replace a null or non-positive-key material with a
 * default from Design.Instance.Materials and announce it through static events shared by every
 * instance. SetData copies another instance through the r_ properties, so numeric values are
 * clamped on the way in. RotateRoofDirection steps the direction through 0 to 3 with wrap-around.
 */
using Brivenex.Items;
using System.Xml.Serialization;
using UnityEngine;


namespace Brivenex.City.Design.Roof
{
	/// <summary>
	/// XmlSerializer writes this class under the root element RoofData, and Unity serializes it
	/// through the public fields marked SerializeField.
	/// </summary>
	[System.Serializable]
    [XmlRoot("RoofData")]
	public class Data
	{
        [UnityEngine.SerializeField]
        public RoofType RoofType;

        [DoNotSerialize]
        [XmlIgnore]
        private const float MinimumRoofHeight = 0.1f;
        [DoNotSerialize]
        [XmlIgnore]
        private const float MaximumRoofHeight = 3f;
        [UnityEngine.SerializeField]
        public float RoofHeight = 1.5f;
        [DoNotSerialize]
        public float r_RoofHeight
        {
            get { return RoofHeight; }
            // Clamps into 0.1..3, so setting 5 stores 3 and setting 0 stores 0.1; writing
            // RoofHeight directly skips this check.
            set { RoofHeight = Mathf.Clamp(value,
                MinimumRoofHeight,
                MaximumRoofHeight);
            }
        }
        [DoNotSerialize]
        public float r_RoofHeightValue
        {
            // Maps the height to a slider fraction: the default 1.5 gives (1.5 - 0.1) / (3 - 0.1)
            // ≈ 0.483.
            get { return GetSliderValue(RoofHeight,
                MinimumRoofHeight,
                MaximumRoofHeight);
            }
            // Converts the fraction back and routes it through r_RoofHeight, so even a fraction
            // outside 0..1 ends up clamped; 0.5 gives 2.9 * 0.5 + 0.1 = 1.55.
            set { r_RoofHeight = GetValueFromSlider(value,
                MinimumRoofHeight,
                MaximumRoofHeight);
            }
        }

        /// <summary>
        /// Not const and has no initializer, so it holds 0 unless assigned, which sends BaseDepth's
        /// slider conversions down the zero-minimum branch: a depth of 0.25 maps to 0.25 / 1 =
        /// 0.25.
        /// </summary>
        [DoNotSerialize]
        [XmlIgnore]
        private float MinimumBaseDepth;
        [DoNotSerialize]
        [XmlIgnore]
        private const float MaximumBaseDepth = 1f;
        [UnityEngine.SerializeField]
        public float BaseDepth;
        [DoNotSerialize]
        public float r_BaseDepth
        {
            get { return BaseDepth; }
            set { BaseDepth = Mathf.Clamp(value,
                MinimumBaseDepth,
                MaximumBaseDepth);
            }
        }
        [DoNotSerialize]
        public float r_BaseDepthValue
        {
            get { return GetSliderValue(BaseDepth,
                MinimumBaseDepth,
                MaximumBaseDepth);
            }
            set { r_BaseDepth = GetValueFromSlider(value,
                MinimumBaseDepth,
                MaximumBaseDepth);
            }
        }

        [DoNotSerialize]
        [XmlIgnore]
        private const float MinimumTopDepth = 0.05f;
        [DoNotSerialize]
        [XmlIgnore]
        private const float MaximumTopDepth = 2f;
        [UnityEngine.SerializeField]
        public float TopDepth = 0.5f;
        [DoNotSerialize]
        public float r_TopDepth
        {
            get { return TopDepth; }
            set { TopDepth = Mathf.Clamp(value,
                MinimumTopDepth,
                MaximumTopDepth);
            }
        }
        [DoNotSerialize]
        public float r_TopDepthValue
        {
            // The default 0.5 maps to (0.5 - 0.05) / (2 - 0.05) ≈ 0.231.
            get { return GetSliderValue(TopDepth,
                MinimumTopDepth,
                MaximumTopDepth);
            }
            set { TopDepth = GetValueFromSlider(value,
                MinimumTopDepth,
                MaximumTopDepth);
            }
        }

        /// <summary>
        /// Like MinimumBaseDepth this holds 0 unless assigned, so the slider fraction is simply
        /// direction / 3; direction 2 gives about 0.667.
        /// </summary>
        [DoNotSerialize]
        [XmlIgnore]
        private int MinimumRoofDirection;
        [DoNotSerialize]
        [XmlIgnore]
        private const int MaximumRoofDirection = 3;
        [UnityEngine.SerializeField]
        public int RoofDirection;
        [DoNotSerialize]
        public int r_RoofDirection
        {
            get { return RoofDirection; }
            // Keeps the direction within the four values 0..3.
            set { RoofDirection = Mathf.Clamp(value,
                MinimumRoofDirection,
                MaximumRoofDirection);
            }
        }
        [DoNotSerialize]
        public float r_RoofDirectionValue
        {
            get { return GetSliderValue(RoofDirection,
                MinimumRoofDirection,
                MaximumRoofDirection);
            }
            // Uses the int overload of GetValueFromSlider, which rounds to the nearest whole
            // direction: fraction 0.4 gives 3 * 0.4 = 1.2, stored as 1.
            set { RoofDirection = GetValueFromSlider(value,
                MinimumRoofDirection,
                MaximumRoofDirection);
            }
        }
        /// <summary>
        /// State 0 steps down one, 1 steps up one, 2 steps by two, and any other state leaves the
        /// direction unchanged. The result is wrapped with a single add or subtract of 4, which is
        /// enough while RoofDirection starts within 0..3: from 3 with state 2 the result is 5 - 4 =
        /// 1, and from 0 with state 0 it is -1 + 4 = 3.
        /// </summary>
        public void RotateRoofDirection(int state)
        {
            int direction = RoofDirection;
            if (state == 0)
                direction--;
            else if (state == 1)
                direction++;
            else if (state == 2)
                direction += 2;

            if (direction > 3)
            {
                direction -= 4;
            }
            else if (direction < 0)
            {
                direction+= 4;
            }

            Debug.Log("<color=orange>RotateRoofDirection</color>: " + state + ", " + RoofDirection + " -> " + direction);
            RoofDirection = direction;
        }

        /// <summary>
        /// Handlers receive the material that was just assigned or substituted as a default.
        /// </summary>
        public delegate void RoofDataEvent(Items.Data data);
		/// <summary>
		/// The events are static, so a handler hears changes from every Data instance, and the
		/// argument carries only the material, not which roof it belongs to.
		/// </summary>
		public static event RoofDataEvent OnPrimaryMaterialChange;
		public static event RoofDataEvent OnSecondaryMaterialSidingChange;
		public static event RoofDataEvent OnSecondaryMaterialFlooringChange;
		public static event RoofDataEvent OnParapetMaterialChange;
		public static event RoofDataEvent OnDormerWindowMaterialChange;
		public static event RoofDataEvent OnDormerSidingMaterialChange;

		[UnityEngine.SerializeField]
		public Items.Data PrimaryMaterial;
		[DoNotSerialize]
		public Items.Data r_PrimaryMaterial
		{
			get {
				// A null material, or one whose Key is zero or negative, counts as unset. The
				// getter stores the default roof material and raises the event, so merely reading
				// this property can change state and notify listeners.
				if (PrimaryMaterial == null || PrimaryMaterial.Key <= 0)
				{
					PrimaryMaterial = Design.Instance.Materials.DefaultRoof_Material;
					if(OnPrimaryMaterialChange != null)
						OnPrimaryMaterialChange(PrimaryMaterial);
				}
				return PrimaryMaterial; 
			}
			set { 
				// The event fires before the field is written, so a handler that reads the
				// property back still sees the old value. It fires only for a non-null value;
				// assigning null stores null silently, and the next read substitutes the default.
				if (OnPrimaryMaterialChange != null && value != null)
					OnPrimaryMaterialChange(value);
				PrimaryMaterial = value;
			}
		}
		[UnityEngine.SerializeField]
		public Items.Data SecondaryMaterial_Siding;
		[DoNotSerialize]
		public Items.Data r_SecondaryMaterial_Siding
		{
			get 
			{
				if (SecondaryMaterial_Siding == null || SecondaryMaterial_Siding.Key <= 0)
				{
					// Falls back to whichever siding is currently selected rather than a fixed
					// default, so the substituted material depends on the selection at the time of
					// the read.
					SecondaryMaterial_Siding = Design.Instance.Materials.SelectedSiding;
					if (OnSecondaryMaterialSidingChange != null)
						OnSecondaryMaterialSidingChange(SecondaryMaterial_Siding);
				}
				return SecondaryMaterial_Siding; 
			}
			set {
				if (OnSecondaryMaterialSidingChange != null && value != null)
					OnSecondaryMaterialSidingChange(value);
				SecondaryMaterial_Siding = value;
			}
		}
		[UnityEngine.SerializeField]
		public Items.Data SecondaryMaterial_Flooring;
		[DoNotSerialize]
		public Items.Data r_SecondaryMaterial_Flooring
		{
			get{ 
				if (SecondaryMaterial_Flooring == null || SecondaryMaterial_Flooring.Key <= 0)
				{
					// Like the siding fallback, this depends on the flooring selected at the time
					// of the read.
					SecondaryMaterial_Flooring = Design.Instance.Materials.SelectedFlooring;
					if (OnSecondaryMaterialFlooringChange != null)
						OnSecondaryMaterialFlooringChange(SecondaryMaterial_Flooring);
				}
				return SecondaryMaterial_Flooring; 
			}
			set {
				if (OnSecondaryMaterialFlooringChange != null && value != null)
					OnSecondaryMaterialFlooringChange(value);
				SecondaryMaterial_Flooring = value;
			}
		}
		[UnityEngine.SerializeField]
		public Items.Data ParapetMaterial;
		[DoNotSerialize]
		public Items.Data r_ParapetMaterial
		{
			get{
				if (ParapetMaterial == null || ParapetMaterial.Key <= 0)
				{
					ParapetMaterial = Design.Instance.Materials.SelectedFlooring;
					if (OnParapetMaterialChange != null)
						OnParapetMaterialChange(ParapetMaterial);
				}
				return ParapetMaterial; 
			}
			set {
				if (OnParapetMaterialChange != null && value != null)
					OnParapetMaterialChange(value);
				ParapetMaterial = value;
			}
		}
		[UnityEngine.SerializeField]
		public Items.Data DormerWindowMaterial;
		[DoNotSerialize]
		public Items.Data r_DormerWindowMaterial
		{
			get{
				if (DormerWindowMaterial == null || DormerWindowMaterial.Key <= 0)
				{
					// Unlike the siding-based dormer material, the window falls back to a fixed
					// default.
					DormerWindowMaterial = Design.Instance.Materials.DefaultDormer_Material;
					if (OnDormerWindowMaterialChange != null)
						OnDormerWindowMaterialChange(DormerWindowMaterial);
				}
				return DormerWindowMaterial; 
			}
			set {
				if (OnDormerWindowMaterialChange != null && value != null)
					OnDormerWindowMaterialChange(value);
				DormerWindowMaterial = value;
			}
		}
		[UnityEngine.SerializeField]
		public Items.Data DormerSidingMaterial;
		[DoNotSerialize]
		public Items.Data r_DormerSidingMaterial
		{
			get{ 
				if (DormerSidingMaterial == null || DormerSidingMaterial.Key <= 0)
				{
					DormerSidingMaterial = Design.Instance.Materials.SelectedSiding;
					if (OnDormerSidingMaterialChange != null)
						OnDormerSidingMaterialChange(DormerSidingMaterial);
				}
				return DormerSidingMaterial; 
			}
			set {
				if (OnDormerSidingMaterialChange != null && value != null)
					OnDormerSidingMaterialChange(value);
				DormerSidingMaterial = value;
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const int MinimumNumberOfTeeth = 2;
		[DoNotSerialize]
		[XmlIgnore]
		private const int MaximumNumberOfTeeth = 20;
		[UnityEngine.SerializeField]
		public int NumberOfTeeth = 2;
		[DoNotSerialize]
		public int r_NumberOfTeeth
		{
			get { return NumberOfTeeth; }
			// Clamps to a whole count from 2 to 20.
			set { NumberOfTeeth = Mathf.Clamp(value,
					MinimumNumberOfTeeth,
					MaximumNumberOfTeeth);
			}
		}
		[DoNotSerialize]
		public float r_NumberOfTeethValue
		{
			// The int overload divides in floating point; 11 teeth gives (11 - 2) / (20 - 2) =
			// 0.5.
			get { return GetSliderValue(NumberOfTeeth,
					MinimumNumberOfTeeth,
					MaximumNumberOfTeeth);
			}
			// Converts back with rounding: 0.5 gives RoundToInt(18 * 0.5 + 2) = 11.
			set { NumberOfTeeth = GetValueFromSlider(value,
					MinimumNumberOfTeeth,
					MaximumNumberOfTeeth);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const int MinimumNumberOfSegments = 2;
		[DoNotSerialize]
		[XmlIgnore]
		private const int MaximumNumberOfSegments = 20;
		[UnityEngine.SerializeField]
		public int NumberOfSegments = 2;
		[DoNotSerialize]
		public int r_NumberOfSegments
		{
			get { return NumberOfSegments; }
			set { NumberOfSegments = Mathf.Clamp(value,
					MinimumNumberOfSegments,
					MaximumNumberOfSegments);
			}
		}
		[DoNotSerialize]
		public float r_NumberOfSegmentsValue
		{
			// Same 2..20 range and conversions as the tooth count.
			get { return GetSliderValue(NumberOfSegments,
					MinimumNumberOfSegments,
					MaximumNumberOfSegments);
			}
			set { NumberOfSegments = GetValueFromSlider(value,
					MinimumNumberOfSegments,
					MaximumNumberOfSegments);
			}
		}

		[UnityEngine.SerializeField]
		public bool UseParapets;
		[DoNotSerialize]
		public bool r_UseParapets
		{
			get { return UseParapets; }
			set { UseParapets = value; }
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumParapetHeight = 0.1f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumParapetHeight = 2f;
		[UnityEngine.SerializeField]
		public float ParapetHeight = 0.5f;
		[DoNotSerialize]
		public float r_ParapetHeight
		{
			get { return ParapetHeight; }
			set { ParapetHeight = Mathf.Clamp(value,
					MinimumParapetHeight,
					MaximumParapetHeight);
			}
		}
		[DoNotSerialize]
		public float r_ParapetHeightValue
		{
			// The default 0.5 maps to (0.5 - 0.1) / (2 - 0.1) ≈ 0.211.
			get { return GetSliderValue(ParapetHeight,
					MinimumParapetHeight,
					MaximumParapetHeight);
			}
			set { ParapetHeight = GetValueFromSlider(value,
					MinimumParapetHeight,
					MaximumParapetHeight);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private float MinimumParapetFrontDepth;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumParapetFrontDepth = 1f;
		[UnityEngine.SerializeField]
		public float ParapetFrontDepth;
		[DoNotSerialize]
		public float r_ParapetFrontDepth
		{
			get { return ParapetFrontDepth; }
			set { ParapetFrontDepth = Mathf.Clamp(value,
					MinimumParapetFrontDepth,
					MaximumParapetFrontDepth);
			}
		}
		[DoNotSerialize]
		public float r_ParapetFrontDepthValue
		{
			get { return GetSliderValue(ParapetFrontDepth,
					MinimumParapetFrontDepth,
					MaximumParapetFrontDepth);
			}
			set { ParapetFrontDepth = GetValueFromSlider(value,
					MinimumParapetFrontDepth,
					MaximumParapetFrontDepth);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumParapetBackDepth = 0f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumParapetBackDepth = 1f;
		[UnityEngine.SerializeField]
		public float ParapetBackDepth = 0.25f;
		[DoNotSerialize]
		public float r_ParapetBackDepth
		{
			get { return ParapetBackDepth; }
			set { ParapetBackDepth = Mathf.Clamp(value,
					MinimumParapetBackDepth,
					MaximumParapetBackDepth);
			}
		}
		[DoNotSerialize]
		public float r_ParapetBackDepthValue
		{
			// The range is 0..1, so the zero-minimum branch returns the depth unchanged: 0.25
			// stays 0.25.
			get { return GetSliderValue(ParapetBackDepth,
					MinimumParapetBackDepth,
					MaximumParapetBackDepth);
			}
			set { ParapetBackDepth = GetValueFromSlider(value,
					MinimumParapetBackDepth,
					MaximumParapetBackDepth);
			}
		}

		[UnityEngine.SerializeField]
		public bool UseDormers;
		[DoNotSerialize]
		public bool r_UseDormers
		{
			get { return UseDormers; }
			set { UseDormers = value; }
		}
		[DoNotSerialize]
		public bool AllowDormers()
		{
			// Dormers require both the flag and a MANSARD roof. With any other roof type,
			// UseDormers keeps its value but this method returns false.
			if (UseDormers && RoofType == RoofType.MANSARD)
				return true;
			return false;
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumDormerHeight = 0.25f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumDormerHeight = 2f;
		[UnityEngine.SerializeField]
		public float DormerHeight = 1.0f;
		[DoNotSerialize]
		public float r_DormerHeight
		{
			get { return DormerHeight; }
			set { DormerHeight = Mathf.Clamp(value,
					MinimumDormerHeight,
					MaximumDormerHeight);
			}
		}
		[DoNotSerialize]
		public float r_DormerHeightValue
		{
			// The default 1.0 maps to (1 - 0.25) / (2 - 0.25) ≈ 0.429.
			get { return GetSliderValue(DormerHeight,
					MinimumDormerHeight,
					MaximumDormerHeight);
			}
			set { DormerHeight = GetValueFromSlider(value,
					MinimumDormerHeight,
					MaximumDormerHeight);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumDormerHeightRatio = 0f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumDormerHeightRatio = 1f;
		[UnityEngine.SerializeField]
		public float DormerHeightRatio = 0.5f;
		[DoNotSerialize]
		public float r_DormerHeightRatio
		{
			get { return DormerHeightRatio; }
			set { DormerHeightRatio = Mathf.Clamp(value,
					MinimumDormerHeightRatio,
					MaximumDormerHeightRatio);
			}
		}
		[DoNotSerialize]
		public float r_DormerHeightRatioValue
		{
			// The range is 0..1, so the slider fraction and the ratio are the same number.
			get { return GetSliderValue(DormerHeightRatio,
					MinimumDormerHeightRatio,
					MaximumDormerHeightRatio);
			}
			set { DormerHeightRatio = GetValueFromSlider(value,
					MinimumDormerHeightRatio,
					MaximumDormerHeightRatio);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumDormerWidth = 0.25f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumDormerWidth = 1.5f;
		[UnityEngine.SerializeField]
		public float DormerWidth = 1f;
		[DoNotSerialize]
		public float r_DormerWidth
		{
			get { return DormerWidth; }
			set { DormerWidth = Mathf.Clamp(value,
					MinimumDormerWidth,
					MaximumDormerWidth);
			}
		}
		[DoNotSerialize]
		public float r_DormerWidthValue
		{
			// The default 1 maps to (1 - 0.25) / (1.5 - 0.25) = 0.6.
			get { return GetSliderValue(DormerWidth,
					MinimumDormerWidth,
					MaximumDormerWidth);
			}
			set { DormerWidth = GetValueFromSlider(value,
					MinimumDormerWidth,
					MaximumDormerWidth);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumDormerSpacing = 0f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumDormerSpacing = 2f;
		[UnityEngine.SerializeField]
		public float DormerSpacing = 0.25f;
		[DoNotSerialize]
		public float r_DormerSpacing
		{
			get { return DormerSpacing; }
			set { DormerSpacing = Mathf.Clamp(value,
					MinimumDormerSpacing,
					MaximumDormerSpacing);
			}
		}
		[DoNotSerialize]
		public float r_DormerSpacingValue
		{
			// The zero-minimum branch gives 0.25 / 2 = 0.125 for the default spacing.
			get { return GetSliderValue(DormerSpacing,
					MinimumDormerSpacing,
					MaximumDormerSpacing);
			}
			set { DormerSpacing = GetValueFromSlider(value,
					MinimumDormerSpacing,
					MaximumDormerSpacing);
			}
		}

		[DoNotSerialize]
		[XmlIgnore]
		private const float MinimumDormerRoofHeight = 0.025f;
		[DoNotSerialize]
		[XmlIgnore]
		private const float MaximumDormerRoofHeight = 0.975f;
		[UnityEngine.SerializeField]
		public float DormerRoofHeight = 0.75f;
		[DoNotSerialize]
		public float r_DormerRoofHeight
		{
			get { return DormerRoofHeight; }
			set { DormerRoofHeight = Mathf.Clamp(value,
					MinimumDormerRoofHeight,
					MaximumDormerRoofHeight);
			}
		}
		[DoNotSerialize]
		public float r_DormerRoofHeightValue
		{
			// The default 0.75 maps to (0.75 - 0.025) / (0.975 - 0.025) ≈ 0.763.
			get { return GetSliderValue(DormerRoofHeight,
					MinimumDormerRoofHeight,
					MaximumDormerRoofHeight);
			}
			set { DormerRoofHeight = GetValueFromSlider(value,
					MinimumDormerRoofHeight,
					MaximumDormerRoofHeight);
			}
		}

		#region SLIDER METHODS

		/// <summary>
		/// Maps the value linearly so that minimum gives 0 and maximum gives 1. The
		/// negative-minimum branch is (value - minimum) / (maximum - minimum) written with
		/// |minimum|: for a range of -1..1, a value of 0 gives 1 / 2 = 0.5. The zero branch is the
		/// same formula with minimum 0. No clamping is applied, so a value outside the range yields
		/// a fraction outside 0..1.
		/// </summary>
		private float GetSliderValue(float value, float minimum, float maximum)
		{
			// this is set up for 'negative' depths.
			if (minimum < 0)
			{
				float minAbs = Mathf.Abs(minimum);
				return (value + minAbs) / (minAbs + maximum);
			}
			else if (minimum > 0)
			{
				return (value - minimum) / (maximum - minimum);
			}
			else
			{
				return value / maximum;
			}
		}

		/// <summary>
		/// Casts to float before dividing so integer division does not truncate; direction 2 of
		/// 0..3 gives 0.667 rather than 0.
		/// </summary>
		private float GetSliderValue(int value, int minimum, int maximum)
		{
			// this is set up for 'negative' depths.
			if (minimum < 0)
			{
				int minAbs = Mathf.Abs(minimum);
				return ((float)value + (float)minAbs) / ((float)minAbs + (float)maximum);
			}
			else if (minimum > 0)
			{
				return ((float)value - (float)minimum) / ((float)maximum - (float)minimum);
			}
			else
			{
				return ((float)value * 1f) / ((float)maximum * 1f);
			}
		}

		/// <summary>
		/// Inverse of GetSliderValue, computing minimum + fraction * (maximum - minimum) for each
		/// sign of minimum: -1..1 with 0.5 gives 2 * 0.5 - 1 = 0. Results are not clamped here.
		/// </summary>
		private float GetValueFromSlider(float value, float minimum, float maximum)
		{
			if (minimum < 0)
			{
				return (Mathf.Abs(minimum) + maximum) * value + minimum;
			}
			else if (minimum > 0)
			{
				return (maximum - minimum) * value + minimum;
			}
			else
			{
				return maximum * value;
			}
		}

		/// <summary>
		/// Same mapping as the float version, then rounded to the nearest whole number: fraction
		/// 0.4 on 0..3 gives 1.2, returned as 1.
		/// </summary>
		private int GetValueFromSlider(float value, int minimum, int maximum)
		{
			if (minimum < 0)
			{
				return Mathf.RoundToInt((Mathf.Abs(minimum) + maximum) * value + minimum);
			}
			else if (minimum > 0)
			{
				return Mathf.RoundToInt((maximum - minimum) * value + minimum);
			}
			else
			{
				return Mathf.RoundToInt(maximum * value);
			}
		}
		#endregion SLIDER METHODS

		/// <summary>
		/// Copies every setting from data. RoofType is copied straight across, and the rest go
		/// through the r_ properties, so numeric values are clamped again to this class's ranges
		/// even if data's fields were written directly. Passing null throws NullReferenceException
		/// at the first access.
		/// </summary>
		public void SetData(Data data)
		{
			//empty object to parse data into serializable things
			RoofType = data.RoofType;
			r_RoofHeight = data.r_RoofHeight;
			r_BaseDepth = data.r_BaseDepth;
			r_TopDepth = data.r_TopDepth;
			r_RoofDirection = data.r_RoofDirection;
			r_NumberOfTeeth = data.r_NumberOfTeeth;
			r_NumberOfSegments = data.r_NumberOfSegments;
			r_UseParapets = data.r_UseParapets;
			r_ParapetHeight = data.r_ParapetHeight;
			r_ParapetFrontDepth = data.r_ParapetFrontDepth;
			r_ParapetBackDepth = data.r_ParapetBackDepth;
			r_UseDormers = data.r_UseDormers;
			r_DormerHeight = data.r_DormerHeight;
			r_DormerHeightRatio = data.r_DormerHeightRatio;
			r_DormerWidth = data.r_DormerWidth;
			r_DormerSpacing = data.r_DormerSpacing;
			r_DormerRoofHeight = data.r_DormerRoofHeight;
			// Materials are read through data's r_ getters, which first store a default on data
			// itself for any unset material and raise its event. They are then written through
			// this instance's setters, which raise the same static event again for each non-null
			// material.
			r_PrimaryMaterial = data.r_PrimaryMaterial;
			r_SecondaryMaterial_Siding = data.r_SecondaryMaterial_Siding;
			r_SecondaryMaterial_Flooring = data.r_SecondaryMaterial_Flooring;
			r_ParapetMaterial = data.r_ParapetMaterial;
			r_DormerWindowMaterial = data.r_DormerWindowMaterial;
			r_DormerSidingMaterial = data.r_DormerSidingMaterial;
		}
	}
}
