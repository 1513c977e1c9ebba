using System.Collections.Generic;
using UnityEngine;

class NavPoint
{
	public Vector3 position;
	public Vector3 tangent;
	
	public NavPoint(ref Vector3 a, ref Vector3 b)
	{
		position = a;
		// Unit direction toward b; if a and b coincide, Unity's normalized gives a zero vector.
		tangent = (b - a).normalized;
	}

	public NavPoint(Vector3 pos, Vector3 tan)
	{
		position = pos;
		tangent = tan;
	}
};

class Opponent
{
	public Transform vehicle;
	
	public Vector3 rel_vel;	// Velocity relative to this car
	public float side;		// Side of the car the opponent is on
	public float fwd; 		// Forward distance from the car
	
	public Opponent(Transform v)
	{
		vehicle = v;
	}
}

class OpponentComparer : IComparer<Opponent>
{
      /// <summary>
      /// Nearest first by absolute value, so an opponent behind ties with one equally far ahead.
      /// </summary>
      public int Compare(Opponent a, Opponent b)
	  {
	  	/* Sort by forward distance first */
	  	if (Mathf.Abs(a.fwd) > Mathf.Abs(b.fwd))
    	  return 1;
      	else if (Mathf.Abs(a.fwd) < Mathf.Abs(b.fwd))
    	  return -1;
  		/* Then by side distance */
	  	else if (Mathf.Abs(a.side) > Mathf.Abs(b.side))
    	  return 1;
      	else if (Mathf.Abs(a.side) < Mathf.Abs(b.side))
    	  return -1;	  
		else
          return 0;
      }
};
