using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health for skeletons and the boss. At 0 or below it disables AI and animation, scatters body
/// parts, and destroys the object 0.7 s later.
/// </summary>
public class EnemyHealth : MonoBehaviour
{
    public int currentHealth = 0; // Current health of the enemy
    [SerializeField] private int maxHealth = 3; // Maximum health of the enemy
    [SerializeField] private List<GameObject> bodyParts; // List of body parts that are scattered when the enemy is defeated
    [SerializeField] private AudioSource audioSource; // Reference to the audio source component
    [SerializeField] private PlayerInventory playerInventory; // Reference to the player inventory component
    [SerializeField] private bool isBoos; // Flag to check if this is a boss enemy
    [SerializeField] private GameObject healPotion;

    void Start(){
        // Every EnemyHealth, boss or not, clears bossKilled when it starts.
        playerInventory.bossKilled = false;
        audioSource = GetComponent<AudioSource>();
        // BossBehaviour reads currentHealth and unlocks its ring attack at 5 or below.
        currentHealth = maxHealth; // Initialize the current health to the maximum health
    }
    // Method to handle the enemy taking damage
    public void TakeDamage(int damage)
    {
        // The body can still be hit in the 0.7 s before it is destroyed; those hits do nothing.
        if (currentHealth <= 0) return;
        // The killing hit also plays this sound, but the death sound replaces it on the same
        // source within the same call.
        playSound(playerInventory.skeletonHurtSounds[Random.Range(0, playerInventory.skeletonHurtSounds.Count)]);
        currentHealth -= damage;

        // Check if the enemy's health has dropped to 0 or below
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    void playSound(AudioClip sound)
    {
        audioSource.clip = sound;
        audioSource.pitch = Random.Range(0.8f, 1.2f);
        audioSource.Play();
    }

    // Method to handle the enemy's death
    private void Die()
    {
        // Disable the attached scripts (references to the components of the parent GameObject)
        EnemyBehaviour enemyBehaviorScript = GetComponent<EnemyBehaviour>();
        // The object must carry either EnemyBehaviour or BossBehaviour. With neither, the else
        // branch throws.
        if(enemyBehaviorScript != null){
            enemyBehaviorScript.enabled = false; // Disable the EnemyBehaviour script
        }
        else{
            BossBehaviour bossBehaviourScript = GetComponent<BossBehaviour>();
            bossBehaviourScript.enabled = false; // Disable the BossBehaviour script
        }

        Animator animatorScript = GetComponent<Animator>();
        // Turning the animator off freezes the pose, so the added Rigidbodies can move the parts.
        animatorScript.enabled = false; // Disable the Animator script

        UnityEngine.AI.NavMeshAgent navMeshAgentScript = GetComponent<UnityEngine.AI.NavMeshAgent>();
        navMeshAgentScript.enabled = false; // Disable the NavMeshAgent script


        // Spawn a drop to collect
        onDeathDestruction();    

        StartCoroutine(DestroyBodyParts());
        if (isBoos){
            playerInventory.bossKilled = true; // Set the boss killed flag in the player inventory
        }
        Debug.Log("Enemy died!"); // Debug log to indicate the enemy has died
    }

    void onDeathDestruction(){
        // Random chance to spawn a health potion
        if(!isBoos && Random.Range(0, 3) == 0){
            // Spawn a health potion at the enemy's position
            Instantiate(healPotion, new Vector3(transform.position.x, transform.position.y - 0.161467f, transform.position.z), Quaternion.identity);
        }

        // Add a Rigidbody without gravity to each body part
        foreach (GameObject bodyPart in bodyParts){
            // No gravity, so the parts drift from the impulses alone until the object is
            // destroyed.
            bodyPart.AddComponent<Rigidbody>(); // Add a Rigidbody component to each body part
            bodyPart.GetComponent<Rigidbody>().useGravity = false; // Disable gravity for each body part
        }


        // Find every Rigidbody component in the body parts and add force
        foreach (GameObject bodyPart in bodyParts)
        {
            bodyPart.GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(-1f,1f), Random.Range(-1f,1f), Random.Range(-1f,1f)) * 0.5f, ForceMode.Impulse); // Add force to each body part
            bodyPart.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-1f,1f), Random.Range(-1f,1f), Random.Range(-1f,1f)) * 0.5f, ForceMode.Impulse); // Add torque to each body part
            // This downward push is the only thing that makes parts sink, since gravity is off.
            bodyPart.GetComponent<Rigidbody>().AddForce(Vector3.down * 0.2f, ForceMode.Impulse); // Add downward force to each body part
        }
    }

    // Coroutine to destroy the enemy after a delay for animation purposes
    IEnumerator DestroyBodyParts()
    {
        // Play the death sound
        playSound(playerInventory.skeletonDeathSounds[Random.Range(0, playerInventory.skeletonDeathSounds.Count)]);
        // Wait for a short delay to allow the death animation to play
        yield return new WaitForSeconds(0.7f);

        // Destroy the enemy GameObject
        Destroy(this.gameObject);
    }

    
    public void Heal(int amount)
    {
        currentHealth += amount;
        if (currentHealth > maxHealth)
        {
            currentHealth = maxHealth; // Ensure health does not exceed maximum
        }
    }   
}
