using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Skeleton AI. It roams until the player comes within 1 unit in front of it, then chases. Nothing
/// in this class ever clears isChasingPlayer.
/// </summary>
public class EnemyBehaviour : MonoBehaviour
{
    public Transform player; // Reference to the player's transform
    private NavMeshAgent navMeshAgent; // This will be the agent that follows the player
    private bool isChasingPlayer = false; // Flag to track if the enemy is chasing the player
    [SerializeField] private GameObject enemy; // The enemy object
    private Animator animator; // The animator for the enemy
    private bool canAttack = true; // Flag to track if the enemy can attack the player
    private AudioSource audioSource; // The audio source for playing sounds
    [SerializeField] private PlayerInventory playerInventory; // The player's inventory script

    void OnEnable(){
        enemy.SetActive(true); // Enable the enemy object when the script is enabled
    }

    void Start()
    {
        navMeshAgent = GetComponent<NavMeshAgent>(); // Get the NavMeshAgent component
        animator = GetComponent<Animator>(); // Get the Animator component
        audioSource = GetComponent<AudioSource>(); // Get the AudioSource component

        // Optionally, you can set the player transform manually here if not assigned in the inspector
        if (player == null)
        {
            // Find the player by tag (make sure your player object has the tag "Player")
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            if (playerObject != null)
            {
                player = playerObject.transform;
            }
        }
    }

    void Update()
    {
        // Check if the player is assigned
        if (player == null) return;

        // Raycast detection or Collider-based detection, or simple distance check
        // For simplicity, let's use distance check:
        float detectionRadius = 1f; // Set the radius within which the enemy can detect the player
        // This is a half-angle measured from forward, so the full cone is 80 degrees wide.
        float visionAngle = 40f; // Set the vision cone angle

        // Check if the player is within the detection radius
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, detectionRadius);
        foreach (var hitCollider in hitColliders)
        {
            if (hitCollider.CompareTag("Player"))
            {
                // Check if the player is within the vision cone
                Vector3 directionToPlayer = (hitCollider.transform.position - transform.position).normalized;
                if (Vector3.Angle(transform.forward, directionToPlayer) < visionAngle)
                {
                    animator.SetBool("walking", false);
                    animator.SetBool("chasing", true);
                    isChasingPlayer = true;
                    Debug.Log("Player detected in vision cone!"); // Debug message to indicate player detection
                }
            }
        }

        // If the player has been detected
        if (isChasingPlayer)
        {
            // Chase speed 0.6 against roam speed 0.2. Both are written every frame, overriding
            // agent settings.
            navMeshAgent.speed = 0.6f; // Set the speed for chasing
            navMeshAgent.SetDestination(player.position); // Set the destination to the player's position

            // The skeleton must get within 0.3 units to stop and attack. Detection happens at up
            // to 1 unit.
            if (Vector3.Distance(transform.position, player.position) < 0.3f)
            {
                // Paired with isStopped = false below, so the agent resumes as soon as the player
                // steps out of range.
                navMeshAgent.isStopped = true; // Stop the NavMeshAgent when close to the player
                animator.SetBool("chasing", false); // Stop the chasing animation

                // Make the enemy face the player
                Vector3 directionToPlayer = (player.position - transform.position).normalized;
                Quaternion lookRotation = Quaternion.LookRotation(new Vector3(directionToPlayer.x, 0, directionToPlayer.z)); // Calculate the look rotation
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * 5f); // Smoothly rotate the enemy to face the player
                
                // Attack the player here
                if (canAttack == true){
                    // Do the attack animation
                    canAttack = false; // Set the flag to false to prevent multiple attacks at once
                    // The coroutine yields before clearing canAttack, so attacks come at most once
                    // every 2 seconds.
                    StartCoroutine(attackCooldown()); // Start the attack cooldown
                    animator.SetTrigger("attackPlayer"); // Trigger the attack animation
                }

            }
            else
            {
                animator.SetBool("chasing", true); // Start the chasing animation
                navMeshAgent.isStopped = false;
            }
        }
        else {
            navMeshAgent.speed = 0.2f; // Set the speed for roaming
            animator.SetBool("chasing", false); // Stop the chasing animation
            animator.SetBool("walking", true); // Start the walking animation
            Roam(); // Move towards a random position
        }
    }

    IEnumerator attackCooldown(){
        // Add a cooldown to the attack
        yield return new WaitForSeconds(2); // Wait for 2 seconds
        canAttack = true; // Reset the flag to allow attacking again
    }
    void Roam()
    {
        // If the NavMeshAgent has reached its destination or doesn't have a path, pick a new random position to roam to
        if (!navMeshAgent.pathPending && navMeshAgent.remainingDistance < 0.5f)
        {
            // Generate a random position on the NavMesh
            Vector3 randomDirection = Random.insideUnitSphere + transform.position;
            NavMeshHit hit;
            // Snaps the random point to the NavMesh within a search radius of 1.
            NavMesh.SamplePosition(randomDirection, out hit, 1f, NavMesh.AllAreas);
            
            // Set the destination for the NavMeshAgent
            navMeshAgent.SetDestination(hit.position);
        }
    }

    public void playFootstep()
    {
        // These lists come from the player's inventory and are shared by every skeleton. Each must
        // hold at least one clip.
        audioSource.clip = playerInventory.skeletonFootstepSounds[Random.Range(0, playerInventory.skeletonFootstepSounds.Count)];
        audioSource.pitch = Random.Range(0.8f, 1.2f);
        audioSource.Play();
     }

    public void playAttackSound(){
        audioSource.clip = playerInventory.skeletonAttackSounds[Random.Range(0, playerInventory.skeletonAttackSounds.Count)];
        audioSource.pitch = Random.Range(0.8f, 1.2f);
        audioSource.Play();
    }
}
