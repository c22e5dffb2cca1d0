/*
 * Holds an Inspector-set link from this object to a door object.
 */
using UnityEngine;

public class DoorInfo : MonoBehaviour
{
    [SerializeField]
    public GameObject parentDoor;
}
