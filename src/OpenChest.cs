using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A chest is opened by a trigger tagged "Weapon". It plays a sound, gives a key and coins, and
/// destroys itself after 2 s.
/// </summary>
public class OpenChest : MonoBehaviour
{
    private Rigidbody rb;
    [SerializeField] private GameObject chestLid;
    [SerializeField] private float openAngle = -60f; // The angle to open the chest lid
    [SerializeField] private float openSpeed = 2f; // Speed of opening
    private bool isOpening = false;
    private Quaternion initialRotation;
    [SerializeField] private PlayerInventory playerInventory;
    private Quaternion targetRotation;
    private Collider chestCollider;
    [SerializeField] private GameObject keyMiniMap;
    [SerializeField] private ParticleSystem coinParticles;
    private int randomMoneyAmount;
    [SerializeField] private AudioSource audioSource;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        chestCollider = GetComponent<Collider>();
        if (chestLid != null)
        {
            initialRotation = chestLid.transform.rotation;
            // Open pose is the start pose rotated openAngle about the lid's local x axis.
            targetRotation = initialRotation * Quaternion.Euler(openAngle, 0, 0);
        }
    }
    void OnTriggerEnter(Collider other)
    {
            // Check if the player's weapon has hit the chest
            if (other.CompareTag("Weapon"))
            {
                audioSource.Play();
                // Open the chest by allowing the Rigidbody to move
                rb.isKinematic = false;
                Vector3 randomLidForce = new Vector3(Random.Range(-1f, 1f), 1f, Random.Range(-1f, 1f));
                rb.AddForce(randomLidForce, ForceMode.Impulse);

                // Disabling the trigger stops a second hit from giving another key and more money.
                chestCollider.enabled = false;

                // Rotate the lid to its open state (if chestLid is set)
                if (chestLid != null)
                {
                // The key and money are only given when chestLid is set.
                isOpening = true;
                // Collect the key
                playerInventory.CollectKey();    

                // Add some random money
                randomMoneyAmount = Random.Range(10, 100);
                PlayerPrefs.SetInt("Money", PlayerPrefs.GetInt("Money") + randomMoneyAmount);
                Debug.Log("Key collected!" + playerInventory.keysCollected + " Money: " + PlayerPrefs.GetInt("Money"));
                }

                // Started after the money is drawn, as its first part sets the coin burst from it.
                StartCoroutine(DestroyLock());
            }
    }
    void Update()
    {
        if (isOpening && chestLid != null)
        {
            // Smoothly rotate the lid to its open position
            chestLid.transform.rotation = Quaternion.Lerp(chestLid.transform.rotation, targetRotation, Time.deltaTime * openSpeed);
        }
    }

    IEnumerator DestroyLock(){
        // Wait for a short delay before destroying the chest
        ParticleSystem.EmissionModule emission = coinParticles.emission;
        emission.rateOverTime = randomMoneyAmount + 10;
        coinParticles.Play();

        yield return new WaitForSeconds(2);
        Destroy(this.gameObject);
        // The chest's minimap marker goes away together with the chest.
        Destroy(keyMiniMap);
    }
}
