/*
 * Drives the player each LateUpdate: turns the body toward the camera's flattened forward, moves a
 * CharacterController relative to the camera, then runs the ground check, jump and gravity in that
 * order, since the jump reads the grounded flag the check just set. It plays footstep and landing
 * sounds, and starts weapon attack triggers behind a cooldown. Health, attack speed, weapon type
 * and every sound list are read from the shared PlayerInventory.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using static PlayerInventory;

public class CharacterMovement : MonoBehaviour
{
    [SerializeField] private float playerSpeed = 2.0f;
    [SerializeField] private float jumpHeight = 1.0f;
    [SerializeField] private float gravityValue = -9.81f;
    private CharacterController controller;
    private Vector3 playerVelocity;
    private bool groundedPlayer;

    private Transform cameraTransform;
    [SerializeField] private GameObject arm;
    [SerializeField] private LayerMask groundLayer;

    private Animator animator;
    [SerializeField] private PlayerInventory playerInventory;
    private AudioSource audioSource;
    private bool canAttack = true;
    [SerializeField] private WeaponType weaponType;
    [SerializeField] private AudioSource walkAudioSource;

    private bool jumped = false;

    [Header("Ground Check Settings")]
    [SerializeField] private float groundCheckRadius = 0.2f;
    [SerializeField] private float groundCheckDistance = 0.1f;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // Resets the inventory's attack speed and weapon type on start, overriding any value it
        // held before; a later purchase can change both again.
        playerInventory.attackSpeed = 0.5f;
        playerInventory.weaponType = weaponType;
        animator = GetComponent<Animator>();
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = false;
        controller = GetComponent<CharacterController>();
        cameraTransform = Camera.main.transform;
    }

    void LateUpdate()
    {

        // While dead the whole update is skipped, including gravity and input.
        if (playerInventory.currentHealth <= 0f)
        {
            return;
        }


        // Rotate player to face the target
        Vector3 faceDirection = cameraTransform.forward;
        faceDirection.y = 0;

        if (faceDirection != Vector3.zero)
        {
            // A factor of deltaTime times 15 eases the turn: at 60 fps each frame closes about a
            // quarter of the remaining angle.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(faceDirection), Time.deltaTime * 15f);
        }

        Vector3 move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        // The input is mapped onto the camera's axes and y is zeroed, so looking up or down only
        // shortens the step and never lifts the player.
        move = cameraTransform.forward * move.z + cameraTransform.right * move.x;
        move.y = 0f;

        controller.Move(move * Time.deltaTime * playerSpeed);

        //ground Check
        HandleGroundCheck();

        // jump effect if pressing space
        HandleJump();

        // Apply gravity
        HandleGravity();

        //play sound effect if moving
        if (move.magnitude > 0.1f && groundedPlayer)
        {
            if (!walkAudioSource.isPlaying)
            {
                // Random.Range with ints excludes the upper bound, so the index is always valid as
                // long as the list holds at least one clip.
                walkAudioSource.clip = playerInventory.playerFootstepSounds[Random.Range(0, playerInventory.playerFootstepSounds.Count)];
                walkAudioSource.pitch = Random.Range(0.8f, 1.2f);
                walkAudioSource.Play();
            }
        }
        if (Input.GetMouseButtonDown(0) && canAttack)
        {

            // Check Weapon Type
            switch (playerInventory.weaponType)
            {
                case WeaponType.Sword:
                    Debug.Log("AttackSword");
                    animator.SetTrigger("AttackSword");
                    break;
                case WeaponType.Axe:
                    Debug.Log("AttackAxe");
                    animator.SetTrigger("AttackAxe");
                    break;
            }

            // Starting the coroutine runs it up to its first yield at once, so canAttack is
            // already false when the next click arrives. Weapon types outside the switch trigger
            // no animation but still start the cooldown.
            StartCoroutine(ResetAttack());


        }
    }

    IEnumerator ResetAttack()
    {
        // Cooldown before player can attack again
        canAttack = false;
        Debug.Log("Attack" + playerInventory.attackSpeed);
        yield return new WaitForSeconds(playerInventory.attackSpeed);
        canAttack = true;
    }
    void HandleGroundCheck()
    {

        // Use CheckSphere for better ground detection
        Vector3 checkPosition = new Vector3(
            transform.position.x,
            transform.position.y - groundCheckDistance,
            transform.position.z
        );

        // Visualize ground check in the Scene view (optional)
        Debug.DrawRay(checkPosition, Vector3.down * groundCheckDistance, Color.red);

        // Check if the player is grounded
        groundedPlayer = Physics.CheckSphere(checkPosition, groundCheckRadius, groundLayer, QueryTriggerInteraction.Ignore);

        // Reset velocity when grounded
        if (groundedPlayer && playerVelocity.y < 0)
        {
            // A small negative speed instead of zero keeps the controller pressed onto the ground,
            // so the check does not flicker.
            playerVelocity.y = -2f; // Small downward force to keep grounded
        }

        // jumped is set only by HandleJump, so the landing sound plays once per jump and never
        // after a plain fall.
        if (jumped && groundedPlayer)
        {
            jumped = false;
            walkAudioSource.clip = playerInventory.playerJumpSoundDown;
            walkAudioSource.pitch = Random.Range(0.8f, 1.2f);
            walkAudioSource.Play();
        }

    }
    void HandleJump()
    {
        // Sound effect for jumping
        
        if (Input.GetButtonDown("Jump") && groundedPlayer)
        {
            jumped = true;
            walkAudioSource.pitch = Random.Range(0.8f, 1.2f);
            walkAudioSource.PlayOneShot(playerInventory.playerJumpSoundUp);

            // With the defaults, 1 × −0.7 × −9.81 = 6.867, giving an upward speed of about 2.62.
            playerVelocity.y = Mathf.Sqrt(jumpHeight * -0.7f * gravityValue);
        }
    }
    void HandleGravity()
    {
        playerVelocity.y += gravityValue * Time.deltaTime;
        controller.Move(playerVelocity * Time.deltaTime);
    }

    /// <summary>
    /// Public and not called in this class; it picks a random clip for the current weapon type and
    /// plays nothing for any other type.
    /// </summary>
    public void playAttackSound()
    {
        Debug.Log("PlayAttackSound" + playerInventory.weaponType);
        switch (playerInventory.weaponType)
        {
            case WeaponType.Sword:
                // Play the sword attack sound
                audioSource.pitch = Random.Range(0.8f, 1.2f);
                audioSource.clip = playerInventory.playerSwordSounds[Random.Range(0,playerInventory.playerSwordSounds.Count)];
                audioSource.Play();
                break;
            case WeaponType.Axe:
                // Play the axe attack sound
                audioSource.pitch = Random.Range(0.8f, 1.2f);
                audioSource.clip = playerInventory.playerAxeSounds[Random.Range(0,playerInventory.playerAxeSounds.Count)];
                audioSource.Play();
                break;
        }
    }
}
