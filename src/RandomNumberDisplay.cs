/*
 * Writes "Seed:" followed by PlayerInventory.randomNumber into this object's TextMeshProUGUI once,
 * at start.
 */
using TMPro;
using UnityEngine;

public class RandomNumberDisplay : MonoBehaviour
{
    [SerializeField] PlayerInventory playerInventory;
    TextMeshProUGUI text;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        text.text = "Seed:" + playerInventory.randomNumber;
    }
}
