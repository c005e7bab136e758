/*
 * Turns this object about its local Z axis by speed degrees per second.
 */
using UnityEngine;

public class Rotation : MonoBehaviour
{
    public float speed;
    private Transform _t;

    void Awake()
    {
        _t = transform;
    }

    void Update()
    {
        _t.Rotate(Vector3.forward, speed * Time.deltaTime);
    }
}
