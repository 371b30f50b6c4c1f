/*
 * Adds a float Range that scales NextDouble onto minValue..maxValue; for example, 2..4 with 0.25
 * gives 2.5.
 */
using System;
using UnityEngine;

namespace BrameRel{
	
	public class Random : System.Random
	{
		public Random( int Seed ) : base( Seed )
		{
		}
		
		public virtual float Range( float minValue, float maxValue )
		{
			double range = (double)maxValue - minValue;
			
			double randValue = ( NextDouble() * range ) + minValue;
			return (float)randValue;
		}
		
	}
}
