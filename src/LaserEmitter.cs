using UnityEngine;

public class LaserEmitter : MonoBehaviour
{
	public bool powered = true;
	
	internal Vector3 laserOrigin;
	
	internal Transform laser;
	
    void Start()
    {
		laser = transform.Find("Laser");
    }

    void Update()
    {
		laserOrigin = transform.Find("LaserOrigin").position;

		/* Raycast to find out when to stop the laser's drawing */
		LayerMask excl = ~(LayerMask.GetMask("Laser") | LayerMask.GetMask("Friendly") | LayerMask.GetMask("Enemy"));
		// Two rays 0.3 units either side of the origin; the beam stops at the nearer hit, or at
		// the only one. Laser, Friendly and Enemy layers are ignored.
		RaycastHit2D h = Physics2D.Raycast(laserOrigin - 0.3f * transform.right, transform.up,
				   float.PositiveInfinity,
				   excl);
		RaycastHit2D h2 = Physics2D.Raycast(laserOrigin + 0.3f * transform.right, transform.up,
				   float.PositiveInfinity,
				   excl);
		float lasert = !h ? h2.distance : !h2 ? h.distance : Mathf.Min(h.distance, h2.distance);

        Debug.DrawRay(laserOrigin, transform.up * lasert);
		
		// Divided by the emitter's y scale so the world length matches: 6 units at scale 2 gives
		// 3.
		laser.localScale = new Vector3(1f, lasert / transform.localScale.y, 1f);
    }
}
