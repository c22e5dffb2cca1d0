using UnityEngine;

public class Rotator : MonoBehaviour
{
    [SerializeField] private float rotateSpeed = 10f; // Speed at which the object orbits
    [SerializeField] private Vector3 pivotPoint = Vector3.zero; // The point around which the object orbits
    [SerializeField] private Vector3 lookAtPoint = Vector3.zero; // The point to look at
    [SerializeField] private float orbitRadius = 5f; // Distance from the pivot point

    /// <summary>
    /// Radians, because Mathf.Cos and Mathf.Sin take radians. A rotateSpeed of 10 is about 1.6
    /// orbits per second.
    /// </summary>
    private float angle = 0f; // Stores the current rotation angle around the pivot

    void Update()
    {
        // Increment the angle over time
        angle += rotateSpeed * Time.deltaTime;

        // Calculate the new position
        float x = pivotPoint.x + Mathf.Cos(angle) * orbitRadius;
        float z = pivotPoint.z + Mathf.Sin(angle) * orbitRadius;

        // Apply the new position while keeping the y-axis fixed
        transform.position = new Vector3(x, transform.position.y, z);

        // Make the object always look at the target point
        transform.LookAt(lookAtPoint);
    }
}
