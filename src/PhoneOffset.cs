/*
 * Stores an offset and destroys this component on its first Start.
 */
using UnityEngine;

public class PhoneOffset : MonoBehaviour
{
    public Vector2 offset;

    void Start()
    {
        Destroy(this);
    }
}
