/*
 * Checks the player's controls through the running game: walking relative to the camera, jumping,
 * no control at zero health, attacks, mouse look, and damage. Hold and Press feed axes and keys.
 * The tests then read positions, rotations, animator triggers and the clips each audio source
 * played.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    /// <summary>
    /// The CharacterMovement source whose played list records the footstep and jump sounds.
    /// </summary>
    static AudioSource Feet => Field<AudioSource>(Player.GetComponent<CharacterMovement>(), "walkAudioSource");

    [Fact]
    public void WalksRelativeToTheCameraAndTurnsToItsYaw()
    {
        var player = StartGame();
        float floor = player.transform.position.y;
        // The player starts on a whole-number floor height; for example, 2.0 passes because
        // Ceil(1.999) is 2.
        Assert.Equal(floor, Mathf.Ceil(floor - 0.001f), 3);

        Hold("Mouse X", 30, 18);
        Frames(30);
        // After the mouse turn, the player has turned to the camera's yaw of 90.
        Assert.Equal(90f, player.transform.rotation.eulerAngles.y, 0);
        var before = player.transform.position;
        Hold("Vertical", 1, 5);
        var moved = player.transform.position - before;
        // At yaw 90, forward is +x, so 5 frames of Vertical 1 move only along x, by 5 * 2 / 60
        // (about 0.167), and not along z.
        Assert.Equal(5 * 2f / 60, moved.x, 3);
        Assert.Equal(0f, moved.z, 3);
        Assert.Equal(floor, player.transform.position.y, 3);
        Assert.Contains(Inventory.playerFootstepSounds[0], Feet.played);
    }

    [Fact]
    public void JumpsOnlyFromTheGround()
    {
        var player = StartGame();
        float floor = player.transform.position.y;
        Press(KeyCode.Space);
        Frames(15);
        Assert.InRange(player.transform.position.y - floor, 0.3f, 0.4f);
        // A second Space in the air must not jump again, so only one up sound is played.
        Press(KeyCode.Space);
        Assert.Single(Feet.played, Inventory.playerJumpSoundUp);
        Frames(40);
        Assert.Equal(floor, player.transform.position.y, 3);
        // Back on the floor after 40 more frames, with exactly one landing sound.
        Assert.Single(Feet.played, Inventory.playerJumpSoundDown);
    }

    [Fact]
    public void NoControlAtZeroHealth()
    {
        var player = StartGame();
        var before = player.transform.position;
        Inventory.currentHealth = 0;
        Hold("Vertical", 1, 10);
        Press(KeyCode.Space);
        // At zero health, neither moving nor jumping shifts the player or plays a sound.
        Assert.Equal(before, player.transform.position);
        Assert.Empty(Feet.played);
    }

    [Fact]
    public void AttacksWithTheInventorysWeaponAndWaitsAttackSpeed()
    {
        var player = StartGame();
        var animator = player.GetComponent<Animator>();
        Press(KeyCode.Mouse0);
        Press(KeyCode.Mouse0);
        // Two presses in a row give one trigger, because the second falls within the wait between
        // attacks.
        Assert.Equal(new[] { "AttackSword" }, animator.triggers);
        Assert.Contains(Inventory.playerSwordSounds[0], player.GetComponent<AudioSource>().played);

        Inventory.weaponType = PlayerInventory.WeaponType.Axe;
        Frames(30);
        Press(KeyCode.Mouse0);
        // After 30 frames the wait is over, and the axe attack uses its own trigger and sounds.
        Assert.Equal(new[] { "AttackSword", "AttackAxe" }, animator.triggers);
        Assert.Contains(Inventory.playerAxeSounds[0], player.GetComponent<AudioSource>().played);
    }

    [Fact]
    public void MouseTurnsTheCameraWithPitchClamped()
    {
        StartGame();
        var camera = Camera.main.transform;
        Object.FindAnyObjectByType<CinemachineCamera>().transform.rotation = Quaternion.Euler(-20f, 90f, 0f);
        Frames(1);
        // A pitch of -20 reads back as 340, because the Euler angles lie in 0..360.
        Assert.Equal(340f, camera.rotation.eulerAngles.x, 1);
        Hold("Mouse X", 30, 6);
        // Mouse X 30 over 6 frames adds 30 degrees of yaw, from 90 to 120.
        Assert.Equal(120f, camera.rotation.eulerAngles.y, 1);
        Hold("Mouse Y", -60, 60);
        // A large downward mouse movement stops at a pitch of 80.
        Assert.Equal(80f, camera.rotation.eulerAngles.x, 1);

        Time.timeScale = 0f;
        Hold("Mouse X", 30, 6);
        Time.timeScale = 1f;
        Object.FindAnyObjectByType<CinemachineCamera>().Follow = null;
        Hold("Mouse X", 30, 6);
        // Mouse input is ignored while paused and when the camera follows nothing, so yaw stays at
        // 120.
        Assert.Equal(120f, camera.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void DamageThenTwoSecondsOfInvulnerabilityThenDeath()
    {
        var health = StartGame().GetComponent<PlayerHealth>();
        var voice = Field<AudioSource>(health, "audioSource");
        health.TakeDamage(3);
        health.TakeDamage(3);
        // Only one of the two hits takes 3 off, but both play the hurt sound.
        Assert.Equal(7f, Inventory.currentHealth);
        Assert.Equal(2, voice.played.Count(c => c == Inventory.playerHurtSounds[0]));

        // 121 frames is just over two seconds at 60 frames a second, so the window has ended and
        // the hit of 7 brings health to 0.
        Frames(121);
        health.TakeDamage(7);
        Assert.Equal(0.1f, Time.timeScale);
        Assert.True(GameObject.FindGameObjectWithTag("DeathScreen").transform.GetChild(0).gameObject.activeSelf);
        Frames(61);
        // Time slows to 0.1 at death and stops after 61 more frames; Escape then does not resume
        // it.
        Assert.Equal(0f, Time.timeScale);
        Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
    }
}
