namespace BrameRel.Environment
{
	public static class ClassificationUtil
	{
		// where a triangle lies against a plane
		public enum Classification
		{
			/// <summary>
			/// Front is 0, the value an unset field holds.
			/// </summary>
			Front,
			Back,
			Coplanar,
			Straddle
		}
	}
}
