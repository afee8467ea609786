/*
 * Pulls serge into a spiral animation around this object. Start gives serge's Rigidbody2D a
 * dynamic body with no gravity. Update first pushes it toward entryPoint, the outer end of the
 * spiral, and once serge is within 0.5 units it sets the transform directly, moving serge inward
 * along the spiral while rotating, stretching and shrinking it. A Player trigger destroys serge,
 * shows twinkle and the optional fade screen and sets sucked, after which Update returns early.
 */
using UnityEngine;

public class BlackHoleIn : MonoBehaviour
{
    public GameObject serge;
    public GameObject twinkle;
    public GameObject fadeScreen;

    public float attractionScale = 2f;
    public float spiralExtent = 6f * Mathf.PI; /* how much the spiral has to spiral */
    public float a = 0.45f;
    public float b = 0.01f;

    public float duration = 4f;
    public float speedFactor = 1.4f;
    public Vector2 stretch = new Vector2(-0.5f, 8f);

    public float startAngle = 0;
    
    public bool debug = true; /* debug the fibonacci spiral animation */

	private float timer;

	/* The position from which the spiral animation begins */
	private Vector3 entryPoint;

	/* entryPoint reached */
	private bool inSpiral;

	public bool sucked;

    private void DrawSpiral()
    {
        int iters = 400;
        float angle;
        
        Vector3 prevpos = Vector3.zero;
        for (int i = 0; i < iters; ++i)
        {
            // Samples the same angle range the animation covers, in 400 steps, as Scene-view line
            // segments.
            angle = startAngle + (1f * i / iters) * spiralExtent;
            Vector3 pos = FibonacciSpiral(angle);
            
            if (i > 0)
                Debug.DrawLine(transform.position + prevpos, transform.position + pos, Color.blue);
            
            prevpos = pos;
        }
    }

    private Vector3 FibonacciSpiral(float angle)
    {
        Vector3 val = Vector3.zero;
        
        // Radius is a·e^(b·angle): with the defaults, angle 0 gives 0.45 and angle 6π gives about
        // 0.45·e^0.19 ≈ 0.54, so the path closes in only slightly.
        val.x = a * Mathf.Exp(b * angle) * Mathf.Cos(angle);
        val.y = a * Mathf.Exp(b * angle) * Mathf.Sin(angle);
        
        return val;
    }

    void Start()
    {
		// With startAngle 0 and extent 6π, cos is 1 and sin 0, so the entry point lies about 0.54
		// units right of this object.
		entryPoint = FibonacciSpiral(startAngle + spiralExtent) + transform.position;

        serge.GetComponent<Rigidbody2D>().isKinematic = false;
        serge.GetComponent<Rigidbody2D>().gravityScale = 0;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            Destroy(serge);
            twinkle.SetActive(true);
            
		    if (fadeScreen)
            	fadeScreen.SetActive(true);
			sucked = true;
        }
    }

    void Update()
    {
        if (debug)
            DrawSpiral();
        
        if (!serge)
            return;
        
        if (!inSpiral)
        {
            if ((Vector3.Distance(serge.transform.position, entryPoint) < 0.5f))
            {
                inSpiral = true;
                return;
            }

            /* Attract Serge to the entry point of the spiral */
            Vector3 dir = entryPoint - serge.transform.position;
            // The force grows with distance, so serge is pulled harder from farther away.
            serge.GetComponent<Rigidbody2D>().AddForce(attractionScale * dir);
            
            return;
        }
        
        timer += Time.deltaTime;
        // Example: 2 s into a 4 s duration, t = 0.5^1.4 ≈ 0.38, so the angle is about 62% of the
        // extent and the scale factor is 0.62.
        float t = timer / duration;
        t = Mathf.Pow(t, speedFactor);
        
        /* will go from spiralExtent to 0 */
        float angle = startAngle + (1f - t) * spiralExtent;
        Vector3 pos = FibonacciSpiral(angle);

        // Adding 180 degrees to the polar angle turns serge's local x axis toward the spiral's
        // centre.
        serge.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg + 180);
        serge.transform.position = transform.position + pos;
        float newscale = 1f - t;
        /* add some stretch to make it funny (and more like a telescope) */
        serge.transform.localScale = new Vector3(1 + stretch.x * t, 1 + stretch.y * t, serge.transform.localScale.z) * newscale * 1f;
    }
}
