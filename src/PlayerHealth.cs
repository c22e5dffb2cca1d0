/*
 * Keeps the player's health in the shared PlayerInventory asset. Start fills it to maxHealth, and
 * TakeDamage subtracts damage unless a 2-second invulnerability window is running. At zero or
 * below, the player dies: time slows to 0.1, the cursor is freed, the first child of the
 * DeathScreen object is shown, and after a short wait time stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    private bool isInvurnerable;
    [SerializeField] PlayerInventory playerInventory;
    [SerializeField] AudioSource audioSource;

    private void Start()
    {
        playerInventory.currentHealth = playerInventory.maxHealth;
    }

    public void TakeDamage(int damage)
    {
        // The hurt sound plays on every hit, including hits during invulnerability, because it
        // comes before the check. The int Random.Range excludes its upper bound, so any list index
        // can be picked.
        audioSource.clip = playerInventory.playerHurtSounds[Random.Range(0, playerInventory.playerHurtSounds.Count)];
        audioSource.Play();

        Debug.Log("Player took " + damage + " damage! Current health: " + playerInventory.currentHealth);
        if (isInvurnerable) return;

        playerInventory.currentHealth -= damage;
        isInvurnerable = true;
        StartCoroutine(Invurnerable());

        if (playerInventory.currentHealth <= 0f)
        {
            Die();
        }
    }

    private IEnumerator Invurnerable()
    {
        // WaitForSeconds uses scaled time, so this is 2 seconds of game time.
        yield return new WaitForSeconds(2f);
        isInvurnerable = false;
    }

    private void Die()
    {
        Time.timeScale = 0.1f;
        StartCoroutine(DeathScreenView());
        Debug.Log("Player died!");
        
    }

    private IEnumerator DeathScreenView()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        GameObject.FindGameObjectWithTag("DeathScreen").transform.GetChild(0).gameObject.SetActive(true);
        // At timeScale 0.1, this 0.1-second scaled wait lasts about one real second before time
        // freezes.
        yield return new WaitForSeconds(0.1f);
        Time.timeScale = 0f;
    }
}
