/*
 * Serializable course record with value equality: two instances are equal when name, mnemonic and
 * icon_colour all match. The hash combines the same three fields and skips nulls.
 */
using UnityEngine;


[System.Serializable]
public class HUB_Course  {

	public string name;
	public string mnemonic;
	public string icon_colour;

	public override int GetHashCode()
	{
		int hash = 17;
		hash *= 17;
		if (name != null)
			hash += name.GetHashCode();
		hash *= 17;
		if (mnemonic != null)
			hash += mnemonic.GetHashCode();
		hash *= 17;
		if (icon_colour != null)
			hash += icon_colour.GetHashCode();
		return hash;
	}

	public override bool Equals(object obj)
	{

		if (!(obj is HUB_Course))
			return false;
		HUB_Course other = obj as HUB_Course;
		if (this.name != other.name)
			return false;
		if (this.mnemonic != other.mnemonic)
			return false;
		if (this.icon_colour != other.icon_colour)
			return false;
		return true;
	}

	public static bool operator ==(HUB_Course x, HUB_Course y)
	{
		// Testing for null with ReferenceEquals first means a null left side neither throws nor
		// calls this operator again.
		if (ReferenceEquals(x, null))
			return ReferenceEquals(y, null);
		return x.Equals(y);
	}
	public static bool operator !=(HUB_Course x, HUB_Course y)
	{
		return !(x == y);
	}
}
