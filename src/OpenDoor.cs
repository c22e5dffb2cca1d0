/*
 * Each frame casts a ray from the centre of the main camera's view, up to maxRayDistance, and
 * reacts to the tag of whatever it hits: doors, weapons for sale, the exit and heal potions each
 * set the crosshair colour and a prompt, and pressing F runs the matching action. Opening a door
 * or the exit disables its collider, stores a target rotation and sets isOpening, so the last
 * block of Update swings that door a little every frame. A door also limits visible decorations to
 * its own room and activates enemies near it. The exit, only with all keys, switches to boss
 * music, activates the boss and destroys the remaining enemies.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.AI;

public class OpenDoor : MonoBehaviour
{
    [SerializeField] float openAngle = 90f;
    [SerializeField] float smoothSpeed = 2f;
    [SerializeField] float maxRayDistance = 3f;
    [SerializeField] RawImage crosshair;
    [SerializeField] TextMeshProUGUI interactText;
    [SerializeField] PlayerInventory playerInventory;
    [SerializeField] Generator3D generator3D;
    [SerializeField] AudioClip bossMusic;
    [SerializeField] AudioSource backgroundMusic;

    /// <summary>
    /// These three fields are shared by the F handlers and the swing step. Only one door swings at
    /// a time: a new F press replaces door and targetRotation.
    /// </summary>
    private Quaternion targetRotation;
    private bool isOpening = false;
    private GameObject door;

    private void Start()
    {
        // PlayerInventory is a ScriptableObject asset, so it keeps its values across scene loads;
        // the key count is reset here for each new run.
        playerInventory.keysCollected = 0;
    }

    void Update()
    {
        // Viewport point (0.5, 0.5) is the screen centre, so the ray follows the crosshair.
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        if (Physics.Raycast(ray, out RaycastHit hit, maxRayDistance))
        {
            if (hit.collider.gameObject.CompareTag("Door"))
            {
                crosshair.color = Color.green;
                interactText.gameObject.SetActive(true);
                interactText.text = "Open (F)";

                if (Input.GetKeyDown(KeyCode.F))
                {
                    door = hit.collider.gameObject;
                    // parentDoor is used below to find which room's object list in
                    // generator3D.roomObjects holds this door.
                    GameObject parentDoor = door.GetComponent<DoorInfo>().parentDoor;
                    door.GetComponent<AudioSource>().Play();
                    // FindGameObjectsWithTag returns only active objects. All visible decorations
                    // are hidden first, and then only those of the matching room are shown again.
                    GameObject[] decorations = GameObject.FindGameObjectsWithTag("Deco");
                    // remove all decorations
                    foreach (GameObject deco in decorations)
                    {
                        deco.SetActive(false);
                    }

                    // add decorations of that room
                    foreach (var item in generator3D.roomObjects)
                    {
                        // Every room whose object list contains parentDoor has its decorations
                        // shown, so more than one room can match.
                        if (item.Value.Contains(parentDoor))
                        {
                            foreach(var decoration in item.Value)
                            {
                                // Only direct children tagged Deco are enabled; deeper descendants
                                // are not visited.
                                for (var i = 0; i < decoration.transform.childCount; i++)
                                {
                                    var child = decoration.transform.GetChild(i).gameObject;
                                    if(child.CompareTag("Deco"))
                                    {
                                        child.SetActive(true);
                                    }
                                }
                            }
                        }
                    }

                    // With the collider off, the ray passes through this door afterwards, so its
                    // prompt disappears and F cannot trigger it again.
                    door.GetComponent<Collider>().enabled = false;
                    // Multiplying on the right rotates about the door's own up axis: a door at yaw
                    // 0 with openAngle 90 targets yaw 90.
                    targetRotation = door.transform.rotation * Quaternion.Euler(0f, openAngle, 0f);

                    // checkForEnemiesInRadius reads the door field, so door must be assigned
                    // before this call.
                    checkForEnemiesInRadius();

                    isOpening = true;
                }
            }
            else if (hit.collider.gameObject.CompareTag("WeaponToBuy"))
            {
                crosshair.color = Color.yellow;
                interactText.gameObject.SetActive(true);
                interactText.text = "Buy (F) " + hit.collider.gameObject.GetComponent<BuyWeapon>().weaponCost;

                if (Input.GetKeyDown(KeyCode.F))
                {
                    hit.collider.gameObject.GetComponent<BuyWeapon>().OnBuyWeapon();
                }
            }
            else if(hit.collider.gameObject.CompareTag("Exit"))
            {
                crosshair.color = Color.red;
                interactText.gameObject.SetActive(true);
                interactText.text = "Open (F)";

                if (Input.GetKeyDown(KeyCode.F))
                {
                    //play boss music
                    if(playerInventory.hasAllKeys){
                        TransitionToBossMusic();
                        door = hit.collider.gameObject;
                        door.GetComponent<Collider>().enabled = false;
                        targetRotation = door.transform.rotation * Quaternion.Euler(0f, openAngle, 0f);

                        isOpening = true;

                        // This uses door's position for its boss search, so door is assigned
                        // first.
                        activeBossAndDisableEnemys();
                    }
                }
            }
            else if(hit.collider.gameObject.CompareTag("HealPotion"))
            {
                crosshair.color = Color.green;
                interactText.gameObject.SetActive(true);
                interactText.text = "Heal (F)";

                if (Input.GetKeyDown(KeyCode.F))
                {
                    // The sound plays from this object's AudioSource because the potion is
                    // destroyed in the same step.
                    gameObject.GetComponent<AudioSource>().Play();
                    playerInventory.currentHealth += 2f;
                    // Healing is capped at maxHealth: 9 + 2 = 11 becomes 10.
                    if(playerInventory.currentHealth > playerInventory.maxHealth)
                    {
                        playerInventory.currentHealth = playerInventory.maxHealth;
                    }
                    // Destroy the potion
                    Destroy(hit.collider.gameObject);
                }
            }
            else
            {
                crosshair.color = Color.white;
                interactText.gameObject.SetActive(false);
            }
        }
        else
        {
            crosshair.color = Color.white;
            interactText.gameObject.SetActive(false);
        }

        if (isOpening && door != null)
        {
            // Slerp with factor smoothSpeed * deltaTime covers a fraction of the remaining angle
            // each frame. At 60 fps with smoothSpeed 2, that is about 3.3 percent, so the door
            // eases out and never quite arrives without the snap below.
            door.transform.rotation = Quaternion.Slerp(door.transform.rotation, targetRotation, smoothSpeed * Time.deltaTime);

            if (Quaternion.Angle(door.transform.rotation, targetRotation) < 0.1f)
            {
                door.transform.rotation = targetRotation;
                isOpening = false;
            }
        }
    }

    private void TransitionToBossMusic()
    {
        backgroundMusic.Stop();
        backgroundMusic.clip = bossMusic;
        backgroundMusic.Play();
    }

    private void checkForEnemiesInRadius()
    {
        // Every collider tagged Enemy within 5 units of the door gets its NavMeshAgent,
        // EnemyBehaviour and Animator enabled.
        float radius = 5f;
        Collider[] colliders = Physics.OverlapSphere(door.transform.position, radius);
        foreach (var collider in colliders)
        {
            if (collider.CompareTag("Enemy"))
            {
                collider.GetComponent<NavMeshAgent>().enabled = true;
                collider.GetComponent<EnemyBehaviour>().enabled = true;
                collider.GetComponent<Animator>().enabled = true;
            }
        }
    }

    private void activeBossAndDisableEnemys()
    {
        // Bosses within 5 units of the exit are activated. Then every active object tagged Enemy
        // anywhere in the scene is destroyed.
        float radius = 5f;
        Collider[] colliders = Physics.OverlapSphere(door.transform.position, radius);
        foreach (var collider in colliders)
        {
           if (collider.CompareTag("Boss"))
           {
               collider.GetComponent<NavMeshAgent>().enabled = true;
               collider.GetComponent<BossBehaviour>().enabled = true;
           }
        }
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (var enemy in enemies)
        {
            Destroy(enemy);
        }
    }
}
