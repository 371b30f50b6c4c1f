namespace BrameRel.RaceTrack {
	/// <summary>
	/// Represents the surface properties of tarmac
	/// </summary>
	[System.Serializable]
	public struct TrackSurface {
		/// <summary>
		/// The drag to be applied to the vehicle when on this surface
		/// </summary>
		public float dragMultiplier;
		/// <summary>
		/// The friction that the wheels will experience when on this surface.
		/// </summary>
		public float frictionMultiplier;
		/// <summary>
		/// Damping applied to the wheels when they are spinning but not on this surface. ABS?
		/// </summary>
		public float wheelSpinDamping;
		/// <summary>
		/// How much bumps will affect this surface
		/// </summary>
		public float bumpiness;

		public override bool Equals (object obj)
		{
			// Equality is an exact float comparison per field, so values that differ only by
			// rounding are unequal.
			return obj is TrackSurface && this == (TrackSurface)obj;
		}
		public override int GetHashCode ()
		{
			// Equal fields give equal hashes, which keeps this consistent with ==.
			return (  this.dragMultiplier.GetHashCode()
			        ^ this.frictionMultiplier.GetHashCode()
			        ^ this.wheelSpinDamping.GetHashCode()
			        ^ this.bumpiness.GetHashCode() );
		}
		public static bool operator == (TrackSurface x, TrackSurface y)
		{
			return x.dragMultiplier == y.dragMultiplier
				&& x.frictionMultiplier == y.frictionMultiplier
				&& x.wheelSpinDamping == y.wheelSpinDamping 
				&& x.bumpiness == y.bumpiness;
		}
		public static bool operator != (TrackSurface x, TrackSurface y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Gets a new TrackSurface with default parameters
		/// </summary>
		/// <returns>A new TrackSurface.</returns>
		public static TrackSurface GetDefault() {
			// Neutral values: both multipliers are 1, and damping and bumpiness are zero.
			return new TrackSurface() {
				dragMultiplier = 1f,
				frictionMultiplier = 1f,
				wheelSpinDamping = 0f,
				bumpiness = 0f
			};
		}
	}
}
