/*
 * Eases this object each physics step toward the target's position plus a fixed offset using
 * SmoothDamp.
 */
using UnityEngine;

public class follow : MonoBehaviour
{
    [SerializeField] private Transform target;    
    public float smoothTime = 0.3f;
    
    private Vector3 offset = new Vector3(0, 0, -10f);
    /// <summary>
    /// SmoothDamp reads and updates this by ref, so it must persist between steps.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    
    // Start is called before the first frame update
    void Start()
    {
      
    }

    void FixedUpdate()
    {
        Vector3 newPosition = target.position + offset;
        transform.position = Vector3.SmoothDamp(transform.position, newPosition, ref velocity, smoothTime);
    }
}
