using UnityEngine;

/// <summary>
/// Spikes powered by the chip puzzle; the Animator plays them as LaserWall's.
/// </summary>
public class LaserSpike : MonoBehaviour
{
    public void PowerOn()
    {
        GetComponent<Animator>().SetBool("powered", true);
        GetComponent<Animator>().SetTrigger("PoweredTrigger");
    }
}
