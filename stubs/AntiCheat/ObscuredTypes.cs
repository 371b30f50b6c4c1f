// Stand-in for Anti-Cheat Toolkit's ObscuredInt and ObscuredBool (see README).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	// Holds the plain value; nothing is encrypted.
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// Serialized as the bare value, so scenes and prefabs hold it in the clear; Anti-Cheat
		/// Toolkit keeps it encrypted instead.
		/// </summary>
		[SerializeField] int hiddenValue;

		ObscuredInt(int value)
		{
			hiddenValue = value;
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.hiddenValue; }
		public bool Equals(ObscuredInt other) { return hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return obj is ObscuredInt o && Equals(o); }
		public override int GetHashCode() { return hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue.ToString(); }
	}

	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		[SerializeField] bool hiddenValue;

		ObscuredBool(bool value)
		{
			hiddenValue = value;
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.hiddenValue; }
		public bool Equals(ObscuredBool other) { return hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return obj is ObscuredBool o && Equals(o); }
		public override int GetHashCode() { return hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue.ToString(); }
	}
}
