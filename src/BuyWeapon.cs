using UnityEngine;

/// <summary>
/// Money is kept in PlayerPrefs under "Money", so it persists between sessions and is shared with
/// OpenChest and HUDHandler.
/// </summary>
public class BuyWeapon : MonoBehaviour
{
    [SerializeField] private int childNumber; // The index of the child to activate
    [SerializeField] public int weaponCost = 100; // The cost of the weapon
    [SerializeField] private PlayerInventory playerInventory; // The player's inventory script
    [SerializeField] private float attackSpeed; // The attack speed of the weapon
    [SerializeField] private PlayerInventory.WeaponType weaponType; // The type of weapon
    [SerializeField] private AudioSource audioSource; // The audio source for playing sounds
    [SerializeField] private AudioClip buySound; // The sound to play when buying the weapon
    [SerializeField] private AudioClip notEnoughMoneySound; // The sound to play when not enough money

    public void OnBuyWeapon(){
        // Check if the player has enough money to buy the weapon
        if (PlayerPrefs.GetInt("Money") >= weaponCost)
        {
            // Play the buy sound and deduct the cost from the player's money
            audioSource.clip = buySound;
            audioSource.Play();
            // Money is deducted before the weapon is swapped.
            PlayerPrefs.SetInt("Money", PlayerPrefs.GetInt("Money") - weaponCost);
            Debug.Log("Weapon bought! Money left: " + PlayerPrefs.GetInt("Money"));

            // Find the object with the tag "WeaponPosition"
            GameObject weaponHolder = GameObject.FindGameObjectWithTag("WeaponPosition");

            // Set the attack speed of the weapon
            playerInventory.attackSpeed = attackSpeed;
    
            // Deactivate all child objects of the weaponHolder
            foreach (Transform child in weaponHolder.transform)
            {
                child.gameObject.SetActive(false); // Deactivate each child object
            }

            // Activate the specific child object at the given index
            weaponHolder.transform.GetChild(childNumber).gameObject.SetActive(true); // Activate the specific child object

            // Set the weapon type
            playerInventory.weaponType = (weaponType);
            Debug.Log("Weapon type: " + playerInventory.weaponType);
        }
        else {
            audioSource.clip = notEnoughMoneySound;
            audioSource.Play();
            Debug.Log("Not enough money to buy the weapon!");
        }
    }
}
