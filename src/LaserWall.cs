using UnityEngine;

/// <summary>
/// The damage trigger follows LaserOn and LaserOff, which are not called in this class, presumably
/// from animation events; PowerOn and PowerOff only drive the Animator.
/// </summary>
public class LaserWall : MonoBehaviour
{
    // Start is called before the first frame update
    public GameObject damageTrigger;
    void Start()
    {
        
    }

    public void PowerOn()
    {
        GetComponent<Animator>().SetBool("powered", true);
        // The trigger is set along with the bool, so the power-on transition fires even if the
        // bool was already true.
        GetComponent<Animator>().SetTrigger("PoweredTrigger");
    }

    public void PowerOff()
    {
        GetComponent<Animator>().SetBool("powered", false);
    }

    void LaserOn()
    {
        damageTrigger.SetActive(true);
        Debug.Log("On");
    }
    
    void LaserOff()
    {
        damageTrigger.SetActive(false);
        Debug.Log("Off");
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
