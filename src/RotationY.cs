/*
 * Turns this object about its local Y axis, speed degrees per second.
 */
using UnityEngine;

public class RotationY : MonoBehaviour
{
    public float speed;
    private Transform _t;

    void Awake()
    {
        _t = transform;
    }

    void Update()
    {
        _t.Rotate(Vector3.up, speed * Time.deltaTime);
    }
}
