/*
 * A ScriptableObject asset that components share by reference, holding key progress, player stats,
 * weapon type, the boss-killed flag and sound clip lists. Other scripts read and write its public
 * fields directly. Because an asset keeps its values across scene loads, those scripts reset
 * fields such as keysCollected, currentHealth and bossKilled themselves.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerInventory", menuName = "Scriptable Objects/PlayerInventory")]
public class PlayerInventory : ScriptableObject
{
    public enum WeaponType
    {
        Sword,
        Axe
    }

    [Header("Keys")]
    public int keysCollected = 0;
    public int maxKeys = 4;
    /// <summary>
    /// RandomNumberDisplay shows this value as the seed.
    /// </summary>
    public int randomNumber = 0;

    [Header("PlayerStats")]
    public float attackSpeed = 0.5f;
    public float currentHealth = 0f; 
    public float maxHealth = 10f; 
    public WeaponType weaponType = WeaponType.Sword;
    public bool bossKilled;

    [Header("SkeletonSounds")]
    public List<AudioClip> skeletonFootstepSounds = new List<AudioClip>();
    public List<AudioClip> skeletonAttackSounds = new List<AudioClip>();
    public List<AudioClip> skeletonDeathSounds = new List<AudioClip>();
    public List<AudioClip> skeletonHurtSounds = new List<AudioClip>();

    [Header("PlayerSounds")]
    public List<AudioClip> playerFootstepSounds = new List<AudioClip>();
    public AudioClip playerJumpSoundUp;
    public AudioClip playerJumpSoundDown;
    public List<AudioClip> playerDeathSounds = new List<AudioClip>();
    public List<AudioClip> playerHurtSounds = new List<AudioClip>();
    public List<AudioClip> playerSwordSounds = new List<AudioClip>();
    public List<AudioClip> playerAxeSounds = new List<AudioClip>();

    /// <summary>
    /// This is true only while keysCollected equals maxKeys exactly, for example 4 of 4. CollectKey
    /// adds without a cap.
    /// </summary>
    public bool hasAllKeys => keysCollected == maxKeys;

    public void CollectKey()
    {
        keysCollected++;
    }
}
