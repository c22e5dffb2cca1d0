/*
 * Keeps the HUD in step with the inventory every frame: the health bars, the key icons and the
 * money stored in PlayerPrefs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDHandler : MonoBehaviour
{
    [SerializeField] private PlayerInventory playerInventory;
    [SerializeField] private Image totalHealthBar;
    [SerializeField] private Image currentHealthBar;
    [SerializeField] private List<GameObject> keys;
    [SerializeField] private  TextMeshProUGUI moneyText;
    [SerializeField] private  Color healthColorFull;
    [SerializeField] private  Color healthColorEmpty;

    void Start(){
        // Health is divided by 10, so a value of 10 fills the bar; a maxHealth of 6 gives 0.6.
        totalHealthBar.fillAmount = playerInventory.maxHealth/10f;
    }
    
    // Update is called once per frame
    void Update()
    {
        currentHealthBar.fillAmount = playerInventory.currentHealth/10f;
        currentHealthBar.color = Color.Lerp(healthColorEmpty, healthColorFull, playerInventory.currentHealth / playerInventory.maxHealth);

        // Switches on the first keysCollected icons but never hides any, and the list needs at
        // least as many entries as keys collected.
        for(int i = 0; i < playerInventory.keysCollected; i++){
            keys[i].SetActive(true);
        }

        moneyText.text = PlayerPrefs.GetInt("Money").ToString();
    }
}
