using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Boss AI. It roams until the player is seen within 2 units and inside the vision cone, then
/// chases. Nothing in this class ever clears isChasingPlayer.
/// </summary>
public class BossBehaviour : MonoBehaviour
{
    public Transform player; // Reference to the player's transform
    private NavMeshAgent navMeshAgent; // This will be the agent that follows the player
    private bool isChasingPlayer = false; // Flag to track if the enemy is chasing the player
    [SerializeField] private GameObject enemy; // The enemy object
    private Animator animator; // The animator for the enemy
    private bool canAttack = true; // Flag to track if the enemy can attack the player
    [SerializeField] private GameObject orbPrefab; // The orb prefab to spawn
    [SerializeField] private GameObject orbPosition; // The position to spawn the orb
    [SerializeField] private GameObject ringPrefab; // The ring prefab to spawn
    private EnemyHealth enemyHealth; // The enemy health script

    void OnEnable(){
        enemy.SetActive(true); // Enable the enemy object when the script is enabled
    }

    void Start()
    {
        enemyHealth = GetComponent<EnemyHealth>(); // Get the enemy health script
        navMeshAgent = GetComponent<NavMeshAgent>(); // Get the NavMeshAgent component
        animator = GetComponent<Animator>(); // Get the Animator component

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
        float detectionRadius = 2f; // Set the radius within which the enemy can detect the player
        // Vector3.Angle returns 0 to 180 degrees, so 90 accepts anything in the front half.
        float visionAngle = 90f; // Set the vision cone angle

        // Check if the player is within the detection radius
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, detectionRadius);
        // Detection is by collider, so the "Player" tag must be on a GameObject that owns a
        // collider.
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
            // Speed is written every frame, so inspector values on the agent are overridden.
            navMeshAgent.speed = 0.6f; // Set the speed for chasing
            navMeshAgent.SetDestination(player.position); // Set the destination to the player's position

            // The attack range of 3 is wider than the detection radius of 2, so a boss that spots
            // the player usually starts attacking at once.
            if (Vector3.Distance(transform.position, player.position) < 3f)
            {
                navMeshAgent.isStopped = true; // Stop the NavMeshAgent when close to the player
                animator.SetBool("chasing", false); // Stop the chasing animation

                // Make the enemy face the player
                Vector3 directionToPlayer = (player.position - transform.position).normalized;
                // Y is zeroed so the boss turns only about the vertical axis.
                Quaternion lookRotation = Quaternion.LookRotation(new Vector3(directionToPlayer.x, 0, directionToPlayer.z)); // Calculate the look rotation
                // t = deltaTime * 5 closes about 8% of the remaining angle per frame at 60 fps.
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * 5f); // Smoothly rotate the enemy to face the player
                
                // Attack the player here
                if (canAttack == true){
                    // Do the attack animation
                    canAttack = false; // Set the flag to false to prevent multiple attacks at once
                    // Random 2/3 chance to spawn ring attack or orb attack
                    int random = Random.Range(0, 3);

                    // The ring attack is only possible at 5 health or less. Above that, every
                    // attack is the basic one.
                    if(enemyHealth.currentHealth <= 5){
                        if(random == 0 || random == 1){
                            animator.SetTrigger("ringAttack"); // Trigger the attack animation
                            StartCoroutine(attackCooldown(5)); // Start the attack cooldown
                            // Returning here stops the basic attack from also firing on the same
                            // frame.
                            return; // Exit the update method
                        }
                    }

                    animator.SetTrigger("attackPlayer"); // Trigger the attack animation
                    StartCoroutine(attackCooldown(3)); // Start the attack cooldown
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

    /// <summary>
    /// canAttack stays false until this wait ends: 5 s after a ring attack, 3 s after a basic one.
    /// </summary>
    IEnumerator attackCooldown(int attackCooldownTime){
        // Add a cooldown to the attack
        yield return new WaitForSeconds(attackCooldownTime); // Wait for the cooldown time
        canAttack = true; // Reset the flag to allow attacking again
    }

    /// <summary>
    /// Force is aimed from the boss's own position, not from orbPosition. The orb prefab must carry
    /// a Rigidbody, and the orb is destroyed after 2 s whether it hits or not.
    /// </summary>
    public void attackOrb(){
        // Instantiate the orb prefab at the specified position

        // Spawn the orb in frontof the position of the enemy
        GameObject orb = Instantiate(orbPrefab, orbPosition.transform.position, Quaternion.identity);

        // Set the direction of the orb towards the player
        orb.GetComponent<Rigidbody>().AddForce((player.position - transform.position).normalized * 1f, ForceMode.Impulse);

        // Destroy the orb after 2 seconds
        Destroy(orb, 2f);
    }

    /// <summary>
    /// Picks a new point only once the current one is almost reached. Targets lie within one unit,
    /// so roaming is short hops.
    /// </summary>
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
}
