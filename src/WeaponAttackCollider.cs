/*
 * A trigger on a weapon that deals weaponDMG to whatever it enters. Player weapons hit Enemy and
 * Boss targets through EnemyHealth, and other weapons hit the Player through PlayerHealth. After a
 * hit, canDamage stays false for 0.4 seconds of scaled time, so further overlaps in that window
 * deal nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeaponAttackCollider : MonoBehaviour
{
    [SerializeField] int weaponDMG = 1;
    [SerializeField] bool isPlayerWeapon;
    private bool canDamage = true;
    string targetTag;
    string targetTag2;
    [SerializeField] PlayerInventory playerInventory;

    private void Start()
    {
        // The Boss tag is only checked for player weapons.
        targetTag2 = "Boss";
        if(isPlayerWeapon)
        {
            targetTag = "Enemy";
        }
        else
        {
            targetTag = "Player";
        }

    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(targetTag) && canDamage)
        {
            if (isPlayerWeapon)
            {
                other.GetComponent<EnemyHealth>().TakeDamage(weaponDMG);
            }
            else{
                Debug.Log("Player hit");
                other.GetComponent<PlayerHealth>().TakeDamage(weaponDMG);
            }
            // StartCoroutine runs ResetDamage up to its first yield at once, so canDamage is
            // already false when the Boss check below runs.
            StartCoroutine(ResetDamage());
        }
        // A player weapon damages a Boss through EnemyHealth too, sharing the same 0.4-second
        // cooldown.
        if (other.CompareTag(targetTag2) && canDamage && isPlayerWeapon)
        {
            other.GetComponent<EnemyHealth>().TakeDamage(weaponDMG);
            StartCoroutine(ResetDamage());
        }
    }
    private IEnumerator ResetDamage()
    {
        canDamage = false;
        yield return new WaitForSeconds(0.4f);
        canDamage = true;
    }
}
